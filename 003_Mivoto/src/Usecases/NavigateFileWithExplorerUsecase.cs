using System.Diagnostics;

namespace Mivoto.Usecases
{
    /// <summary>
    /// ファイルをエクスプローラーで表示
    /// </summary>
    public class NavigateFileWithExplorerUsecase
    {
        internal void Navigate(string filePath)
        {
            // /select opens Explorer with the file highlighted, and the quotes keep paths that
            // contain spaces together.
            Process.Start("explorer.exe", $"/select,\"{filePath}\"");
        }
    }
}

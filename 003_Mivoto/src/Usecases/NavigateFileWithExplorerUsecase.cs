using System;
using System.Diagnostics;
using NLog;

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
            // contain spaces together. Where there is no Explorer, it is logged.
            try
            {
                Process.Start("explorer.exe", $"/select,\"{filePath}\"");
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Warn(ex, "Open explorer failure");
            }
        }
    }
}

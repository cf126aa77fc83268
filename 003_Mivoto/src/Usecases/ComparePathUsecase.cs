using System;
using System.IO;

namespace Mivoto.Usecases
{
    /// <summary>
    /// パスを比較する
    /// </summary>
    public class ComparePathUsecase
    {
        /// <summary>
        /// 0 when both name the same folder or file: full paths, without trailing separators,
        /// compared ignoring case as Windows does.
        /// </summary>
        public int Compare(string a, string b)
        {
            return string.Compare(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}

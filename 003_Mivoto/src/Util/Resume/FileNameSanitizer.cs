using System.Linq;

namespace Mivoto.Util.Resume
{
    public static class FileNameSanitizer
    {
        private static readonly char[] Invalid = "\\/:*?\"<>|".ToCharArray();

        /// <summary>
        /// Replaces each character a Windows file name cannot hold (\ / : * ? " &lt; &gt; | and control
        /// characters) with the replacement: "a:b?.txt" with "_" gives "a_b_.txt".
        /// </summary>
        public static string Cleanup(string name, string replacement)
        {
            return string.Concat(name.Select(c => c < ' ' || Invalid.Contains(c) ? replacement : c.ToString()));
        }
    }
}

using System.Diagnostics;

namespace Mivoto
{
    static class Win32Util
    {
        /// <summary>
        /// Opens the file with the application the system associates with it, as a double-click in
        /// Explorer does. A file that cannot be opened throws Win32Exception.
        /// </summary>
        public static void OpenFileWithApplication(string path)
        {
            using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }))
            {
            }
        }
    }
}

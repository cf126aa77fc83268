// Stand-in for AlphaFS (Alphaleonis.Win32.Filesystem): the served package calls kernel32 and fails
// under Mono. Only the Path, File and Directory members 002_Unpax calls, over System.IO. Like the
// Windows library it takes '\' or '/' as separators and gives full paths with '\', which is how
// its caller compares them.
using System.IO;

namespace Alphaleonis.Win32.Filesystem
{
    public static class Path
    {
        internal static string Native(string path) => path.Replace('\\', '/').Replace('/', System.IO.Path.DirectorySeparatorChar);

        public static string GetFullPath(string path) => System.IO.Path.GetFullPath(Native(path)).Replace(System.IO.Path.DirectorySeparatorChar, '\\');

        public static string GetDirectoryName(string path) => System.IO.Path.GetDirectoryName(Native(path));
    }

    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(Path.Native(path));

        public static FileStream Create(string path) => System.IO.File.Create(Path.Native(path));

        public static FileStream OpenRead(string path) => System.IO.File.OpenRead(Path.Native(path));

        public static void SetLastWriteTimeUtc(string path, System.DateTime lastWriteTimeUtc) => System.IO.File.SetLastWriteTimeUtc(Path.Native(path), lastWriteTimeUtc);
    }

    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(Path.Native(path));

        public static DirectoryInfo CreateDirectory(string path) => System.IO.Directory.CreateDirectory(Path.Native(path));

        public static void SetCreationTimeUtc(string path, System.DateTime creationTimeUtc) => System.IO.Directory.SetCreationTimeUtc(Path.Native(path), creationTimeUtc);
    }
}

using System.Drawing;
using System.IO;
using Mivoto.Properties;

namespace Mivoto
{
    /// <summary>
    /// The icon of a local path from the shell's image lists: the folder icon for a folder, the
    /// file icon for anything else (a path that does not exist included).
    /// </summary>
    public static class UtSHIL
    {
        /// <summary>The image lists, by icon size: Large 32 px, ExtraLarge 48 px.</summary>
        public enum SHIL
        {
            Large,
            ExtraLarge
        }

        public static Bitmap GetImage(string path, SHIL size)
        {
            var pixels = size == SHIL.ExtraLarge ? 48 : 32;
            var isFolder = path != null && Directory.Exists(path);
            return new Bitmap(isFolder ? Resources.folder_large : Resources.file_large, pixels, pixels);
        }
    }
}

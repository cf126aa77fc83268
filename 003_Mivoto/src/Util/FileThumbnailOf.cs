using System;
using System.Drawing;
using System.IO;
using Mivoto.Properties;

namespace Mivoto.Util
{
    /// <summary>
    /// The icon shown for a local path in the transfer lists: the folder icon for a folder, the file
    /// icon for anything else (a path that does not exist yet included), at the asked size.
    /// </summary>
    public class FileThumbnailOf
    {
        public Bitmap ResolveAsImageSync(string path, int size)
        {
            var isFolder = path != null && Directory.Exists(path);
            var image = size > 16
                ? (isFolder ? Resources.folder_large : Resources.file_large)
                : (isFolder ? Resources.folder_small : Resources.file_small);
            return new Bitmap(image, size, size);
        }

        /// <summary>
        /// Hands the icon to setImage before it returns.
        /// </summary>
        public void ResolveAsImage(string path, int size, Action<Image> setImage)
        {
            setImage(ResolveAsImageSync(path, size));
        }
    }
}

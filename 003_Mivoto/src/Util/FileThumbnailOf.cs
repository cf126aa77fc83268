using System;
using System.Drawing;

namespace Mivoto.Util
{
    /// <summary>
    /// The icon shown for a local path in the transfer lists: the shell's icon of the path
    /// (UtSHIL), at the asked size.
    /// </summary>
    public class FileThumbnailOf
    {
        public Bitmap ResolveAsImageSync(string path, int size)
        {
            using (var icon = UtSHIL.GetImage(path, size > 32 ? UtSHIL.SHIL.ExtraLarge : UtSHIL.SHIL.Large))
                return new Bitmap(icon, size, size);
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

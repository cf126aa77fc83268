using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CircleIconGenerator
{
    /// <summary>
    /// Avatar pictures for the member list and the account button (CircleIconGenerator is not
    /// shipped; written here under the namespace MountForm names).
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The picture unchanged in shape and size, laid over an opaque background of the given
        /// colour, so that its transparent parts show that colour.
        /// </summary>
        public static Bitmap Thru(Color background, Image picture)
        {
            var result = new Bitmap(picture.Width, picture.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(background);
                g.DrawImage(picture, 0, 0, picture.Width, picture.Height);
            }
            return result;
        }

        /// <summary>
        /// The centre square of the picture cut to a circle: outside it the result is transparent,
        /// and the edge is anti-aliased.
        /// </summary>
        public static Bitmap Circle3(Image picture)
        {
            var side = Math.Min(picture.Width, picture.Height);
            var result = new Bitmap(side, side, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
            using (var brush = new TextureBrush(picture))
            {
                brush.TranslateTransform(-(picture.Width - side) / 2f, -(picture.Height - side) / 2f);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(brush, 0, 0, side, side);
            }
            return result;
        }
    }
}

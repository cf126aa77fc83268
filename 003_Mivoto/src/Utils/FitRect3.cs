/*
 * Computes where a picture of a given size is drawn inside a clip rectangle, keeping its aspect
 * ratio and centring it. Fit leaves a picture that already fits at its own size. Otherwise Fit,
 * and in every case ZoomFit and FitF, compare aspect ratios and scale the picture to fill the
 * clip's full width when the picture is relatively wider, or its full height otherwise. Each
 * divisor in the aspect ratios is clamped to at least 1, so a zero height does not divide by zero.
 */
using System;
using System.Drawing;

namespace Mivoto.Utils
{
    public class FitRect3
    {
        public static Rectangle Fit(Rectangle rcClip, Size sizePic)
        {
            // 画像収まる場合(拡大しない)
            if (sizePic.Width <= rcClip.Width && sizePic.Height <= rcClip.Height)
            {
                // Centred without scaling; e.g. clip (0,0,100,80) and picture 40x20 give
                // (30,30,40,20).
                return new Rectangle(
                    rcClip.Left + (rcClip.Width - sizePic.Width) / 2,
                    rcClip.Top + (rcClip.Height - sizePic.Height) / 2,
                    sizePic.Width,
                    sizePic.Height);
            }
            // The side whose ratio limits the picture decides the branch; an equal ratio takes the
            // full-width branch.
            float clipAspect = (float)rcClip.Width / Math.Max(1, rcClip.Height);
            float picAspect = (float)sizePic.Width / Math.Max(1, sizePic.Height);
            if (clipAspect <= picAspect)
            {
                // 横長。横幅の長い領域 →横幅に横幅に合わせる
                int rcCenterY = (rcClip.Top + rcClip.Bottom) / 2;
                // The height is scaled to the clip width; e.g. clip (0,0,200,100) and picture
                // 400x100 give aspects 2 ≤ 4, height 100/400*200 = 50, centre 50, so the result
                // runs from top 25 to bottom 75.
                int height = (int)((double)sizePic.Height / sizePic.Width * rcClip.Width);
                return Rectangle.FromLTRB(
                    rcClip.Left,
                    rcCenterY - height / 2,
                    rcClip.Right,
                    rcCenterY - height / 2 + height);
            }
            else
            {
                // 縦長。縦の長い領域 → 縦幅に合わせる
                int rcCenterX = (rcClip.Left + rcClip.Right) / 2;
                // The width is scaled to the clip height; e.g. clip (0,0,100,200) and picture
                // 100x400 give width 50, centre 50, so the result runs from left 25 to right 75.
                int width = (int)((double)sizePic.Width / sizePic.Height * rcClip.Height);
                return Rectangle.FromLTRB(
                    rcCenterX - width / 2,
                    rcClip.Top,
                    rcCenterX - width / 2 + width,
                    rcClip.Bottom);
            }
        }

        /// <summary>
        /// Same as Fit but without the fits-already case, so small pictures are enlarged; e.g.
        /// picture 40x20 in clip 100x80 gives aspects 1.25 ≤ 2, width 100, height 50, top 15.
        /// </summary>
        public static Rectangle ZoomFit(Rectangle rcClip, Size sizePic)
        {
            // 縮小する。
            float clipAspect = (float)rcClip.Width / Math.Max(1, rcClip.Height);
            float picAspect = (float)sizePic.Width / Math.Max(1, sizePic.Height);
            if (clipAspect <= picAspect)
            {
                // 横長。横幅の長い領域 →横幅に横幅に合わせる
                int rcCenterY = (rcClip.Top + rcClip.Bottom) / 2;
                int height = (int)((double)sizePic.Height / sizePic.Width * rcClip.Width);
                return Rectangle.FromLTRB(
                    rcClip.Left,
                    rcCenterY - height / 2,
                    rcClip.Right,
                    rcCenterY - height / 2 + height);
            }
            else
            {
                // 縦長。縦の長い領域 → 縦幅に合わせる
                int rcCenterX = (rcClip.Left + rcClip.Right) / 2;
                int width = (int)((double)sizePic.Width / sizePic.Height * rcClip.Height);
                return Rectangle.FromLTRB(
                    rcCenterX - width / 2,
                    rcClip.Top,
                    rcCenterX - width / 2 + width,
                    rcClip.Bottom);
            }
        }

        public static RectangleF FitF(RectangleF rcClip, SizeF sizePic)
        {
            float clipAspect = (float)rcClip.Width / Math.Max(1, rcClip.Height);
            float picAspect = (float)sizePic.Width / Math.Max(1, sizePic.Height);
            if (clipAspect <= picAspect)
            {
                // 横長。横幅の長い領域 →横幅に横幅に合わせる
                float rcCenterY = (rcClip.Top + rcClip.Bottom) / 2;
                // The int cast truncates the scaled height to a whole number, even though the
                // result is a RectangleF.
                float height = (int)((double)sizePic.Height / sizePic.Width * rcClip.Width);
                return RectangleF.FromLTRB(
                    rcClip.Left,
                    rcCenterY - height / 2,
                    rcClip.Right,
                    rcCenterY - height / 2 + height);
            }
            else
            {
                // 縦長。縦の長い領域 → 縦幅に合わせる
                float rcCenterX = (rcClip.Left + rcClip.Right) / 2;
                // The width is likewise truncated to a whole number before it is centred.
                float width = (int)((double)sizePic.Width / sizePic.Height * rcClip.Height);
                return RectangleF.FromLTRB(
                    rcCenterX - width / 2,
                    rcClip.Top,
                    rcCenterX - width / 2 + width,
                    rcClip.Bottom);
            }
        }
    }
}

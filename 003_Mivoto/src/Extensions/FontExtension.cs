using System.Drawing;

namespace Mivoto.Extensions
{
    public static class FontExtension
    {
        /// <summary>
        /// The same size and style in the system's UI font (the one message boxes use, e.g. Yu
        /// Gothic UI on a Japanese Windows), which the designer's default font is not.
        /// </summary>
        public static Font UIBy(this Font font)
        {
            return new Font(SystemFonts.MessageBoxFont.FontFamily, font.Size, font.Style, font.Unit);
        }
    }
}

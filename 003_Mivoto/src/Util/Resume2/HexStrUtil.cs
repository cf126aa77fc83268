using System.Text;

namespace Mivoto.Util.Resume2
{
    public static class HexStrUtil
    {
        /// <summary>
        /// Lowercase hex, two digits a byte: { 0x0a, 0xff } gives "0aff".
        /// </summary>
        public static string ToString(byte[] bytes)
        {
            var text = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                text.Append(b.ToString("x2"));
            }
            return text.ToString();
        }
    }
}

/*
 * Percent-encodes text byte by byte; BaseRequest.QueryMulti uses it for query keys and values.
 */
using System.Text;

namespace Libms2
{
    public class Utenc
    {
        /// <summary>
        /// The string is first converted to UTF-8 bytes, and a null string throws from GetBytes.
        /// </summary>
        public static string UrlEncode(string s) { return UrlEncode(System.Text.Encoding.UTF8.GetBytes(s)); }
        static string UrlEncode(byte[] bin)
        {
            string enc = "";
            foreach (byte b in bin)
            {
                switch (b)
                {
                    case (byte)'-':
                    case (byte)'_':
                    case (byte)'.':
                    case (byte)'~':
                        break;

                    default:
                        // ASCII digits and letters plus - _ . ~ are copied; every other byte
                        // becomes % and two lowercase hex digits, so "a b/é" gives
                        // "a%20b%2f%c3%a9".
                        if (!((48 <= b && b <= 57) || (97 <= b && b <= 122) || (65 <= b && b <= 90)))
                        {
                            enc += "%" + b.ToString("x2");
                            continue;
                        }
                        break;
                }
                enc += ((char)b).ToString();
            }
            return enc;
        }
    }
}

/*
 * Holds a name in the form sent to the server, together with a text encoding number. FrmWin
 * decomposes a local string and tags it with encoding 1. FrmMac stores the text unchanged, and
 * GetWin recomposes it for local use.
 */
using System.Text;

namespace Libafp2fuse
{
    public class MacStr
    {
        protected string s;
        protected uint ate;
        public static uint kTextEncodingMacJapanese { get { return 1; } }
        public static uint kTextEncodingMacRoman { get { return 0; } }

        public uint TextEncoding
        {
            get
            {
                return ate;
            }

            set
            {
                ate = value;
            }
        }

        public string GetWin()
        {
            return AppleModifiedNFD.GetForm(s, NormalizationForm.FormC);
        }

        public string GetMac()
        {
            return s;
        }

        public static MacStr FrmWin (string s)
        {
            return new MacStr()
            {
                s = s == null ? s : AppleModifiedNFD.GetForm(s, NormalizationForm.FormD),
                ate = kTextEncodingMacJapanese,
            };
        }

        public static MacStr FrmMac(string s)
        {
            return new MacStr() { s = s };
        }

        public static MacStr FrmMac(string s, uint ate)
        {
            return new MacStr() { s = s, ate = ate };
        }

        /// <summary>
        /// Shows NUL characters as ':' for display; a null string stays null.
        /// </summary>
        public override string ToString()
        {
            if (s == null)
                return s;
            return s.Replace('\0', ':');
        }
    }
}

using System;
using System.Text;

namespace Libafp2fuse
{
    /// <summary>
    /// Normalizes a string the way Apple's modified normalization does: characters in the ranges
    /// U+2000 to U+2FFF, U+F900 to U+FAFF and U+2F800 to U+2FAFF are left as they are,
    /// everything between them is normalized with the requested form.
    /// </summary>
    class AppleModifiedNFD
    {
        /// <summary>
        /// Each flagged position is copied unchanged and each run between them is normalized on its
        /// own, so normalization never crosses a kept character.
        /// </summary>
        public static string GetForm(string s, NormalizationForm normalizationForm)
        {
            var noNormalization = new bool[s.Length];
            int pos;
            int length = s.Length;

            // Find out which characters and surrogate pairs are kept out of normalization
            for (pos = 0; pos < length; pos++)
            {
                char c = s[pos];
                char nextc = (pos + 1 < length) ? s[pos + 1] : '\0';
                // Only meaningful when c and nextc form a surrogate pair; for other characters the
                // value is ignored by the check below.
                int cpPlane = 0x10000 + ((((int) c - 0xd800) << 10) | ((int) nextc - 0xdc00));
                if (
                    ((c >= '\x2000') && (c <= '\x2fff')) || ((c >= '\xf900') && (c <= '\xfaff')) // BMP
                    || (char.IsSurrogatePair(c, nextc) && cpPlane >= 0x2f800 && cpPlane <= 0x2faff)) // Higher plane SMP supplemental block
                {
                    noNormalization[pos] = true;
                    if (char.IsSurrogatePair(c, nextc)) {
                        // Flags the low surrogate too and skips it, so a pair is never split
                        // between a kept and a normalized run.
                        noNormalization[++pos] = true;
                    }
                }
            }

            // Normalize the required regions
            string result = "";
            pos = 0;
            // Each pass consumes at least one character, because every position is either flagged
            // or not, so the loop always reaches length; an empty string returns "".
            while (pos != length)
            {
                // Append region that we don't normalize
                int start = pos;
                while (pos < length && noNormalization[pos])
                    ++pos;
                if (start != pos)
                    result += s.Substring(start, pos - start);
                // Normalize and append region that we do
                start = pos;
                while (pos < length && !noNormalization[pos])
                    ++pos;
                if (start != pos)
                    result += s.Substring(start, pos - start).Normalize(normalizationForm);
            }
            return result;
        }
    }
}

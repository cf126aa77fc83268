using System;
using System.Globalization;
using System.Linq;

namespace Mivoto.Util
{
    /// <summary>
    /// The search box's test: the typed text is split into keywords at white space (the
    /// full-width space too), and a label matches when it holds every keyword, ignoring case and
    /// full-width/half-width forms.
    /// </summary>
    public class KeywordsHitTest
    {
        private readonly string[] keywords;

        public KeywordsHitTest(string keywords)
        {
            this.keywords = (keywords ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsMatch(string text)
        {
            return keywords.All(keyword => CultureInfo.InvariantCulture.CompareInfo.IndexOf(text ?? "", keyword, CompareOptions.IgnoreCase | CompareOptions.IgnoreWidth) >= 0);
        }
    }
}

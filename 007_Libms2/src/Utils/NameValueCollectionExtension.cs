using System.Collections.Generic;
using System.Collections.Specialized;

namespace Libms2.Utils
{
    static class NameValueCollectionExtension
    {
        /// <summary>
        /// Copies each key into a Dictionary; a key with several values gets them joined by commas,
        /// as the NameValueCollection indexer returns them.
        /// </summary>
        public static Dictionary<string, string> ToDictionary(this NameValueCollection items)
        {
            var s = new Dictionary<string, string>();
            foreach(string k in items)
                s[k] = items[k];
            return s;
        }
    }
}

/*
 * Copies a NameValueCollection into a string dictionary keyed by its names.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Mivoto.Extensions
{
    static class NameValueCollectionExtension
    {
        public static Dictionary<string, string> ToDictionary(this NameValueCollection items)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (var one in items)
            {
                // Assigning through the indexer means a repeated key cannot throw; for a name with
                // several values, the collection's indexer returns them joined by commas.
                dictionary[one as string] = items[one as string];
            }
            return dictionary;
        }
    }
}

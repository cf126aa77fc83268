using System.Collections.Generic;
using Mivoto.Util;

namespace Mivoto.Models
{
    /// <summary>A row of the address book's groups; picking it picks its members.</summary>
    public class AddressGroup
    {
        public string グループ名 { get; set; }
        public int メンバー数 { get; set; }
        public IEnumerable<AddressEntry> entries { get; set; }

        /// <summary>The address book's filter: every keyword is in the group's name.</summary>
        public bool TestKeywords(string keywords)
        {
            return new KeywordsHitTest(keywords).IsMatch(グループ名);
        }
    }
}

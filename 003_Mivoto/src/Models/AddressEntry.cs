using System.Linq;
using Libms2.Model;
using Mivoto.Util;

namespace Mivoto.Models
{
    /// <summary>
    /// One recipient: a row of the address book (an address or a user) and of the send form's
    /// destinations, with the language and download limit of its mail.
    /// </summary>
    public class AddressEntry
    {
        public AddressEntry()
        {
        }

        public AddressEntry(Address address)
        {
            姓 = address.family_name;
            名 = address.first_name;
            メールアドレス = address.email;
            所属 = string.Join(" ", new[] { address.company, address.department }.Where(part => !string.IsNullOrEmpty(part)));
        }

        public string 姓 { get; set; }
        public string 名 { get; set; }
        public string メールアドレス { get; set; }
        public string 所属 { get; set; }

        /// <summary>The destinations column: "姓 名 &lt;address&gt;", or the address alone when there is no name.</summary>
        public string 要約
        {
            get
            {
                var name = ((姓 ?? "") + " " + (名 ?? "")).Trim();
                return name.Length == 0 ? メールアドレス : name + " <" + メールアドレス + ">";
            }
        }

        /// <summary>The language of the mail, "ja" or "en".</summary>
        public string Lang { get; set; }

        /// <summary>null: unlimited, 1: once, 0: preview only.</summary>
        public int? DownloadLimit { get; set; }

        /// <summary>DownloadLimit as the send form's choices name it: "Unlimited", "Once" or "Preview".</summary>
        public string DownloadLimitByText
        {
            get => DownloadLimit == null ? "Unlimited" : DownloadLimit == 1 ? "Once" : "Preview";
            set => DownloadLimit = value == "Once" ? 1 : value == "Preview" ? 0 : (int?)null;
        }

        /// <summary>The address book's filter: every keyword is in the name, address or department.</summary>
        public bool TestKeywords(string keywords)
        {
            return new KeywordsHitTest(keywords).IsMatch(string.Join(" ", 姓, 名, メールアドレス, 所属));
        }
    }
}

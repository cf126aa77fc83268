/*
 * Keeps one digest string per domain and account as a file in a folder under the user's local
 * application data. Put writes it as Base64 of UTF-8 JSON, Get reverses that or returns null when
 * no file exists, and Clear deletes every file there. Each call creates the folder first, so the
 * calls can come in any order.
 */
using Libms2.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace Libms2.Utils
{
    public class DigestRegistry
    {
        /// <summary>
        /// Rebuilt on every access.
        /// </summary>
        private static string digestsDir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mivoto", "Digests"); } }

        /// <summary>
        /// ToString gives the bare account, which FileOf puts into the file name.
        /// </summary>
        public class OnlyAccountNotEmail
        {
            public string account { get; private set; }
            public OnlyAccountNotEmail(string account) { this.account = account; }
            // アカウント名はメールアドレスではない
            public override string ToString() { return account; }
        }
        public static void Put(OnlyAccountNotEmail account, string teamAccount, string domain, string digest)
        {
            Directory.CreateDirectory(digestsDir);
            var it = new DigestModel { digest = digest };
            // Replaces any earlier digest for the same domain and account.
            File.WriteAllText(FileOf(account, domain), Convert.ToBase64String(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(it))));
        }
        public static string Get(OnlyAccountNotEmail account, string teamAccount, string domain)
        {
            Directory.CreateDirectory(digestsDir);
            var file = FileOf(account, domain);
            if (File.Exists(file))
            {
                // Content that is not Base64 makes FromBase64String throw.
                return JsonConvert.DeserializeObject<DigestModel>(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(file)))).digest;
            }
            return null;
        }

        /// <summary>
        /// The digest's file: Base64 of "domain/account", with '/' (a Base64 digit) as '_' so that
        /// the name stays in the folder.
        /// </summary>
        private static string FileOf(OnlyAccountNotEmail account, string domain) =>
            Path.Combine(digestsDir, Convert.ToBase64String(Encoding.UTF8.GetBytes($"{domain}/{account}")).Replace('/', '_'));

        public static void Clear()
        {
            Directory.CreateDirectory(digestsDir);
            // GetFiles lists only the top folder, so subfolders are left in place.
            foreach (var i in Directory.GetFiles(digestsDir))
            {
                File.Delete(i);
            }
        }
    }
}

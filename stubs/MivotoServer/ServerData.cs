using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// server.json at the top of the data folder: the service's data. Fields this program does not
    /// know are left alone, so the file may carry more than it reads.
    /// </summary>
    public class ServerData
    {
        [JsonProperty("users")]
        public List<User> Users { get; set; } = new List<User>();

        /// <summary>
        /// The team every user belongs to, served as it stands (id, name, domain, account, plan,
        /// mivoto_type, storage_type, settings{item_mails, entire, share_link, ...}). The web API
        /// also reads device_restriction (API calls need a permitted device) and payment_required
        /// (API calls answer 402).
        /// </summary>
        [JsonProperty("projects")]
        public List<Project> Projects { get; set; } = new List<Project>();

        /// <summary>
        /// The team's groups: id, name, common_name (a user's group_id names one).
        /// </summary>
        [JsonProperty("groups")]
        public List<JObject> Groups { get; set; } = new List<JObject>();

        [JsonProperty("enterprise")]
        public JObject Enterprise { get; set; } = new JObject();

        /// <summary>
        /// Seconds an access token lives. The client refreshes it within 10 minutes of its expiry,
        /// so a value under 600 makes it refresh before every call.
        /// </summary>
        [JsonProperty("token_lifetime")]
        public int TokenLifetime { get; set; } = 7200;

        /// <summary>
        /// Read anew at each use, so an edited file counts at once. No file means no users.
        /// </summary>
        public static ServerData Load(string dataDir)
        {
            var file = Path.Combine(dataDir, "server.json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(file)) : new ServerData();
        }

        public User FindUser(string login) => Users.Find(u => u.Login == login);
    }

    public class User
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        /// <summary>
        /// "hotp" (a code sent by mail) or "totp" (a code from an app): the sign-in asks for a
        /// one-time code. Null: password only.
        /// </summary>
        [JsonProperty("onetime")]
        public string Onetime { get; set; }

        [JsonProperty("family_name")]
        public string FamilyName { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("group_id")]
        public string GroupId { get; set; }

        [JsonProperty("post")]
        public string Post { get; set; }

        /// <summary>
        /// The user's address book: {company, department, post, email, family_name, first_name}.
        /// </summary>
        [JsonProperty("addresses")]
        public JArray Addresses { get; set; } = new JArray();
    }
}

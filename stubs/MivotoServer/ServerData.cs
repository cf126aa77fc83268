using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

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
    }
}

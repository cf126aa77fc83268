/*
 * Shape for sending items by mail to recipients; localFiles stays local because JsonIgnore keeps
 * it out of Newtonsoft serialization.
 */
using Newtonsoft.Json;

namespace Libms2.Model
{
    public class ItemMail
    {
        public string id;
        public string password;
        public string expires_at;
        public string title;
        public string message;
        /// <summary>
        /// Nullable, so it can be left unset, distinct from false.
        /// </summary>
        public bool? notify;
        public bool? has_password;
        public bool auto_send;
        public string[] item_ids;
        public Destination[] destinations;
        public bool async;
        public bool share_link;

        [JsonIgnore]
        public string[] localFiles;
    }

    public class Destination
    {
        public string email;
        public int? download_limit;
        public string identifier;
        public string lang;
        public string id;
        public string access_key;
    }
}

/*
 * Plain field record for application and environment details, including a maximum message size
 * stored as a long.
 */
namespace Libms2.Model
{
    public class AppInfo
    {
        public string env;
        public string commit_id;
        public string tag_number;
        public string os_type;
        public bool ordinary_env;
        public string pusher_app_id;
        public long max_message_size;
    }
}

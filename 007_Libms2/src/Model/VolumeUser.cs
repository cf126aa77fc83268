/*
 * Maps volume members. VolumeUsers is one page with total, limit, offset and entries, and each
 * VolumeUser links a volume, a user id and the nested user. The role constants run from OWNER 0 to
 * UPLOADER 5, while role itself is a string and is marked obsolete.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Libms2.Model
{
    public class VolumeUsers
    {
        public int total_count;
        public int limit;
        public int offset;

        public VolumeUser[] entries;
    }
    public class VolumeUser
    {
        public long id;               // volume user ID
        public string volume_id;
        public string user_id;

        public const int OWNER = 0;
        public const int MANAGER = 1;
        public const int EDITOR = 2;
        public const int VIEWER = 3;
        public const int PREVIEWER = 4;
        public const int UPLOADER = 5;

        [Obsolete("Use Volume.my_permissions instead. See also: https://github.com/syvidor/mivoto-document/issues/41")]
        public string role;          // 1:マネージャー、2:編集者、3:閲覧者、4:いいね、5:アップロード

        public UserEntry user;
    }
}

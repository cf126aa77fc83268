/*
 * Read-only view of one volume member from JSON: its ids, its role, and the user fields nested
 * under "user".
 */
using Newtonsoft.Json.Linq;
using System;

namespace Libms2
{
    public class VolumeUserEntry : JsonResponse
    {
        /// <summary>
        /// Role numbers; Role is a string, so these constants are compared through their decimal
        /// text.
        /// </summary>
        public const int OWNER = 0;
        public const int MANAGER = 1;
        public const int EDITOR = 2;
        public const int VIEWER = 3;
        public const int PREVIEWER = 4;
        public string Id { get { return System.Convert.ToString(Js["id"]); } }
        public string VolumeId { get { return System.Convert.ToString(Js["volume_id"]); } }
        public string UserId { get { return System.Convert.ToString(Js["user_id"]); } }
        public string Role { get { return System.Convert.ToString(Js["role"]); } }
        /// <summary>
        /// Gives null when there is no "user" object; a "user" value that is not an object makes
        /// the cast throw.
        /// </summary>
        public string AvatarUrl { get { var user = (JObject)Js["user"]; return user != null ? System.Convert.ToString(user["avatar_url"]) : null; } }
        public string Name { get { var user = (JObject)Js["user"]; return user != null ? System.Convert.ToString(user["name"]) : null; } }
        /// <summary>
        /// True only when Role is exactly "3" or "4"; "2" gives false, and so does "03", because
        /// the comparison is on text.
        /// </summary>
        public bool ReadOnly { get { return Role == VIEWER.ToString() || Role == PREVIEWER.ToString(); } }
    }
}

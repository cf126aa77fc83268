using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// The project window: the user's projects and quick access, the team's users and groups,
    /// and their pictures (files of the data folder: .avatars/users/&lt;login&gt;.png,
    /// .avatars/groups/&lt;id&gt;.png; none: 404).
    /// </summary>
    public partial class WebApi
    {
        /// <summary>
        /// A user as the team's lists show them: with the group and the picture's address.
        /// </summary>
        public JObject MemberJson(Request r, User u)
        {
            var json = UserJson(u);
            json["group_id"] = u.GroupId;
            json["avatar_url"] = r.BaseUrl + "/users/" + u.Id + "/avatar";
            return json;
        }

        [Route("GET", "/users")]
        private object GetUsers(Request r) => r.Data.Users.Select(u => MemberJson(r, u)).ToArray();

        [Route("GET", "/enterprises/{id}/groups")]
        private object GetGroups(Request r)
        {
            if ((string)r.Data.Enterprise["id"] != r.Params["id"])
                throw new ApiError(404, new { error = "not_found", message = "No such team." });
            return r.Data.Groups;
        }

        /// <summary>
        /// The user's projects ("projects") or those the user keeps in quick access
        /// ("quick_access"), each as its top folder with its volume.
        /// </summary>
        [Route("GET", "/folders/{id}/children")]
        private object GetFolderChildren(Request r)
        {
            var id = r.Params["id"];
            if (id != "projects" && id != "quick_access")
                throw new ApiError(404, new { error = "not_found", message = "No such folder." });
            var entries = ProjectsOf(r)
                .Where(p => id == "projects" || p.Members.Any(m => m.Login == r.User.Login && m.QuickAccess))
                .Select(p => ItemJson(r, p.Name)).ToArray();
            return new { total_count = entries.Length, entries };
        }

        [Route("GET", "/users/{id}/avatar")]
        private object GetAvatar(Request r) =>
            Picture(Path.Combine(".avatars", "users", r.Data.Users.Find(u => u.Id == r.Params["id"])?.Login + ".png"));

        [Route("GET", "/groups/{id}/icon")]
        private object GetGroupIcon(Request r) => Picture(Path.Combine(".avatars", "groups", r.Params["id"] + ".png"));

        private Reply Picture(string rel)
        {
            var file = Full(rel);
            if (!File.Exists(file))
                throw new ApiError(404, new { error = "not_found", message = "No picture." });
            return new Reply { ContentType = "image/png", Body = File.ReadAllBytes(file) };
        }
    }
}

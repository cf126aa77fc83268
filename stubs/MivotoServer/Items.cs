using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// A project of server.json's "projects": the top folder of that name is its volume.
    /// </summary>
    public class Project
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// An archive (volume_type "2") rather than a project (volume_type "1").
        /// </summary>
        [JsonProperty("archive")]
        public bool Archive { get; set; }

        [JsonProperty("size_limit")]
        public long? SizeLimit { get; set; }

        [JsonProperty("members")]
        public List<Member> Members { get; set; } = new List<Member>();

        /// <summary>
        /// The properties its items may carry: {id, type (string, integer, date, text), name}.
        /// </summary>
        [JsonProperty("properties")]
        public List<JObject> Properties { get; set; } = new List<JObject>();
    }

    /// <summary>
    /// A user's role in a project: a VolRole name (manager, readwrite, readonly_download,
    /// readonly_upload_download, readonly_zip_download, readonly_watch).
    /// </summary>
    public class Member
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        /// <summary>
        /// The project is in the member's quick access.
        /// </summary>
        [JsonProperty("quick_access")]
        public bool QuickAccess { get; set; }
    }

    /// <summary>
    /// The items every area's routes share: item ids over the data folder's paths, the user's My
    /// folder (.home/&lt;login&gt;) and projects (the top folders server.json's "projects" name,
    /// with their members), roles and permissions, the JSON of items and volumes, and the log of
    /// the changes made through the API (events). Paths here are relative to the data folder,
    /// with '/'.
    /// </summary>
    public partial class WebApi
    {
        /// <summary>
        /// The ids by which the client names the user's My folder.
        /// </summary>
        public static readonly string[] HomeIds = { "0", "01" };

        private Dictionary<string, string> ids;

        private string Full(string rel) => Path.Combine(dataDir, rel.Replace('/', Path.DirectorySeparatorChar));

        private string IdsFile => Path.Combine(dataDir, ".mivoto", "ids.json");

        private Dictionary<string, string> Ids => ids ?? (ids = File.Exists(IdsFile)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(IdsFile))
            : new Dictionary<string, string>());

        private void SaveIds()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(IdsFile));
            File.WriteAllText(IdsFile, JsonConvert.SerializeObject(Ids));
        }

        /// <summary>
        /// The item's id; a path seen for the first time gets the next number, kept in
        /// .mivoto/ids.json.
        /// </summary>
        public string IdOf(string rel)
        {
            lock (sync)
            {
                var id = Ids.FirstOrDefault(kv => kv.Value == rel).Key;
                if (id != null) return id;
                id = (1000 + Ids.Count).ToString();
                Ids[id] = rel;
                SaveIds();
                return id;
            }
        }

        /// <summary>
        /// An item (and what it holds) moved or renamed: its ids follow it.
        /// </summary>
        public void Moved(string fromRel, string toRel)
        {
            lock (sync)
            {
                foreach (var kv in Ids.ToList())
                    if (kv.Value == fromRel || kv.Value.StartsWith(fromRel + "/"))
                        Ids[kv.Key] = toRel + kv.Value.Substring(fromRel.Length);
                SaveIds();
            }
        }

        /// <summary>
        /// The user's My folder, made on first use.
        /// </summary>
        public string HomeRel(User u)
        {
            var rel = ".home/" + u.Login;
            Directory.CreateDirectory(Full(rel));
            return rel;
        }

        /// <summary>
        /// The path of the item the user names by id; 404 when there is none or the user has no
        /// role on it.
        /// </summary>
        public string RelOf(Request r, string id)
        {
            string rel;
            if (HomeIds.Contains(id))
                rel = HomeRel(r.User);
            else
                lock (sync)
                    Ids.TryGetValue(id ?? "", out rel);
            if (rel == null || !(File.Exists(Full(rel)) || Directory.Exists(Full(rel))) || RoleOn(r, rel) == null)
                throw new ApiError(404, new { error = "not_found", type = "error", message = "No such item.", code = "not_found" });
            return rel;
        }

        /// <summary>
        /// The project whose volume holds the path, or null (the My folders).
        /// </summary>
        public Project ProjectOf(ServerData data, string rel)
        {
            var top = rel.Split('/')[0];
            return data.Projects.Find(p => p.Name == top);
        }

        /// <summary>
        /// The user's role on the path: manager in their own My folder, their member role in a
        /// project, else null.
        /// </summary>
        public string RoleOn(Request r, string rel)
        {
            if (rel == HomeRel(r.User) || rel.StartsWith(HomeRel(r.User) + "/")) return "manager";
            return ProjectOf(r.Data, rel)?.Members.Find(m => m.Login == r.User.Login)?.Role;
        }

        /// <summary>
        /// The projects whose folder exists and of which the user is a member.
        /// </summary>
        public IEnumerable<Project> ProjectsOf(Request r) =>
            r.Data.Projects.Where(p => Directory.Exists(Full(p.Name)) && p.Members.Any(m => m.Login == r.User.Login));

        /// <summary>
        /// What a role may do: every right for a manager; readwrite all but the project's own
        /// renaming, deleting and inviting; the readonly roles preview, download (not
        /// readonly_watch) and, for readonly_upload_download, upload.
        /// </summary>
        public static JObject PermissionsOf(string role)
        {
            bool manager = role == "manager", write = manager || role == "readwrite";
            bool download = write || (role != null && role.StartsWith("readonly_") && role != "readonly_watch");
            bool upload = write || role == "readonly_upload_download";
            return new JObject
            {
                ["can_preview"] = role != null, ["can_comment"] = write, ["can_download"] = download,
                ["can_copy"] = download, ["can_move"] = write, ["can_delete"] = write, ["can_upload"] = upload,
                ["can_rename"] = write, ["can_share"] = download, ["can_send_item_box"] = download,
                ["can_edit_metadata"] = write, ["can_edit_contents"] = write, ["can_invite"] = manager,
                ["can_rename_volume"] = manager, ["can_delete_volume"] = manager,
            };
        }

        /// <summary>
        /// Volume.my_role's number for a role: 1 manager, 2 editor, 3 viewer, 4 preview, 5 uploader.
        /// </summary>
        public static int RoleNumber(string role) =>
            role == "manager" ? 1 : role == "readwrite" ? 2 : role == "readonly_watch" ? 4 : role == "readonly_upload_download" ? 5 : role == null ? 0 : 3;

        public static JObject UserJson(User u) => new JObject
        {
            ["id"] = u.Id, ["login"] = u.Login, ["email"] = u.Email, ["name"] = u.Name, ["role"] = u.Role,
            ["family_name"] = u.FamilyName, ["first_name"] = u.FirstName, ["group_id"] = u.GroupId, ["post"] = u.Post,
        };

        /// <summary>
        /// A project's volume as the user sees it: its members, its size from the real files, and
        /// the user's role and rights.
        /// </summary>
        public JObject VolumeJson(Request r, Project p)
        {
            var id = IdOf(p.Name);
            var role = p.Members.Find(m => m.Login == r.User.Login)?.Role;
            var dir = new DirectoryInfo(Full(p.Name));
            return new JObject
            {
                ["id"] = id, ["item_id"] = id, ["name"] = p.Name, ["name_without_prefix"] = p.Name,
                ["vol_size_limit"] = p.SizeLimit,
                ["vol_size"] = dir.Exists ? dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0,
                ["volume_type"] = p.Archive ? "2" : "1",
                ["volume_users"] = new JObject
                {
                    ["total_count"] = p.Members.Count,
                    ["entries"] = new JArray(p.Members.Select((m, i) => new JObject
                    {
                        ["id"] = i + 1, ["volume_id"] = id, ["user_id"] = r.Data.FindUser(m.Login)?.Id, ["role"] = m.Role,
                        ["user"] = r.Data.FindUser(m.Login) is User u ? MemberJson(r, u) : null,
                    })),
                },
                ["my_role"] = RoleNumber(role), ["my_rank"] = RoleNumber(role) * 100,
                ["my_permissions"] = PermissionsOf(role),
            };
        }

        public static string Iso(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

        /// <summary>
        /// An item: file or folder, its id, name, time, size and parent; a project's top folder
        /// also carries its volume.
        /// </summary>
        public JObject ItemJson(Request r, string rel)
        {
            var file = new FileInfo(Full(rel));
            var home = HomeRel(r.User);
            var item = new JObject
            {
                ["type"] = file.Exists ? "file" : "folder",
                ["id"] = rel == home ? "0" : IdOf(rel),
                ["name"] = rel == home ? "" : file.Name,
                ["modified_at"] = Iso(file.Exists ? file.LastWriteTime : Directory.GetLastWriteTime(file.FullName)),
            };
            if (file.Exists) item["size"] = file.Length;
            var parent = rel.Contains('/') ? rel.Substring(0, rel.LastIndexOf('/')) : null;
            if (parent != null && rel != home)
            {
                var parentId = parent == home ? "0" : IdOf(parent);
                item["parent"] = new JObject { ["id"] = parentId };
                item["info"] = new JObject { ["parent_id"] = parentId };
            }
            if (!rel.Contains('/') && ProjectOf(r.Data, rel) is Project p)
                item["volumes"] = new JArray(VolumeJson(r, p));
            return item;
        }

        private string EventsFile => Path.Combine(dataDir, ".mivoto", "events.json");

        /// <summary>
        /// The events so far, oldest first; each one's action_id is its number.
        /// </summary>
        public List<JObject> Events()
        {
            lock (sync)
                return File.Exists(EventsFile) ? JsonConvert.DeserializeObject<List<JObject>>(File.ReadAllText(EventsFile)) : new List<JObject>();
        }

        /// <summary>
        /// Logs a change made through the API (create, trash, rename, move, copy, modify) of the
        /// item at rel, and where it went (toRel). A project item's path starts with the project's
        /// name (scheme "project"); a My folder item's path is relative to the My folder (scheme
        /// "home"). The type is read from the disk unless given (an item already trashed).
        /// </summary>
        public void Record(Request r, string action, string rel, string toRel = null, string type = null)
        {
            type = type ?? (File.Exists(Full(toRel ?? rel)) ? "file" : "folder");
            JObject Target(string at)
            {
                var home = HomeRel(r.User);
                var project = ProjectOf(r.Data, at);
                return new JObject
                {
                    ["id"] = IdOf(at), ["type"] = type, ["inode"] = IdOf(at),
                    ["scheme"] = project != null ? "project" : "home",
                    ["project_name"] = project?.Name,
                    ["path"] = project != null ? at : at.Substring(Math.Min(at.Length, home.Length + 1)),
                };
            }
            lock (sync)
            {
                var events = Events();
                var target = new JObject { ["item"] = Target(rel) };
                if (toRel != null) target["to_item"] = Target(toRel);
                events.Add(new JObject
                {
                    ["performed_at"] = DateTimeOffset.Now.ToString("o"),
                    ["action"] = action,
                    ["action_id"] = (events.Count + 1).ToString(),
                    ["account"] = new JObject { ["enterprise_id"] = r.Data.Enterprise["id"], ["user"] = UserJson(r.User) },
                    ["target"] = target,
                    ["access"] = new JObject { ["app"] = "win" },
                });
                Directory.CreateDirectory(Path.GetDirectoryName(EventsFile));
                File.WriteAllText(EventsFile, JsonConvert.SerializeObject(events));
            }
        }
    }
}

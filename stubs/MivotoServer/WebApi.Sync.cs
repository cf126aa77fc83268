using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// What the cloud sync engine asks for: folder listings, the event log, delete, move and
    /// rename, and the multipart modify of a file's content (begin, a part URL per part, finish),
    /// whose parts go, as an upload's, to the transfers' part URL (WebApi.Transfer.cs).
    /// </summary>
    public partial class WebApi
    {
        private static ApiError Forbidden(string message) =>
            new ApiError(403, new { error = "forbidden", type = "error", message, code = "forbidden" });

        /// <summary>
        /// 403 unless the user's role on the path has the right (a PermissionsOf name).
        /// </summary>
        private void Require(Request r, string rel, string right)
        {
            if (!(bool)PermissionsOf(RoleOn(r, rel))[right])
                throw Forbidden($"Your role does not allow {right.Substring(4)} here.");
        }

        /// <summary>
        /// An item below a project or My folder (not the project or the My folder itself).
        /// </summary>
        private string InnerRelOf(Request r, string id)
        {
            var rel = RelOf(r, id);
            if (!rel.Contains('/') || rel == HomeRel(r.User))
                throw Forbidden("A project or My folder cannot be changed so.");
            return rel;
        }

        /// <summary>
        /// One page of a folder's items (LsResponse), offset and limit from the query.
        /// </summary>
        [Route("GET", "/folders/{id}/items")]
        private object GetFolderItems(Request r)
        {
            var rel = RelOf(r, r.Params["id"]);
            if (!Directory.Exists(Full(rel)))
                throw new ApiError(404, new { error = "not_found", type = "error", message = "Not a folder.", code = "not_found" });
            var all = new DirectoryInfo(Full(rel)).GetFileSystemInfos().OrderBy(f => f.Name, StringComparer.Ordinal).ToArray();
            long.TryParse(r.Query["offset"], out var offset);
            var limit = long.TryParse(r.Query["limit"], out var l) ? l : 100;
            return new
            {
                total_count = all.Length, offset, limit,
                entries = all.Skip((int)offset).Take((int)limit).Select(f => ItemJson(r, rel + "/" + f.Name)),
            };
        }

        /// <summary>
        /// The events the user may see: those of their projects and of their own My folder.
        /// </summary>
        private IEnumerable<JObject> EventsOf(Request r)
        {
            var projects = ProjectsOf(r).Select(p => p.Name).ToList();
            return Events().Where(e => e["target"]["item"]["scheme"].ToString() == "project"
                ? projects.Contains((string)e["target"]["item"]["project_name"])
                : (string)e["account"]["user"]["login"] == r.User.Login);
        }

        [Route("GET", "/events/latest")]
        private object GetLatestEvent(Request r) => EventsOf(r).Reverse().Take(1);

        /// <summary>
        /// The events after the one whose action_id the query's "after" names; all without it.
        /// </summary>
        [Route("GET", "/events")]
        private object GetEvents(Request r)
        {
            var after = long.TryParse(r.Query["after"], out var a) ? a : 0;
            return EventsOf(r).Where(e => long.Parse((string)e["action_id"]) > after);
        }

        [Route("DELETE", "/files/{id}")]
        [Route("DELETE", "/folders/{id}")]
        private object DeleteItem(Request r)
        {
            var rel = InnerRelOf(r, r.Params["id"]);
            Require(r, rel, "can_delete");
            Record(r, "trash", rel);
            if (Directory.Exists(Full(rel)))
                Directory.Delete(Full(rel), true);
            else
                File.Delete(Full(rel));
            return new { };
        }

        /// <summary>
        /// Renames ({name}) or moves ({parent: {id}}, with a new name or not) a file or folder.
        /// </summary>
        [Route("PUT", "/files/{id}")]
        [Route("PUT", "/folders/{id}")]
        private object PutItem(Request r)
        {
            var rel = InnerRelOf(r, r.Params["id"]);
            var parentId = (string)r.Body["parent"]?["id"];
            var parent = parentId == null ? rel.Substring(0, rel.LastIndexOf('/')) : RelOf(r, parentId);
            Require(r, rel, parentId == null ? "can_rename" : "can_move");
            if (parentId != null)
                Require(r, parent, "can_upload");
            var to = parent + "/" + (r.Str("name") ?? rel.Substring(rel.LastIndexOf('/') + 1));
            if (to != rel)
            {
                if (File.Exists(Full(to)) || Directory.Exists(Full(to)))
                    throw new ApiError(409, new { error = "conflict", type = "error", message = "An item of that name is there.", code = "conflict" });
                if (Directory.Exists(Full(rel)))
                    Directory.Move(Full(rel), Full(to));
                else
                    File.Move(Full(rel), Full(to));
                Moved(rel, to);
                Record(r, parentId == null ? "rename" : "move", rel, to);
            }
            return ItemJson(r, to);
        }

        private string ModifiedFileRelOf(Request r)
        {
            var rel = RelOf(r, r.Params["id"]);
            if (!File.Exists(Full(rel)))
                throw new ApiError(404, new { error = "not_found", type = "error", message = "Not a file.", code = "not_found" });
            Require(r, rel, "can_edit_contents");
            return rel;
        }

        [Route("POST", "/files/{id}/multipart_modify")]
        private object BeginModify(Request r) => BeginUpload(r, ModifiedFileRelOf(r));

        [Route("POST", "/files/{id}/multipart_modify/{key}/parts/{n}")]
        private object PrepareModifyPart(Request r) => PartUrl(r, ModifiedUploadOf(r));

        /// <summary>
        /// The file's content becomes the joined parts (it keeps its id and name).
        /// </summary>
        [Route("POST", "/files/{id}/multipart_modify/{key}/finish")]
        private object FinishModify(Request r)
        {
            var upload = ModifiedUploadOf(r);
            JoinParts(r, upload, upload.Parent);
            Record(r, "modify", upload.Parent);
            return ItemJson(r, upload.Parent);
        }

        [Route("DELETE", "/files/{id}/multipart_modify/{key}")]
        private object CancelModify(Request r)
        {
            ModifiedUploadOf(r);
            DropUpload(r.Params["key"]);
            return new { };
        }

        /// <summary>
        /// The upload of the route's key, replacing the content of the route's file.
        /// </summary>
        private Upload ModifiedUploadOf(Request r)
        {
            ModifiedFileRelOf(r);
            return UploadOf(r);
        }
    }
}

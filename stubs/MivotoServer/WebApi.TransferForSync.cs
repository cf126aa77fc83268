using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// The transfer routes that the cloud sync engine uses too: folder nodes, item info, download
    /// (a token URL serving Range requests), SHA-1, create folder, the knock and the multipart
    /// upload. They belong to the transfers and send areas (WebApi.Transfer.cs, WebApi.Send.cs),
    /// written at the same time; this copy goes once they have landed (with
    /// 003_Mivoto/src/MivotoClient.TransferForSync.cs).
    /// </summary>
    public partial class WebApi
    {
        private readonly Dictionary<string, string> syncDownloads = new Dictionary<string, string>();

        /// <summary>
        /// The user's projects (for "projects") or the folder's children, with the user's role and
        /// rights on each.
        /// </summary>
        [Route("GET", "/folders/{id}/nodes")]
        private object GetFolderNodes(Request r)
        {
            var rels = r.Params["id"] == "projects"
                ? ProjectsOf(r).Select(p => p.Name)
                : Directory.GetFileSystemEntries(Full(RelOf(r, r.Params["id"]))).Select(f => RelOf(r, r.Params["id"]) + "/" + Path.GetFileName(f));
            return rels.Select(rel =>
            {
                var item = ItemJson(r, rel);
                var role = RoleOn(r, rel);
                return new JObject
                {
                    ["id"] = item["id"], ["name"] = item["name"], ["type"] = item["type"], ["volume"] = !rel.Contains('/'),
                    ["my_role"] = RoleNumber(role), ["my_permissions"] = PermissionsOf(role),
                };
            });
        }

        [Route("GET", "/files/{id}")]
        [Route("GET", "/folders/{id}")]
        private object GetItem(Request r)
        {
            var rel = RelOf(r, r.Params["id"]);
            var item = ItemJson(r, rel);
            if (Directory.Exists(Full(rel)))
            {
                var children = Directory.GetFileSystemEntries(Full(rel)).Select(f => ItemJson(r, rel + "/" + Path.GetFileName(f))).ToArray();
                item["item_collection"] = new JObject { ["total_count"] = children.Length, ["entries"] = new JArray(children) };
            }
            return item;
        }

        [Route("GET", "/files/{id}/token")]
        private object GetDownloadToken(Request r)
        {
            var rel = RelOf(r, r.Params["id"]);
            Require(r, rel, "can_download");
            var token = NewSecret();
            lock (sync)
                syncDownloads[token] = rel;
            return new { url = r.BaseUrl + "/downloads/" + token };
        }

        /// <summary>
        /// The file's bytes; a Range "bytes=from-to" gives those (206, Content-Range).
        /// </summary>
        [Route("GET", "/downloads/{token}", Anonymous = true)]
        private object GetDownload(Request r)
        {
            string rel;
            lock (sync)
                syncDownloads.TryGetValue(r.Params["token"], out rel);
            if (rel == null || !File.Exists(Full(rel)))
                throw new ApiError(404, new { error = "not_found" });
            var bytes = File.ReadAllBytes(Full(rel));
            var range = Regex.Match(r.Header("Range") ?? "", @"^bytes=(\d+)-(\d*)$");
            if (!range.Success || bytes.Length == 0)
                return new Reply { Body = bytes };
            var from = long.Parse(range.Groups[1].Value);
            var to = Math.Min(bytes.Length - 1, range.Groups[2].Length > 0 ? long.Parse(range.Groups[2].Value) : bytes.Length - 1);
            var reply = new Reply { Status = 206, Body = bytes.Skip((int)from).Take((int)(to - from + 1)).ToArray() };
            reply.Headers["Content-Range"] = $"bytes {from}-{to}/{bytes.Length}";
            return reply;
        }

        [Route("GET", "/files/{id}/sha1")]
        private object GetSha1(Request r)
        {
            using (var sha1 = SHA1.Create())
                return new { sha1 = string.Concat(sha1.ComputeHash(File.ReadAllBytes(Full(RelOf(r, r.Params["id"])))).Select(b => b.ToString("x2"))) };
        }

        /// <summary>
        /// A new item's path in the folder parentId: 403 where the role may not upload, 409 where
        /// the name is taken.
        /// </summary>
        private string NewItemRel(Request r, string parentId, string name)
        {
            var parent = RelOf(r, parentId);
            Require(r, parent, "can_upload");
            var rel = parent + "/" + name;
            if (string.IsNullOrEmpty(name) || File.Exists(Full(rel)) || Directory.Exists(Full(rel)))
                throw new ApiError(409, new { error = "conflict", type = "error", message = "An item of that name is there.", code = "conflict" });
            return rel;
        }

        [Route("POST", "/folders")]
        private object PostFolder(Request r)
        {
            var rel = NewItemRel(r, (string)r.Body["parent"]?["id"], r.Str("name"));
            Directory.CreateDirectory(Full(rel));
            Record(r, "create", rel);
            return ItemJson(r, rel);
        }

        [Route("GET", "/items/knock")]
        private object GetKnock(Request r)
        {
            NewItemRel(r, r.Query["knock_id"], r.Query["name"]);
            return new { name = r.Query["name"], size = long.Parse(r.Query["size"]) };
        }

        [Route("POST", "/folders/{id}/multipart_upload")]
        private object BeginUpload(Request r)
        {
            var parent = RelOf(r, r.Params["id"]);
            Require(r, parent, "can_upload");
            return BeginMultipart(r, parent);
        }

        [Route("POST", "/folders/{id}/multipart_upload/{key}/parts/{n}")]
        private object PrepareUploadPart(Request r) => PartUrl(r, RelOf(r, r.Params["id"]));

        /// <summary>
        /// The joined parts become the new file name in the folder.
        /// </summary>
        [Route("POST", "/folders/{id}/multipart_upload/{key}/finish")]
        private object FinishUpload(Request r)
        {
            var rel = NewItemRel(r, r.Params["id"], r.Str("name"));
            File.WriteAllBytes(Full(rel), JoinParts(r, RelOf(r, r.Params["id"])));
            Record(r, "create", rel);
            return ItemJson(r, rel);
        }

        [Route("DELETE", "/folders/{id}/multipart_upload/{key}")]
        private object CancelUpload(Request r)
        {
            MultipartOf(r, RelOf(r, r.Params["id"]));
            DropMultipart(r.Params["key"]);
            return new { };
        }
    }
}

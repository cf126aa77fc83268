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
    /// The resumable transfers: items and folder nodes, new folders, the knock before an upload,
    /// multipart uploads (the parts go to a URL of their own, as to a storage service, and are
    /// joined into the file at the finish), download URLs that serve byte ranges, and a file's
    /// SHA-1. Uploads and download URLs are kept in memory; the parts under .mivoto/uploads/.
    /// </summary>
    public partial class WebApi
    {
        private class Upload
        {
            internal string Parent;
            internal long Size;
            internal string Secret;
            internal readonly Dictionary<int, string> ETags = new Dictionary<int, string>();
        }

        private readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
        private readonly Dictionary<string, string> downloads = new Dictionary<string, string>();

        private static ApiError TransferError(int status, string code, string message) =>
            new ApiError(status, new { error = code, type = "error", message, code });

        private IEnumerable<string> ChildRels(string rel) =>
            Directory.GetFileSystemEntries(Full(rel)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).Select(n => rel + "/" + n);

        /// <summary>
        /// The path of name in the folder parent; a name that is no plain name gives 400.
        /// </summary>
        private static string Child(string parent, string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
                throw TransferError(400, "invalid_name", "The name is not valid.");
            return parent + "/" + name;
        }

        /// <summary>
        /// The item id names, which must be a folder (or a file) on which the user has the right.
        /// </summary>
        private string ItemRel(Request r, string id, bool folder, string right)
        {
            var rel = RelOf(r, id);
            if (Directory.Exists(Full(rel)) != folder)
                throw TransferError(404, "not_found", "No such item.");
            if (!(bool)PermissionsOf(RoleOn(r, rel))[right])
                throw TransferError(403, "forbidden", "The user may not do this here.");
            return rel;
        }

        [Route("GET", "/folders/{id}/nodes")]
        private object GetFolderNodes(Request r)
        {
            var rels = r.Params["id"] == "projects"
                ? ProjectsOf(r).Select(p => p.Name)
                : ChildRels(ItemRel(r, r.Params["id"], true, "can_preview"));
            return rels.Select(rel => new JObject
            {
                ["id"] = IdOf(rel), ["name"] = Path.GetFileName(rel),
                ["type"] = File.Exists(Full(rel)) ? "file" : "folder", ["volume"] = !rel.Contains('/'),
                ["my_role"] = RoleNumber(RoleOn(r, rel)), ["my_permissions"] = PermissionsOf(RoleOn(r, rel)),
            });
        }

        /// <summary>
        /// A folder of that name already there is the answer; a file of that name gives 409.
        /// </summary>
        [Route("POST", "/folders")]
        private object PostFolder(Request r)
        {
            var rel = Child(ItemRel(r, (string)r.Body["parent"]?["id"], true, "can_upload"), r.Str("name"));
            if (File.Exists(Full(rel)))
                throw TransferError(409, "item_name_in_use", "A file of that name is there.");
            if (!Directory.Exists(Full(rel)))
            {
                Directory.CreateDirectory(Full(rel));
                Record(r, "create", rel);
            }
            return ItemJson(r, rel);
        }

        /// <summary>
        /// Whether a file of that name and size may go into the folder: the project's size limit
        /// must leave room for it (422 item_quota_error).
        /// </summary>
        [Route("GET", "/items/knock")]
        private object GetItemsKnock(Request r)
        {
            var parent = ItemRel(r, r.Query["knock_id"], true, "can_upload");
            Child(parent, r.Query["name"]);
            var size = long.Parse(r.Query["size"] ?? "0");
            var project = ProjectOf(r.Data, parent);
            var room = project == null ? null : project.SizeLimit - (long)VolumeJson(r, project)["vol_size"];
            if (room < size)
                throw TransferError(422, "item_quota_error", "The project has no room for the file.");
            return new { name = r.Query["name"], size, room };
        }

        [Route("POST", "/folders/{id}/multipart_uploads")]
        private object PostMultipartUpload(Request r) => BeginUpload(r, ItemRel(r, r.Params["id"], true, "can_upload"));

        /// <summary>
        /// Starts a multipart upload of the body's size into rel (a folder, or the file whose
        /// content it replaces).
        /// </summary>
        private object BeginUpload(Request r, string rel)
        {
            var upload = new Upload { Parent = rel, Size = (long)r.Body["size"], Secret = NewSecret() };
            var key = NewSecret().Substring(0, 32);
            lock (sync)
                uploads[key] = upload;
            return new { s3key = key };
        }

        /// <summary>
        /// The upload of the route's key, into the route's item.
        /// </summary>
        private Upload UploadOf(Request r)
        {
            var parent = RelOf(r, r.Params["id"]);
            Upload upload;
            lock (sync)
                uploads.TryGetValue(r.Params["key"], out upload);
            if (upload?.Parent != parent)
                throw TransferError(404, "not_found", "No such upload.");
            return upload;
        }

        [Route("POST", "/folders/{id}/multipart_uploads/{key}/parts/{n}")]
        private object PostMultipartUploadPart(Request r) => PartUrl(r, UploadOf(r));

        private object PartUrl(Request r, Upload upload)
        {
            if (!int.TryParse(r.Params["n"], out var n) || n < 1 || n > 10000)
                throw TransferError(400, "invalid_part_number", "Parts are numbered 1 to 10000.");
            return new { url = $"{r.BaseUrl}/multipart_uploads/{r.Params["key"]}/parts/{n}?signature={upload.Secret}" };
        }

        /// <summary>
        /// A part, as a storage service takes it: the URL's signature, the body's Content-MD5
        /// (400 bad_digest when it differs); the answer's ETag is the quoted MD5 in hex.
        /// </summary>
        [Route("PUT", "/multipart_uploads/{key}/parts/{n}", Anonymous = true)]
        private Reply PutMultipartUploadPart(Request r)
        {
            Upload upload;
            lock (sync)
                uploads.TryGetValue(r.Params["key"], out upload);
            if (upload == null || r.Query["signature"] != upload.Secret)
                throw TransferError(403, "signature_does_not_match", "The URL is not valid.");
            var md5 = MD5.Create().ComputeHash(r.BodyBytes);
            if (r.Header("Content-MD5") != Convert.ToBase64String(md5))
                throw TransferError(400, "bad_digest", "Content-MD5 does not match the part.");
            File.WriteAllBytes(StateFile("uploads", r.Params["key"], r.Params["n"]), r.BodyBytes);
            var reply = new Reply();
            reply.Headers["ETag"] = "\"" + string.Concat(md5.Select(b => b.ToString("x2"))) + "\"";
            lock (sync)
                upload.ETags[int.Parse(r.Params["n"])] = reply.Headers["ETag"];
            return reply;
        }

        /// <summary>
        /// Joins the parts whose ETags are given, in that order, into the file of that name in
        /// the folder (a file there is replaced). 400 when an ETag is not the part's or the parts
        /// do not make the size begun with.
        /// </summary>
        [Route("POST", "/folders/{id}/multipart_uploads/{key}/finish")]
        private object PostMultipartUploadFinish(Request r)
        {
            var upload = UploadOf(r);
            var rel = Child(upload.Parent, r.Str("name"));
            if (Directory.Exists(Full(rel)))
                throw TransferError(409, "item_name_in_use", "A folder of that name is there.");
            var existed = File.Exists(Full(rel));
            JoinParts(r, upload, rel);
            Record(r, existed ? "modify" : "create", rel);
            return ItemJson(r, rel);
        }

        /// <summary>
        /// Writes the parts whose ETags the body gives, in that order, as the file rel, and ends
        /// the upload; 400 when an ETag is not its part's or the parts do not make the size begun
        /// with.
        /// </summary>
        private void JoinParts(Request r, Upload upload, string rel)
        {
            var etags = (r.Body["etags"] as JArray)?.Values<string>().ToArray() ?? new string[0];
            var parts = etags.Select((_, i) => StateFile("uploads", r.Params["key"], (i + 1).ToString())).ToArray();
            lock (sync)
                if (etags.Length == 0 || etags.Where((etag, i) => !upload.ETags.TryGetValue(i + 1, out var sent) || sent != etag).Any()
                    || parts.Sum(p => new FileInfo(p).Length) != upload.Size)
                    throw TransferError(400, "invalid_parts", "The parts do not match the upload.");
            using (var file = File.Create(Full(rel)))
                foreach (var part in parts)
                    using (var from = File.OpenRead(part))
                        from.CopyTo(file);
            DropUpload(r.Params["key"]);
        }

        [Route("DELETE", "/folders/{id}/multipart_uploads/{key}")]
        private object DeleteMultipartUpload(Request r)
        {
            UploadOf(r);
            DropUpload(r.Params["key"]);
            return new { };
        }

        private void DropUpload(string key)
        {
            lock (sync)
                uploads.Remove(key);
            var dir = Path.Combine(dataDir, ".mivoto", "uploads", key);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// A URL from which the file can be read while the server runs.
        /// </summary>
        [Route("GET", "/files/{id}/token")]
        private object GetFileToken(Request r)
        {
            var rel = ItemRel(r, r.Params["id"], false, "can_download");
            var token = NewSecret();
            lock (sync)
                downloads[token] = rel;
            return new { url = r.BaseUrl + "/downloads/" + token };
        }

        /// <summary>
        /// The file, or with Range: bytes=from-[to] that range (206 with Content-Range; 416 when
        /// it starts past the end).
        /// </summary>
        [Route("GET", "/downloads/{token}", Anonymous = true)]
        private Reply GetDownload(Request r)
        {
            string rel;
            lock (sync)
                downloads.TryGetValue(r.Params["token"], out rel);
            if (rel == null || !File.Exists(Full(rel)))
                throw TransferError(404, "not_found", "No such download.");
            using (var file = File.OpenRead(Full(rel)))
            {
                long total = file.Length, from = 0, to = total - 1;
                var range = Regex.Match(r.Header("Range") ?? "", @"^bytes=(\d+)-(\d*)$");
                if (range.Success)
                {
                    from = long.Parse(range.Groups[1].Value);
                    to = range.Groups[2].Value == "" ? to : Math.Min(to, long.Parse(range.Groups[2].Value));
                    if (from > to)
                    {
                        var none = Reply.Json(416, new { error = "invalid_range" });
                        none.Headers["Content-Range"] = "bytes */" + total;
                        return none;
                    }
                }
                file.Position = from;
                var reply = new Reply { Status = range.Success ? 206 : 200, Body = new BinaryReader(file).ReadBytes((int)(to - from + 1)) };
                if (range.Success)
                    reply.Headers["Content-Range"] = $"bytes {from}-{to}/{total}";
                return reply;
            }
        }

        [Route("GET", "/files/{id}/sha1")]
        private object GetFileSha1(Request r)
        {
            using (var file = File.OpenRead(Full(ItemRel(r, r.Params["id"], false, "can_download"))))
                return new { sha1 = string.Concat(SHA1.Create().ComputeHash(file).Select(b => b.ToString("x2"))) };
        }
    }
}

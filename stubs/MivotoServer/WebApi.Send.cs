using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// Item mails and share links (kept in .mivoto/item_mails/&lt;id&gt;.json, the files of a direct
    /// send beside them in .mivoto/item_mails/&lt;id&gt;/), the address book, the team's users and
    /// groups, an item with its contents and metadata, its permissions, tags and property values
    /// (.mivoto/metadata.json), and thumbnails.
    /// </summary>
    public partial class WebApi
    {
        /// <summary>
        /// JSON as it stands: dates stay the strings they were (yyyy-MM-dd).
        /// </summary>
        private static JObject AsIs(string json) =>
            JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? new JObject();

        private static ApiError MailError(string code) =>
            new ApiError(400, new { error = "bad_request", type = "error", message = code, code });

        [Route("POST", "/item_mails")]
        private object PostItemMail(Request r)
        {
            var mail = AsIs(Encoding.UTF8.GetString(r.BodyBytes));
            CheckItemMail(r, mail, true);
            return SaveItemMail(r, mail, null, NewItemMailId());
        }

        /// <summary>
        /// Changes the user's item mail: its destinations become those sent, each one with an id
        /// keeping its link (access_key).
        /// </summary>
        [Route("PUT", "/item_mails/{id}")]
        private object PutItemMail(Request r)
        {
            var file = Path.Combine(dataDir, ".mivoto", "item_mails", r.Params["id"] + ".json");
            var old = File.Exists(file) ? AsIs(File.ReadAllText(file)) : null;
            if (old == null || (string)old["sender"] != r.User.Login)
                throw new ApiError(404, new { error = "not_found", type = "error", message = "No such item mail.", code = "not_found" });
            var mail = AsIs(Encoding.UTF8.GetString(r.BodyBytes));
            CheckItemMail(r, mail, true);
            return SaveItemMail(r, mail, old, (string)old["id"]);
        }

        /// <summary>
        /// Local files sent with the mail (multipart: item_mail, via, files[]): they are kept with
        /// the mail, which then names them.
        /// </summary>
        [Route("POST", "/direct_item_mails")]
        private object PostDirectItemMail(Request r)
        {
            var parts = ReadMultipart(r);
            var mail = AsIs(Encoding.UTF8.GetString(parts.First(p => p.Name == "item_mail").Data));
            mail["via"] = Encoding.UTF8.GetString(parts.FirstOrDefault(p => p.Name == "via")?.Data ?? new byte[0]);
            CheckItemMail(r, mail, false);
            var files = parts.Where(p => p.FileName != null).ToArray();
            if (files.Length == 0)
                throw MailError("invalid_item_ids_error");
            var id = NewItemMailId();
            mail["item_ids"] = new JArray(files.Select(f =>
            {
                var rel = ".mivoto/item_mails/" + id + "/" + Path.GetFileName(f.FileName);
                Directory.CreateDirectory(Path.GetDirectoryName(Full(rel)));
                File.WriteAllBytes(Full(rel), f.Data);
                return IdOf(rel);
            }));
            return SaveItemMail(r, mail, null, id);
        }

        /// <summary>
        /// The checks of an item mail, with the team's rules (settings.item_mails): destinations
        /// (mail addresses, or a share link's names), download limits, the items (those the user
        /// may send or share), password and expiry.
        /// </summary>
        private void CheckItemMail(Request r, JObject mail, bool withItems)
        {
            var settings = r.Data.Enterprise["settings"] as JObject ?? new JObject();
            var rules = settings["item_mails"] as JObject ?? new JObject();
            var shareLink = (bool?)mail["share_link"] == true;
            if (shareLink && !((bool?)settings["share_link"]?["enabled"] == true && (bool?)settings["share_link"]?["create_share_link"] == true))
                throw new ApiError(403, new { error = "forbidden", type = "error", message = "The team makes no share links.", code = "forbidden" });
            var destinations = (mail["destinations"] as JArray)?.OfType<JObject>().ToArray() ?? new JObject[0];
            if (destinations.Length == 0)
                throw MailError("blank_destinations_error");
            foreach (var d in destinations)
            {
                if (!shareLink && !Regex.IsMatch((string)d["email"] ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s.]+$"))
                    throw MailError("invalid_destinations_error");
                var limit = (int?)d["download_limit"];
                if (limit != null && limit != 0 && limit != 1)
                    throw MailError("invalid_destination_type_error");
            }
            if (withItems)
            {
                var ids = (mail["item_ids"] as JArray)?.Select(id => (string)id).ToArray() ?? new string[0];
                if (ids.Length == 0 || ids.Any(id => !MaySend(r, id, shareLink ? "can_share" : "can_send_item_box")))
                    throw MailError("invalid_item_ids_error");
            }
            var password = (string)mail["password"];
            if (string.IsNullOrEmpty(password))
            {
                if ((bool?)rules["password_required"] == true)
                    throw MailError("blank_password_error");
            }
            else if (password.Length < 8 || !Regex.IsMatch(password, @"^[\x21-\x7e]+$"))
                throw MailError("invalid_password_error");
            var expires = (string)mail["expires_at"];
            if (string.IsNullOrEmpty(expires))
            {
                if ((bool?)rules["expires_at_required"] == true)
                    throw MailError("expires_at_required_error");
            }
            else if ((int?)rules["max_limit"] > 0
                && DateTime.ParseExact(expires, "yyyy-MM-dd", CultureInfo.InvariantCulture) > DateTime.Today.AddDays((int)rules["max_limit"]))
                throw MailError("too_late_expires_at_error");
        }

        private bool MaySend(Request r, string id, string right)
        {
            try
            {
                return (bool)PermissionsOf(RoleOn(r, RelOf(r, id)))[right];
            }
            catch (ApiError)
            {
                return false;
            }
        }

        /// <summary>
        /// The next item mail's id, its file taken at once.
        /// </summary>
        private string NewItemMailId()
        {
            lock (sync)
            {
                var dir = Path.GetDirectoryName(StateFile("item_mails", "x"));
                var id = (Directory.GetFiles(dir, "*.json").Length + 1).ToString();
                File.WriteAllText(Path.Combine(dir, id + ".json"), "{}");
                return id;
            }
        }

        /// <summary>
        /// Keeps the mail with its sender, and answers it without its password: each destination
        /// with an id and a link key (those of the old mail's destination of that id).
        /// </summary>
        private JObject SaveItemMail(Request r, JObject mail, JObject old, string id)
        {
            var before = (old?["destinations"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            foreach (var d in mail["destinations"].OfType<JObject>())
            {
                var given = (string)d["id"];
                var known = before.Find(b => (string)b["id"] == given);
                if (given != null && known == null)
                    throw MailError("invalid_destinations_error");
                d["id"] = given ?? NewSecret().Substring(0, 12);
                d["access_key"] = known?["access_key"] ?? NewSecret();
            }
            mail["id"] = id;
            mail["sender"] = r.User.Login;
            mail["has_password"] = !string.IsNullOrEmpty((string)mail["password"]);
            // Writing this file is all this stub does with the mail: no message is sent to the
            // destinations' addresses.
            File.WriteAllText(StateFile("item_mails", id + ".json"), mail.ToString());
            var reply = (JObject)mail.DeepClone();
            reply.Remove("password");
            reply.Remove("sender");
            return reply;
        }

        private class Part
        {
            internal string Name, FileName;
            internal byte[] Data;
        }

        /// <summary>
        /// The parts of a multipart/form-data body: name, file name (null for a field) and data.
        /// </summary>
        private static List<Part> ReadMultipart(Request r)
        {
            var boundary = Regex.Match(r.Header("Content-Type") ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            var body = new byte[r.BodyBytes.Length + 2];
            body[0] = (byte)'\r';
            body[1] = (byte)'\n';
            Buffer.BlockCopy(r.BodyBytes, 0, body, 2, r.BodyBytes.Length);
            var parts = new List<Part>();
            for (var at = IndexOf(body, delimiter, 0); at >= 0;)
            {
                var start = at + delimiter.Length + 2;
                var next = IndexOf(body, delimiter, start);
                var headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (next < 0 || headEnd < 0 || headEnd > next)
                    break;
                var head = Encoding.UTF8.GetString(body, start, headEnd - start);
                var fileName = Regex.Match(head, "filename=\"([^\"]*)\"");
                parts.Add(new Part
                {
                    Name = Regex.Match(head, "\\bname=\"([^\"]*)\"").Groups[1].Value,
                    FileName = fileName.Success ? fileName.Groups[1].Value : null,
                    Data = new ArraySegment<byte>(body, headEnd + 4, next - headEnd - 4).ToArray(),
                });
                at = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (var i = from; i <= data.Length - what.Length; i++)
            {
                var j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        [Route("GET", "/addresses")]
        private object GetAddresses(Request r) => r.User.Addresses;

        [Route("GET", "/users/{id}")]
        private object GetUser(Request r) => r.Data.Users.Where(u => u.Id == r.Params["id"]).Select(UserJson).FirstOrDefault()
            ?? throw new ApiError(404, new { error = "not_found", type = "error", message = "No such user.", code = "not_found" });

        /// <summary>
        /// The path of the item that /files/{id} or /folders/{id} names (404 when it is not of
        /// that kind).
        /// </summary>
        private string ItemRel(Request r)
        {
            var rel = RelOf(r, r.Params["id"]);
            if (r.Path.StartsWith("/files/") != File.Exists(Full(rel)))
                throw new ApiError(404, new { error = "not_found", type = "error", message = "No such item.", code = "not_found" });
            return rel;
        }

        private string MetadataFile => Path.Combine(dataDir, ".mivoto", "metadata.json");

        /// <summary>
        /// Tags by item id, and property values (each with its id and its item's id, fid).
        /// </summary>
        private JObject Metadata() => File.Exists(MetadataFile)
            ? AsIs(File.ReadAllText(MetadataFile))
            : new JObject { ["tags"] = new JObject(), ["property_values"] = new JArray(), ["next_id"] = 1 };

        private void SaveMetadata(JObject metadata) => File.WriteAllText(StateFile("metadata.json"), metadata.ToString());

        /// <summary>
        /// The item with a folder's contents, a file's extra, its tags, its project's properties,
        /// its property values, and its uploader (the user who last made or changed it through the
        /// API).
        /// </summary>
        [Route("GET", "/files/{id}")]
        [Route("GET", "/folders/{id}")]
        private object GetItem(Request r)
        {
            var rel = ItemRel(r, r.Params["id"], r.Path.StartsWith("/folders/"), "can_preview");
            var item = ItemJson(r, rel);
            var key = IdOf(rel);
            if (File.Exists(Full(rel)))
                item["extra"] = new JObject();
            else
            {
                var entries = ChildRels(rel).Select(child => ItemJson(r, child)).ToArray();
                item["item_collection"] = new JObject { ["total_count"] = entries.Length, ["entries"] = new JArray(entries) };
            }
            var metadata = Metadata();
            item["tags"] = new JArray((metadata["tags"][key] ?? new JArray()).Select((word, i) => new JObject { ["id"] = i + 1, ["word"] = word }));
            var project = ProjectOf(r.Data, rel);
            item["properties"] = new JArray((project?.Properties ?? new List<JObject>()).Select(p => new JObject(p) { ["volume_id"] = IdOf(project.Name) }));
            item["property_values"] = new JArray(metadata["property_values"].Where(v => (string)v["fid"] == key));
            item["uploader"] = Events().LastOrDefault(e => (string)e["target"]?["item"]?["id"] == key && new[] { "create", "modify" }.Contains((string)e["action"]))?["account"]?["user"];
            return item;
        }

        [Route("GET", "/files/{id}/permissions")]
        [Route("GET", "/folders/{id}/permissions")]
        private object GetItemPermissions(Request r) => PermissionsOf(RoleOn(r, ItemRel(r)));

        /// <summary>
        /// The rel of an item whose metadata the user may edit; 403 otherwise.
        /// </summary>
        private string EditableRel(Request r, string rel)
        {
            if (!(bool)PermissionsOf(RoleOn(r, rel))["can_edit_metadata"])
                throw new ApiError(403, new { error = "forbidden", type = "error", message = "The metadata is not yours to edit.", code = "forbidden" });
            return rel;
        }

        /// <summary>
        /// The item's tags become the words given (once each).
        /// </summary>
        [Route("PATCH", "/files/{id}")]
        [Route("PATCH", "/folders/{id}")]
        private object PatchItem(Request r)
        {
            var rel = EditableRel(r, ItemRel(r));
            lock (sync)
            {
                var metadata = Metadata();
                metadata["tags"][IdOf(rel)] = new JArray((r.Body["tags"] ?? new JArray()).Select(w => (string)w).Distinct());
                SaveMetadata(metadata);
            }
            return GetItem(r);
        }

        /// <summary>
        /// A value of one of the item's project properties.
        /// </summary>
        [Route("POST", "/files/{id}/property_values")]
        [Route("POST", "/folders/{id}/property_values")]
        private object PostPropertyValue(Request r)
        {
            var rel = EditableRel(r, ItemRel(r));
            var value = AsIs(Encoding.UTF8.GetString(r.BodyBytes));
            if (ProjectOf(r.Data, rel)?.Properties.Any(p => (int?)p["id"] == (int?)value["property_id"]) != true)
                throw new ApiError(400, new { error = "bad_request", type = "error", message = "No such property.", code = "invalid_property_id" });
            lock (sync)
            {
                var metadata = Metadata();
                value["id"] = metadata["next_id"];
                value["fid"] = IdOf(rel);
                metadata["next_id"] = (int)metadata["next_id"] + 1;
                ((JArray)metadata["property_values"]).Add(value);
                SaveMetadata(metadata);
                return value;
            }
        }

        [Route("PUT", "/property_values/{id}")]
        private object PutPropertyValue(Request r)
        {
            var given = AsIs(Encoding.UTF8.GetString(r.BodyBytes));
            lock (sync)
            {
                var metadata = Metadata();
                var value = PropertyValueOf(r, metadata);
                foreach (var name in new[] { "string_value", "integer_value", "date_value", "text_value" })
                    value[name] = given[name];
                SaveMetadata(metadata);
                return value;
            }
        }

        [Route("DELETE", "/property_values/{id}")]
        private object DeletePropertyValue(Request r)
        {
            lock (sync)
            {
                var metadata = Metadata();
                PropertyValueOf(r, metadata).Remove();
                SaveMetadata(metadata);
                return new JObject();
            }
        }

        /// <summary>
        /// The property value of the path's id, on an item the user may edit.
        /// </summary>
        private JObject PropertyValueOf(Request r, JObject metadata)
        {
            var value = metadata["property_values"].OfType<JObject>().FirstOrDefault(v => (string)v["id"] == r.Params["id"])
                ?? throw new ApiError(404, new { error = "not_found", type = "error", message = "No such property value.", code = "not_found" });
            EditableRel(r, RelOf(r, (string)value["fid"]));
            return value;
        }

        /// <summary>
        /// A png of the image file within max_width x max_height (times pixel_ratio); 404 when
        /// the file is no image.
        /// </summary>
        [Route("GET", "/files/{id}/thumbnail")]
        private object GetThumbnail(Request r)
        {
            var rel = ItemRel(r);
            Bitmap image;
            try
            {
                image = new Bitmap(Full(rel));
            }
            catch (Exception)
            {
                throw new ApiError(404, new { error = "not_found", type = "error", message = "No thumbnail.", code = "not_found" });
            }
            using (image)
            {
                double Max(string name) => double.Parse(r.Query[name] ?? "128", CultureInfo.InvariantCulture) * double.Parse(r.Query["pixel_ratio"] ?? "1", CultureInfo.InvariantCulture);
                var scale = Math.Min(1, Math.Min(Max("max_width") / image.Width, Max("max_height") / image.Height));
                using (var thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                using (var png = new MemoryStream())
                {
                    thumbnail.Save(png, ImageFormat.Png);
                    return new Reply { ContentType = "image/png", Body = png.ToArray() };
                }
            }
        }
    }
}

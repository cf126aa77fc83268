using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Libms2;
using Libms2.Model;
using Libms2.MultipartFormData;
using Libms2.Utils;
using Mivoto.Interfaces;
using Mivoto.Util;
using Newtonsoft.Json;
using GroupEntry = Libms2.Model.GroupEntry;
using UserEntry = Libms2.Model.UserEntry;

namespace Mivoto
{
    /// <summary>
    /// The calls of the send, address book, share-link and metadata screens.
    /// </summary>
    public partial class MivotoClient : IGetFileInfo2Api, IGetFileInfo3Api, IQueryProjectPermissionsApi
    {
        /// <summary>
        /// The file's thumbnail (GetThumbnailRequest's defaults: a square png of at most 128 px at
        /// pixel ratio 2); null when the file has none.
        /// </summary>
        public Task<Bitmap> GetThumbnailAsync(string id)
        {
            var want = new GetThumbnailRequest { Id = id };
            return CallImageAsync(new BaseRequest("/files/{id}/thumbnail").Path("id", Utenc.UrlEncode(want.Id))
                .Query("format", want.Format).Query("style", want.Style).Query("page", want.Page.ToString())
                .Query("max_width", want.MaxWidth.ToString()).Query("max_height", want.MaxHeight.ToString())
                .Query("pixel_ratio", want.PixelRatio.ToString()));
        }

        /// <summary>
        /// Mails the server items (item_ids) to the destinations, or makes share links of them
        /// (share_link); with an id, changes that item mail.
        /// </summary>
        public Task<ItemMail> ItemMailAsync(ItemMail mail)
        {
            var request = mail.id == null
                ? new BaseRequest("/item_mails").Post()
                : new BaseRequest("/item_mails/{id}").Put().Path("id", Utenc.UrlEncode(mail.id));
            return CallAsync<ItemMail>(request.Json(mail));
        }

        /// <summary>
        /// Uploads the local files (localFiles) with the mail (multipart/form-data: the mail's
        /// JSON as "item_mail", via, and the files as "files[]") and mails them. progress gets the
        /// share of the body sent (0 to 1); what it throws ends the upload. via is "WEB" for a
        /// team on object storage, else "".
        /// </summary>
        public Task DirectItemMailAsync(ItemMail mail, Action<float> progress, string via)
        {
            var boundary = "----MivotoFormBoundary" + Guid.NewGuid().ToString("N");
            var form = new Builder().Add(new FormData("item_mail", JsonConvert.SerializeObject(mail))).Add(new FormData("via", via));
            foreach (var file in mail.localFiles ?? new string[0])
                form.Add(new FormDataFromFile("files[]", Path.GetFileName(file), null, file));
            var size = new BytesCounter();
            form.WriteTo(size, boundary);
            return CallAsync<ItemMail>(new BaseRequest("/direct_item_mails").Post().Json(mail)
                .MinimumTimeout(Timeout.InfiniteTimeSpan)
                .RequestEncoder(info =>
                {
                    info.request.ContentType = "multipart/form-data; boundary=" + boundary;
                    info.request.ContentLength = size.Length;
                    info.request.AllowWriteStreamBuffering = false;
                    var stream = info.request.GetRequestStream();
                    try
                    {
                        form.WriteTo(new StreamTeeWithProgressReport(stream, progress, size.Length), boundary);
                    }
                    catch
                    {
                        // Closing a body cut short would throw over the reason it stopped.
                        info.request.Abort();
                        throw;
                    }
                    stream.Close();
                }));
        }

        public void OnFileSendDone()
        {
            AnalyticsShim.TrackEvent("File send");
        }

        public void OnFileSendLocalDone()
        {
            AnalyticsShim.TrackEvent("File send local");
        }

        public void OnFileLinkCreateDone()
        {
            AnalyticsShim.TrackEvent("File link create");
        }

        /// <summary>
        /// The user's address book.
        /// </summary>
        public Task<Address[]> GetAddressesAsync()
        {
            return CallAsync<Address[]>(new BaseRequest("/addresses"));
        }

        public UserEntry GetUser2(string id)
        {
            return Call<UserEntry>(new BaseRequest("/users/{id}").Path("id", Utenc.UrlEncode(id)));
        }

        /// <summary>
        /// The item with its contents (a folder's item_collection), tags, properties, property
        /// values and uploader.
        /// </summary>
        public Item GetFileInfo2(bool isFolder, string ffid)
        {
            return GetFileInfo3(isFolder, ffid, null);
        }

        public Item GetFileInfo3(bool isFolder, string ffid, string fields)
        {
            var request = ItemRequest(isFolder, ffid, "");
            return Call<Item>(string.IsNullOrEmpty(fields) ? request : request.Query("fields", fields));
        }

        /// <summary>
        /// What the user may do with the item, by their role in its project.
        /// </summary>
        public Task<Permissions> QueryProjectPermissionsAsync(bool isFolder, string id)
        {
            return CallAsync<Permissions>(ItemRequest(isFolder, id, "/permissions"));
        }

        /// <summary>
        /// The item's tags become these words.
        /// </summary>
        public void PatchTags(bool isFolder, string id, string[] words)
        {
            Call<Item>(ItemRequest(isFolder, id, "").Patch().Json(new { tags = words }));
        }

        public PropertyValue AddProp(bool isFolder, string id, int propId, PropertyValue value)
        {
            value.property_id = propId;
            return Call<PropertyValue>(ItemRequest(isFolder, id, "/property_values").Post().Json(value));
        }

        public PropertyValue UpdateProp(int id, PropertyValue value)
        {
            return Call<PropertyValue>(new BaseRequest("/property_values/{id}").Put().Path("id", id.ToString()).Json(value));
        }

        public void DeleteProp(int id)
        {
            Call<object>(new BaseRequest("/property_values/{id}").Delete().Path("id", id.ToString()));
        }

        /// <summary>
        /// /files/{id} or /folders/{id}, then the rest of the path.
        /// </summary>
        private static BaseRequest ItemRequest(bool isFolder, string id, string rest)
        {
            return new BaseRequest((isFolder ? "/folders" : "/files") + "/{id}" + rest).Path("id", Utenc.UrlEncode(id));
        }
    }
}

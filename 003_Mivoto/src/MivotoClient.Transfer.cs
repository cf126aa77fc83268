using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume2;
using Mivoto.Interfaces.Resume2.DL;
using Mivoto.Util.Resume;
using Libms2;
using Libms2.Exceptions;
using Libms2.Model;
using Libms2.Models;
using Libms2.Utils;
using Newtonsoft.Json.Linq;

namespace Mivoto
{
    /// <summary>
    /// The calls of the resumable transfers: the folder tree to upload into, the folders and
    /// multipart uploads of an upload, and the items, ranged downloads and hashes of a download.
    /// A part is sent to, and a file read from, the URL the service gives for it, without the
    /// session's token.
    /// </summary>
    public partial class MivotoClient : IUploadWebApi, IDownloadWebApi, IDownloadWebApi2, ISha1HashLowerTextApi,
        IGetFolderNodesByIdApi
    {
        /// <summary>
        /// The folders and files in a folder (MyFolderId for the user's own, ProjectListId for the
        /// projects), each with the user's role and rights on it.
        /// </summary>
        public Task<FolderNode[]> GetFolderNodesById(string id)
        {
            return CallAsync<FolderNode[]>(new BaseRequest("/folders/{id}/nodes").Path("id", Utenc.UrlEncode(id)));
        }

        public Task<Item> CreateFolderAsync(string name, string parent_id, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<Item>(new BaseRequest("/folders").Post()
                .Json(new { name, parent = new ParentInRequest { id = parent_id } }).SetCancellationToken(token));
        }

        /// <summary>
        /// Asks whether a file of that name and size may go into the folder knock_id; a project
        /// without room for it gives ItemQuotaErrorException.
        /// </summary>
        public async Task<dynamic> GetItemsKnock(string name, long size, string knock_id, CancellationToken token = default(CancellationToken))
        {
            try
            {
                return await CallAsync<JObject>(new BaseRequest("/items/knock").Query("name", name).Query("size", size.ToString())
                    .Query("knock_id", knock_id).SetCancellationToken(token));
            }
            catch (HttpErrorWithJsonException e) when ((e.Json as ErrorModel)?.code == "item_quota_error")
            {
                throw new ItemQuotaErrorException();
            }
        }

        public Task<BeginMultipartUploadResponse> BeginMultipartUpload(string parent_id, long size, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<BeginMultipartUploadResponse>(MultipartUpload(parent_id, "", token).Post().Json(new { size }));
        }

        public Task<PrepareOneOfMultipartUploadResponse> PrepareOneOfMultipartUpload(string parent_id, string s3key, int part_number, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<PrepareOneOfMultipartUploadResponse>(MultipartUpload(parent_id, s3key + "/parts/" + part_number, token).Post());
        }

        public Task<Item> FinishMultipartUpload(string parent_id, string s3key, IEnumerable<string> etags, string name, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<Item>(MultipartUpload(parent_id, s3key + "/finish", token).Post().Json(new { name, etags }));
        }

        public Task CancelMultipartUpload(string parent_id, string s3key, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<NoJsonResponseFromServer>(MultipartUpload(parent_id, s3key, token).Delete());
        }

        private static BaseRequest MultipartUpload(string parent_id, string rest, CancellationToken token)
        {
            return new BaseRequest("/folders/{id}/multipart_uploads" + (rest == "" ? "" : "/" + rest))
                .Path("id", Utenc.UrlEncode(parent_id)).SetCancellationToken(token);
        }

        /// <summary>
        /// PUTs the part to the URL that PrepareOneOfMultipartUpload gave, with its MD5, and gives
        /// the ETag the storage answers; sendProgress gets the part's share sent (0 to 1).
        /// </summary>
        public async Task<string> SendOneOfMultipartUpload(string url, string md5Base64, Stream stream, Action<float> sendProgress, CancellationToken token = default(CancellationToken))
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.ContentLength = stream.Length;
            request.AllowWriteStreamBuffering = false;
            request.Headers["Content-MD5"] = md5Base64;
            using (token.Register(request.Abort))
            {
                using (var body = await request.GetRequestStreamAsync())
                    await stream.CopyToAsync(new StreamTeeWithProgressReport(body, sendProgress, stream.Length), 81920, token);
                using (var response = await request.GetResponseAsync())
                    return response.Headers[HttpResponseHeader.ETag];
            }
        }

        /// <summary>
        /// Where the file can be read from (a URL that serves byte ranges).
        /// </summary>
        public Task<GetTokenResponse> GetTokenAsync(string item_id)
        {
            return CallAsync<GetTokenResponse>(new BaseRequest("/files/{id}/token").Path("id", Utenc.UrlEncode(item_id)));
        }

        /// <summary>
        /// The bytes from..to of the file (to -1: the whole file, asked without a range); the
        /// answer tells the range it holds.
        /// </summary>
        public async Task<IDownloadItemResponse> DownloadItemAsync(string item_id, long from, long to)
        {
            var request = (HttpWebRequest)WebRequest.Create((await GetTokenAsync(item_id)).url);
            if (to >= 0)
                request.AddRange(from, to);
            return new DownloadItemResponse((HttpWebResponse)await request.GetResponseAsync());
        }

        private class DownloadItemResponse : IDownloadItemResponse
        {
            private readonly HttpWebResponse response;

            internal DownloadItemResponse(HttpWebResponse response)
            {
                this.response = response;
                WebStream = response.GetResponseStream();
                var range = new ContentRangeParser(response.Headers[HttpResponseHeader.ContentRange] ?? "");
                RangeFrom = range.Valid ? range.From : 0;
                RangeTo = range.Valid ? range.To : response.ContentLength - 1;
            }

            public Stream WebStream { get; }
            public long RangeFrom { get; }
            public long RangeTo { get; }

            public void Dispose() => response.Dispose();
        }

        /// <summary>
        /// The SHA-1 of the file's content, in lower-case hex.
        /// </summary>
        public async Task<string> Sha1HashLowerTextAsync(string item_id)
        {
            return (string)(await CallAsync<JObject>(new BaseRequest("/files/{id}/sha1").Path("id", Utenc.UrlEncode(item_id))))["sha1"];
        }

        public async Task<byte[]> Sha1HashAsync(string item_id)
        {
            var hex = await Sha1HashLowerTextAsync(item_id);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}

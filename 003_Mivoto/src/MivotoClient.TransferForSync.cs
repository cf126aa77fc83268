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
using Libms2.Model;
using Newtonsoft.Json.Linq;

namespace Mivoto
{
    /// <summary>
    /// The transfer calls that the sync engine makes too (folder nodes, download, SHA-1, create
    /// folder, multipart upload and its part send, the file's info). They belong to the transfers
    /// and send areas (MivotoClient.Transfer.cs, MivotoClient.Send.cs), written at the same time;
    /// this copy, with the same signatures, lets the sync engine run before they land, and goes
    /// once they have (with stubs/MivotoServer/WebApi.TransferForSync.cs).
    /// </summary>
    public partial class MivotoClient : IGetFolderNodesByIdApi, IDownloadWebApi, IDownloadWebApi2, ISha1HashLowerTextApi, IUploadWebApi, IGetFileInfo2Api
    {
        /// <summary>
        /// The folder's child nodes with the user's role and rights; ProjectListId gives the
        /// user's projects.
        /// </summary>
        public Task<FolderNode[]> GetFolderNodesById(string id)
        {
            return CallAsync<FolderNode[]>(new BaseRequest("/folders/{id}/nodes").Path("id", Utenc.UrlEncode(id)));
        }

        public Item GetFileInfo2(bool isFolder, string ffid)
        {
            return CallAsync<Item>(new BaseRequest(isFolder ? "/folders/{id}" : "/files/{id}").Path("id", Utenc.UrlEncode(ffid))).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A URL that serves the file's content (with Range).
        /// </summary>
        public Task<GetTokenResponse> GetTokenAsync(string item_id)
        {
            return CallAsync<GetTokenResponse>(new BaseRequest("/files/{id}/token").Path("id", Utenc.UrlEncode(item_id)));
        }

        /// <summary>
        /// The bytes from to to (both included; to -1 for all of them) of the file.
        /// </summary>
        public async Task<IDownloadItemResponse> DownloadItemAsync(string item_id, long from, long to)
        {
            var token = await GetTokenAsync(item_id);
            var request = (HttpWebRequest)WebRequest.Create(token.url);
            if (to >= 0)
                request.AddRange(from, to);
            var response = await request.GetResponseAsync();
            var range = new ContentRangeParser(response.Headers[HttpResponseHeader.ContentRange] ?? "");
            return new DownloadItemResponse(response, range.Valid ? range.From : 0, range.Valid ? range.To : response.ContentLength - 1);
        }

        private class DownloadItemResponse : IDownloadItemResponse
        {
            private readonly WebResponse response;

            public DownloadItemResponse(WebResponse response, long from, long to)
            {
                this.response = response;
                WebStream = response.GetResponseStream();
                RangeFrom = from;
                RangeTo = to;
            }

            public Stream WebStream { get; }
            public long RangeFrom { get; }
            public long RangeTo { get; }

            public void Dispose() => response.Dispose();
        }

        public async Task<byte[]> Sha1HashAsync(string item_id)
        {
            var hex = await Sha1HashLowerTextAsync(item_id);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        public async Task<string> Sha1HashLowerTextAsync(string item_id)
        {
            return (string)(await CallAsync<JObject>(new BaseRequest("/files/{id}/sha1").Path("id", Utenc.UrlEncode(item_id))))["sha1"];
        }

        public Task<Item> CreateFolderAsync(string name, string parent_id, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<Item>(new BaseRequest("/folders").Post().Json(new { name, parent = new ParentInRequest { id = parent_id } }).SetCancellationToken(token));
        }

        /// <summary>
        /// Asks whether the file may be uploaded into the folder knock_id.
        /// </summary>
        public async Task<dynamic> GetItemsKnock(string name, long size, string knock_id, CancellationToken token = default(CancellationToken))
        {
            return await CallAsync<JObject>(new BaseRequest("/items/knock").Query("name", name).Query("size", size.ToString())
                .Query("knock_id", knock_id).SetCancellationToken(token));
        }

        public Task<BeginMultipartUploadResponse> BeginMultipartUpload(string parent_id, long size, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<BeginMultipartUploadResponse>(new BaseRequest("/folders/{id}/multipart_upload").Path("id", Utenc.UrlEncode(parent_id))
                .Post().Json(new { size }).SetCancellationToken(token));
        }

        public Task<PrepareOneOfMultipartUploadResponse> PrepareOneOfMultipartUpload(string parent_id, string s3key, int part_number, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<PrepareOneOfMultipartUploadResponse>(UploadRequest(parent_id, s3key, "/parts/" + part_number).Post().SetCancellationToken(token));
        }

        public Task<Item> FinishMultipartUpload(string parent_id, string s3key, IEnumerable<string> etags, string name, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<Item>(UploadRequest(parent_id, s3key, "/finish").Post().Json(new { etags = etags.ToArray(), name }).SetCancellationToken(token));
        }

        public Task CancelMultipartUpload(string parent_id, string s3key, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<NoJsonResponseFromServer>(UploadRequest(parent_id, s3key, "").Delete().SetCancellationToken(token));
        }

        private static BaseRequest UploadRequest(string parent_id, string s3key, string rest)
        {
            return new BaseRequest("/folders/{id}/multipart_upload/{key}" + rest).Path("id", Utenc.UrlEncode(parent_id)).Path("key", Utenc.UrlEncode(s3key));
        }

        /// <summary>
        /// PUTs one part to the URL prepared for it, with its MD5; the answer's ETag names the part.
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
                {
                    var buf = new byte[81920];
                    long sent = 0;
                    for (int n; (n = await stream.ReadAsync(buf, 0, buf.Length, token)) > 0;)
                    {
                        await body.WriteAsync(buf, 0, n, token);
                        sent += n;
                        sendProgress?.Invoke((float)sent / Math.Max(1, stream.Length));
                    }
                }
                using (var response = await request.GetResponseAsync())
                    return response.Headers[HttpResponseHeader.ETag];
            }
        }
    }
}

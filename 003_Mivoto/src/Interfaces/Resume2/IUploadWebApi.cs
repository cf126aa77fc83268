/*
 * Adds multipart upload to folder creation: begin an upload for a parent and a size, prepare each
 * numbered part, send a part's stream to a URL with its MD5 and a progress callback, then finish
 * with the collected ETags and a name, or cancel by parent and key.
 */
using Libms2.Model;
using Libms2.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Mivoto.Interfaces.Resume2
{
    public interface IUploadWebApi : ICreateFolderWebApi
    {
        Task<BeginMultipartUploadResponse> BeginMultipartUpload(string parent_id, long size, CancellationToken token = default(CancellationToken));
        Task<PrepareOneOfMultipartUploadResponse> PrepareOneOfMultipartUpload(string parent_id, string s3key, int part_number, CancellationToken token = default(CancellationToken));
        Task<string> SendOneOfMultipartUpload(string url, string md5Base64, Stream stream, Action<float> sendProgress, CancellationToken token = default(CancellationToken));
        Task<Item> FinishMultipartUpload(string parent_id, string s3key, IEnumerable<string> etags, string name, CancellationToken token = default(CancellationToken));
        Task CancelMultipartUpload(string parent_id, string s3key, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Returns dynamic, so the shape of the result is not checked at compile time.
        /// </summary>
        Task<dynamic> GetItemsKnock(string name, long size, string knock_id, CancellationToken token = default(CancellationToken));
    }
}

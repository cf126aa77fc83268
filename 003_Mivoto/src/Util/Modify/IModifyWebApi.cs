/*
 * Follows the multipart upload steps but for modifying an existing file: begin, prepare numbered
 * parts, finish with ETags and a name, and cancel all take a file id where the upload contract
 * takes a parent id, and folder creation comes from the base interface.
 */
using Mivoto.Interfaces.Resume2;
using Mivoto.Util.Resume2.DL;
using Libms2.Model;
using Libms2.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Mivoto.Util.Modify
{
    public interface IModifyWebApi : ICreateFolderWebApi
    {
        Task<BeginMultipartUploadResponse> BeginMultipartModify(string file_id, long size, CancellationToken token = default(CancellationToken));
        Task<PrepareOneOfMultipartUploadResponse> PrepareOneOfMultipartModify(string file_id, string s3key, int part_number, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Part sending is the one step that keeps the upload name and signature.
        /// </summary>
        Task<string> SendOneOfMultipartUpload(string url, string md5Base64, Stream stream, Action<float> sendProgress, CancellationToken token = default(CancellationToken));
        Task<Item> FinishMultipartModify(string file_id, string s3key, IEnumerable<string> etags, string name, CancellationToken token = default(CancellationToken));
        Task CancelMultipartModify(string file_id, string s3key, CancellationToken token = default(CancellationToken));
        Task<dynamic> GetItemsKnock(string name, long size, string knock_id, CancellationToken token = default(CancellationToken));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mivoto.Interfaces;
using Mivoto.Util.Modify;
using Mivoto.Util.ShellSpec;
using Libms2;
using Libms2.Model;
using LibRegistryShared.Models.Paths;
using LibRegistryShared.Services;
using LibShellActionShared;

namespace Mivoto
{
    /// <summary>
    /// The calls of the cloud sync engine (SyncEngine3): folder listings, the event log, delete,
    /// move and rename, the multipart modify of a file's content, and the shell menu of the sync
    /// root.
    /// </summary>
    public partial class MivotoClient : ILsApi, IGetEventsApi, IDeleteFileFolderApi, IMoveRenameFileFolderApi, IModifyWebApi, IUpdateMivotoShellMenu
    {
        private const int LsPageSize = 100;

        private readonly PathsService shellPaths = new PathsService();

        /// <summary>
        /// One page of the folder's items, from offset.
        /// </summary>
        public Task<LsResponse> LsAsync(string id, long offset = 0)
        {
            return CallAsync<LsResponse>(new BaseRequest("/folders/{id}/items").Path("id", Utenc.UrlEncode(id))
                .Query("offset", offset.ToString()).Query("limit", LsPageSize.ToString()));
        }

        /// <summary>
        /// Every item of the folder, page after page.
        /// </summary>
        public async Task<IEnumerable<LsItem>> LsAllAsync(string id)
        {
            var all = new List<LsItem>();
            while (true)
            {
                var page = await LsAsync(id, all.Count);
                all.AddRange(page.entries ?? new LsItem[0]);
                if (page.entries == null || page.entries.Length == 0 || all.Count >= page.total_count)
                    return all;
            }
        }

        /// <summary>
        /// The newest event (none when nothing has happened yet).
        /// </summary>
        public Task<EventEntries[]> GetLatestEventAsync(CancellationToken cancellationToken)
        {
            return CallAsync<EventEntries[]>(new BaseRequest("/events/latest").SetCancellationToken(cancellationToken));
        }

        /// <summary>
        /// The events after the one whose action_id is after, oldest first; all of them when after
        /// is null.
        /// </summary>
        public Task<EventEntries[]> GetEventsAfterAsync(string after, CancellationToken cancellationToken)
        {
            var request = new BaseRequest("/events");
            if (after != null)
                request.Query("after", after);
            return CallAsync<EventEntries[]>(request.SetCancellationToken(cancellationToken));
        }

        public void DeleteFile(string id)
        {
            Call<NoJsonResponseFromServer>(new BaseRequest("/files/{id}").Path("id", Utenc.UrlEncode(id)).Delete());
        }

        public void DeleteFolder(string id)
        {
            Call<NoJsonResponseFromServer>(new BaseRequest("/folders/{id}").Path("id", Utenc.UrlEncode(id)).Delete());
        }

        public Task<Item> MoveRenameFileAsync(string id, string parentId = null, string newName = null)
        {
            return MoveRenameAsync("/files/{id}", id, parentId, newName);
        }

        public Task<Item> MoveRenameFolderAsync(string id, string parentId = null, string newName = null)
        {
            return MoveRenameAsync("/folders/{id}", id, parentId, newName);
        }

        /// <summary>
        /// A move names the new parent (PutMoveItemRequest), a rename only the new name
        /// (PutRenameItemRequest).
        /// </summary>
        private Task<Item> MoveRenameAsync(string path, string id, string parentId, string newName)
        {
            object body = parentId == null
                ? (object)new PutRenameItemRequest { name = newName }
                : new PutMoveItemRequest { name = newName, parent = new ParentInRequest { id = parentId } };
            return CallAsync<Item>(new BaseRequest(path).Path("id", Utenc.UrlEncode(id)).Put().Json(body));
        }

        public Task<BeginMultipartUploadResponse> BeginMultipartModify(string file_id, long size, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<BeginMultipartUploadResponse>(new BaseRequest("/files/{id}/multipart_modify").Path("id", Utenc.UrlEncode(file_id))
                .Post().Json(new { size }).SetCancellationToken(token));
        }

        public Task<PrepareOneOfMultipartUploadResponse> PrepareOneOfMultipartModify(string file_id, string s3key, int part_number, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<PrepareOneOfMultipartUploadResponse>(ModifyRequest(file_id, s3key, "/parts/" + part_number).Post().SetCancellationToken(token));
        }

        public Task<Item> FinishMultipartModify(string file_id, string s3key, IEnumerable<string> etags, string name, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<Item>(ModifyRequest(file_id, s3key, "/finish").Post().Json(new { etags = etags.ToArray(), name }).SetCancellationToken(token));
        }

        public Task CancelMultipartModify(string file_id, string s3key, CancellationToken token = default(CancellationToken))
        {
            return CallAsync<NoJsonResponseFromServer>(ModifyRequest(file_id, s3key, "").Delete().SetCancellationToken(token));
        }

        private static BaseRequest ModifyRequest(string file_id, string s3key, string rest)
        {
            return new BaseRequest("/files/{id}/multipart_modify/{key}" + rest).Path("id", Utenc.UrlEncode(file_id)).Path("key", Utenc.UrlEncode(s3key));
        }

        /// <summary>
        /// Keeps the sync root's shell menu where the shell extension reads it.
        /// </summary>
        public Action<IEnumerable<PathModel>> UpdateMivotoShellMenu => shellPaths.Update;

        public Func<Permissions, PathMasking, string> GetFeaturesOfPathModel => FeaturesOf;

        /// <summary>
        /// The shell menu's features for the items PathMasking names, each offered ("+") or taken
        /// away ("-") as the permissions allow: upload for what is added; view, send, comment,
        /// metadata and link for what is there. Deleting has no menu feature.
        /// </summary>
        private static string FeaturesOf(Permissions permissions, PathMasking pathMasking)
        {
            var features = new List<(MivotoFeature, bool)>();
            if ((pathMasking & PathMasking.ChildAdd) != 0)
                features.Add((MivotoFeatures.Upload, permissions.canUpload));
            if ((pathMasking & PathMasking.ChildModify) != 0)
            {
                features.Add((MivotoFeatures.Web, permissions.canPreview));
                features.Add((MivotoFeatures.FileBin, permissions.canSendItemBox));
                features.Add((MivotoFeatures.DirectFileBin, permissions.canSendItemBox));
                features.Add((MivotoFeatures.Comment, permissions.canComment));
                features.Add((MivotoFeatures.Metadata, permissions.canPreview));
                features.Add((MivotoFeatures.FileLink, permissions.canShare));
            }
            return string.Concat(features.Select(one => (one.Item2 ? "+" : "-") + one.Item1.Method));
        }
    }
}

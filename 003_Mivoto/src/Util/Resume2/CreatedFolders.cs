/*
 * Creates the folder chain for a relative path one level at a time and returns the id of the
 * deepest folder, reusing ids cached in a caller-owned dictionary so folders made for earlier
 * paths are not created again.
 */
using Mivoto.Interfaces.Resume2;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mivoto.Util.Resume2
{
    public class CreatedFolders
    {
        public static async Task<string> MkdirsAsync(ICreateFolderWebApi webApi, Dictionary<string, string> createdFolders,
            string rootParentId, string[] relativePath, bool lastIsDir, CancellationToken token)
        {
            // フォルダを作っていくたびきに、作ったフォルダのORCを登録して
            // もしファイル側でフォルダIDを解決するときはフォルダのORCももちにきて
            // そこになかったらそこから下のフォルダを作っていくのだぜ
            var lastParentId = rootParentId;
            // With lastIsDir false the last element is a file name and is skipped: for
            // ["a","b","c.txt"] only "a" and "a\nb" are visited and the id of "b" is returned; an
            // empty path returns rootParentId.
            for (int i = 0, l = relativePath.Length - (lastIsDir ? 0 : 1); i < l; i++)
            {
                // The key is the path prefix joined with "\n" and holds no root id, so one
                // dictionary serves a single root.
                var key = string.Join("\n", relativePath, 0, i + 1);
                if (createdFolders.TryGetValue(key, out var createdId))
                {
                    lastParentId = createdId;
                }
                else
                {
                    var subFolder = relativePath[i];
                    lastParentId = (await webApi.CreateFolderAsync(subFolder, lastParentId, token)).id;
                    // The dictionary is written without a lock, so calls sharing it must not run
                    // at the same time.
                    createdFolders[key] = lastParentId;
                }
            }

            return lastParentId;
        }
    }
}

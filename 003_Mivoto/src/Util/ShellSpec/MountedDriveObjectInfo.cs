using System;
using System.Collections.Generic;
using System.Linq;
using Mivoto.Interfaces;

namespace Mivoto.Util.ShellSpec
{
    /// <summary>
    /// The server item of a path on a drive that a MivotoMount has mounted (block storage): the
    /// path's names are looked up folder by folder from the mount's root folder (RootFFID). A path
    /// on no mounted drive goes to the other lookup given (the sync engine's, for the synced
    /// folder), when there is one.
    /// </summary>
    public class MountedDriveObjectInfo : IGetMivotoObjectInfo
    {
        public MountedDriveObjectInfo(Func<IEnumerable<MivotoMount>> getMountList, IGetFileInfo2Api fileInfoApi, IGetMivotoObjectInfo otherwise)
        {
            GetMivotoObjectInfo = path =>
            {
                foreach (var mount in getMountList().Select(one => one.FindMountedMount()).Where(one => one?.DokanDrv?.MountPoint != null))
                {
                    var info = InfoOf(mount, path);
                    if (info == null) continue;

                    var id = mount.RootFFID;
                    var isDir = true;
                    long size = 0;
                    foreach (var name in info.Location.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var entry = isDir
                            ? fileInfoApi.GetFileInfo2(true, id).item_collection?.entries?.FirstOrDefault(one => string.Equals(one.name, name, StringComparison.OrdinalIgnoreCase))
                            : null;
                        if (entry == null) return null;
                        id = entry.id;
                        isDir = entry.isFolder();
                        size = entry.size ?? 0;
                    }
                    return new MivotoObjectInfo
                    {
                        IsDir = isDir,
                        IsFile = !isDir,
                        IsHome = info.MountRootItself && info.MountInfo.IsHome,
                        IsProject = info.MountRootItself && info.MountInfo.IsProject,
                        Id = id,
                        Size = size,
                        FilePath = path,
                    };
                }
                return otherwise?.GetMivotoObjectInfo(path);
            };
        }

        public Func<string, MivotoObjectInfo> GetMivotoObjectInfo { get; }

        /// <summary>Where the path is on the mount's drive; null when it is not on that drive.</summary>
        private static InfoOfPath InfoOf(MivotoMount mount, string path)
        {
            var root = mount.DokanDrv.MountPoint.TrimEnd('\\', '/');
            if (path == null || !path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return null;
            var rest = path.Substring(root.Length).Replace('\\', '/');
            if (rest.Length > 0 && rest[0] != '/')
                return null;
            var location = "/" + rest.Trim('/');
            return new InfoOfPath { MountInfo = mount.MountInfo, Location = location, MountRootItself = location == "/" };
        }
    }
}

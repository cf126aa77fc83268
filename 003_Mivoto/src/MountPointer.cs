using System.IO;
using System.Linq;
using Libms2.Model;

namespace Mivoto
{
    /// <summary>
    /// Where an item of the service (an event's target: its volume-relative path, its scheme and
    /// project) is found through the drives: the mount of its project, or the My folder's when it
    /// is not a project item, and the item's path under that mount's drive.
    /// </summary>
    class MountPointer
    {
        private readonly EventEntries.Item item;
        private readonly bool openParentFolder;

        public MountPointer(EventEntries.Item item, MivotoMount[] mounts, bool openParentFolder)
        {
            this.item = item;
            this.openParentFolder = openParentFolder;
            Mounter = new ItemScheme(item.scheme).IsProject
                ? mounts.FirstOrDefault(one => !one.MountInfo.IsHome && (one.VolumeEntry?.name == item.project_name || one.ProjectDisp == item.project_name))
                : mounts.FirstOrDefault(one => one.MountInfo.IsHome);
        }

        /// <summary>The mount the item belongs to, mounted or not; null when the user has none.</summary>
        public MivotoMount Mounter { get; }

        public bool IsMounted => Mounter?.IsMounted ?? false;

        public bool CanMount => Mounter != null && Mounter.ConnectAllowed;

        /// <summary>
        /// The item's path on the drive of its mount (its folder's with openParentFolder); null
        /// when it is not mounted.
        /// </summary>
        public string FullPath
        {
            get
            {
                var mountPoint = Mounter?.FindMountedMount()?.DokanDrv?.MountPoint;
                if (mountPoint == null)
                    return null;
                var path = Path.Combine(mountPoint, (item.path ?? "").TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
                return openParentFolder ? Path.GetDirectoryName(path) : path;
            }
        }

        /// <summary>The item's path is known and is there on the drive.</summary>
        public bool IsValidAndAvailable
        {
            get
            {
                var path = FullPath;
                return !string.IsNullOrEmpty(item.path) && path != null && (File.Exists(path) || Directory.Exists(path));
            }
        }
    }
}

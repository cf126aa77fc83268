using System;
using System.Linq;
using DokanNet;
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
        /// The item's path from its drive's root (its folder's with openParentFolder). A project
        /// item's path starts with the project's name, and the project is the drive's root.
        /// </summary>
        private string DrivePath
        {
            get
            {
                var names = (item.path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Skip(new ItemScheme(item.scheme).IsProject ? 1 : 0).ToArray();
                return @"\" + string.Join(@"\", names.Take(openParentFolder ? names.Length - 1 : names.Length));
            }
        }

        /// <summary>
        /// The item's path on the drive of its mount; null when it is not mounted.
        /// </summary>
        public string FullPath
        {
            get
            {
                var mountPoint = Mounter?.FindMountedMount()?.DokanDrv?.MountPoint;
                return mountPoint == null ? null : mountPoint.TrimEnd('\\') + DrivePath;
            }
        }

        /// <summary>The item's path is known and is there on the drive (its file system says so).</summary>
        public bool IsValidAndAvailable
        {
            get
            {
                var drive = Mounter?.FindMountedMount()?.DokanDrv;
                return !string.IsNullOrEmpty(item.path) && drive != null
                    && drive.GetFileInformation(DrivePath, out _, new DokanFileInfo()) == NtStatus.Success;
            }
        }
    }
}

// Stand-in for DokanNet 1.1.2, the .NET wrapper of the Dokan user-mode file system driver. The
// served DokanNet (2.x) has another API, and Dokan itself is a Windows kernel driver. Only the
// members that Libafp2fuse's drivers use. Mount keeps the operations object under its mount point
// and blocks until Unmount, as the real call does; what the driver would call on it (CreateFile,
// FindFiles, ReadFile, ...) a host makes on Dokan.GetMounted(mountPoint), with a DokanFileInfo
// per open handle.
//
// The logger interface is Libafp2fuse.ILogger, not DokanNet.Logging.ILogger: DokanDriver.cs imports
// both DokanNet.Logging and NLog, whose ILogger would make the name ambiguous, while a type of the
// driver's own namespace is found before either import. (In the global namespace it would hide
// NLog's ILogger in every file of the programs that reference this stand-in.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using DokanNet.Logging;

namespace DokanNet
{
    public enum NtStatus : long
    {
        Success = 0,
        DeviceBusy = 0x80000011,
        NotImplemented = 0xC0000002,
        InvalidParameter = 0xC000000D,
        NoSuchFile = 0xC000000F,
        AccessDenied = 0xC0000022,
        ObjectNameCollision = 0xC0000035,
        ObjectPathNotFound = 0xC000003A,
        SharingViolation = 0xC0000043,
        LockNotGranted = 0xC0000055,
        DiskFull = 0xC000007F,
        InternalError = 0xC00000E5,
        DirectoryNotEmpty = 0xC0000101,
    }

    [Flags]
    public enum FileAccess : long
    {
        ReadData = 1,
        WriteData = 2,
        GenericWrite = 1L << 30,
        GenericRead = 1L << 31,
    }

    [Flags]
    public enum DokanOptions : long
    {
        WriteProtection = 8,
        NetworkDrive = 16,
    }

    [Flags]
    public enum FileSystemFeatures : uint
    {
        UnicodeOnDisk = 4,
    }

    public struct FileInformation
    {
        public string FileName { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime? CreationTime { get; set; }
        public DateTime? LastAccessTime { get; set; }
        public DateTime? LastWriteTime { get; set; }
        public long Length { get; set; }
    }

    /// <summary>One open handle: the host makes one per CreateFile and passes it to every later call.</summary>
    public class DokanFileInfo
    {
        public object Context { get; set; }
        public bool IsDirectory { get; set; }
        public bool DeleteOnClose { get; set; }
    }

    public class DokanException : Exception
    {
        public DokanException(int status, string message) : base(message)
        {
            HResult = status;
        }
    }

    public interface IDokanOperations
    {
        NtStatus CreateFile(string fileName, FileAccess access, FileShare share, FileMode mode, FileOptions options, FileAttributes attributes, DokanFileInfo info);
        void Cleanup(string fileName, DokanFileInfo info);
        void CloseFile(string fileName, DokanFileInfo info);
        NtStatus ReadFile(string fileName, byte[] buffer, out int bytesRead, long offset, DokanFileInfo info);
        NtStatus WriteFile(string fileName, byte[] buffer, out int bytesWritten, long offset, DokanFileInfo info);
        NtStatus FlushFileBuffers(string fileName, DokanFileInfo info);
        NtStatus GetFileInformation(string fileName, out FileInformation fileInfo, DokanFileInfo info);
        NtStatus FindFiles(string fileName, out IList<FileInformation> files, DokanFileInfo info);
        NtStatus FindFilesWithPattern(string fileName, string searchPattern, out IList<FileInformation> files, DokanFileInfo info);
        NtStatus FindStreams(string fileName, out IList<FileInformation> streams, DokanFileInfo info);
        NtStatus SetFileAttributes(string fileName, FileAttributes attributes, DokanFileInfo info);
        NtStatus SetFileTime(string fileName, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, DokanFileInfo info);
        NtStatus DeleteFile(string fileName, DokanFileInfo info);
        NtStatus DeleteDirectory(string fileName, DokanFileInfo info);
        NtStatus MoveFile(string oldName, string newName, bool replace, DokanFileInfo info);
        NtStatus SetEndOfFile(string fileName, long length, DokanFileInfo info);
        NtStatus SetAllocationSize(string fileName, long length, DokanFileInfo info);
        NtStatus LockFile(string fileName, long offset, long length, DokanFileInfo info);
        NtStatus UnlockFile(string fileName, long offset, long length, DokanFileInfo info);
        NtStatus GetDiskFreeSpace(out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes, DokanFileInfo info);
        NtStatus GetVolumeInformation(out string volumeLabel, out FileSystemFeatures features, out string fileSystemName, out uint maximumComponentLength, DokanFileInfo info);
        NtStatus GetFileSecurity(string fileName, out FileSystemSecurity security, AccessControlSections sections, DokanFileInfo info);
        NtStatus SetFileSecurity(string fileName, FileSystemSecurity security, AccessControlSections sections, DokanFileInfo info);
        NtStatus Mounted(DokanFileInfo info);
        NtStatus Unmounted(DokanFileInfo info);
    }

    public static class Dokan
    {
        private static readonly Dictionary<string, Mounting> mounts = new Dictionary<string, Mounting>(StringComparer.OrdinalIgnoreCase);

        private class Mounting
        {
            public IDokanOperations Operations;
            public readonly ManualResetEvent Unmounted = new ManualResetEvent(false);
        }

        public static int Version => 112;

        /// <summary>
        /// Holds the operations under mountPoint until Unmount. A mount point already in use fails as
        /// the driver does: DokanException with status -5 (mount error).
        /// </summary>
        public static void Mount(this IDokanOperations operations, string mountPoint, DokanOptions mountOptions,
            int threadCount, int version, TimeSpan timeout, string uncName = null, Libafp2fuse.ILogger logger = null)
        {
            logger = logger ?? new NullLogger();
            var mount = new Mounting { Operations = operations };
            lock (mounts)
            {
                if (mounts.ContainsKey(mountPoint))
                    throw new DokanException(-5, "Can't assign a drive letter or mount point");
                mounts[mountPoint] = mount;
            }
            logger.Info("mounted {0} ({1})", mountPoint, mountOptions);
            operations.Mounted(new DokanFileInfo());
            mount.Unmounted.WaitOne();
            operations.Unmounted(new DokanFileInfo());
            logger.Info("unmounted {0}", mountPoint);
        }

        /// <summary>Ends the mount whose mount point is this drive letter; false when there is none.</summary>
        public static bool Unmount(char driveLetter)
        {
            Mounting mount = null;
            lock (mounts)
            {
                foreach (var e in mounts)
                {
                    if (e.Key.Length >= 2 && e.Key[1] == ':' && char.ToUpperInvariant(e.Key[0]) == char.ToUpperInvariant(driveLetter))
                    {
                        mount = e.Value;
                        mounts.Remove(e.Key);
                        break;
                    }
                }
            }
            mount?.Unmounted.Set();
            return mount != null;
        }

        /// <summary>The operations mounted at mountPoint, or null: where the host's calls go.</summary>
        public static IDokanOperations GetMounted(string mountPoint)
        {
            lock (mounts)
            {
                return mounts.TryGetValue(mountPoint, out var mount) ? mount.Operations : null;
            }
        }
    }
}

namespace DokanNet.Logging
{
    public class NullLogger : Libafp2fuse.ILogger
    {
        public void Debug(string message, params object[] args) { }
        public void Info(string message, params object[] args) { }
        public void Warn(string message, params object[] args) { }
        public void Error(string message, params object[] args) { }
        public void Fatal(string message, params object[] args) { }
    }
}

namespace Libafp2fuse
{
    /// <summary>Dokan's logger interface (see the top comment for its namespace).</summary>
    public interface ILogger
    {
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void Warn(string message, params object[] args);
        void Error(string message, params object[] args);
        void Fatal(string message, params object[] args);
    }
}

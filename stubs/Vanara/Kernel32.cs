// Stand-in for Vanara.PInvoke.Kernel32 (see Core.cs): the file calls that LibSync makes, over the
// handle table and placeholder state of CloudFiles.cs instead of kernel32.dll.
using System;
using System.IO;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using Microsoft.Win32.SafeHandles;

namespace Vanara.PInvoke
{
    public static class Kernel32
    {
        [ThreadStatic] private static uint s_lastError;

        [Flags]
        public enum FileAccess : uint { }

        public enum IOControlCode : uint { FSCTL_READ_FILE_USN_DATA = 0x000900EB }

        public class SafeHFILE : SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeHFILE(IntPtr handle) : base(true) { SetHandle(handle); }
            protected override bool ReleaseHandle() => CloudFiles.Close(handle);
            public static implicit operator HFILE(SafeHFILE h) => h.DangerousGetHandle();
        }

        public struct FILE_BASIC_INFO
        {
            public FILETIME LastWriteTime;
            public FileFlagsAndAttributes FileAttributes;
        }

        public struct BY_HANDLE_FILE_INFORMATION
        {
            public FileFlagsAndAttributes dwFileAttributes;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint nFileIndexHigh;
            public uint nFileIndexLow;
        }

        public struct USN_RECORD_V2
        {
            public long Usn;
        }

        /// <summary>
        /// Opens an existing file, or a folder when FILE_FLAG_BACKUP_SEMANTICS is given. The handle
        /// only names the item: access and share modes are not kept, as a handle without data
        /// access shares with everyone on Windows too.
        /// </summary>
        public static SafeHFILE CreateFile(string lpFileName, FileAccess dwDesiredAccess, FileShare dwShareMode,
            SECURITY_ATTRIBUTES lpSecurityAttributes, FileMode dwCreationDisposition,
            FileFlagsAndAttributes dwFlagsAndAttributes, HFILE hTemplateFile = default)
        {
            var path = CloudFiles.Native(lpFileName);
            s_lastError = File.Exists(path) ? 0u
                : !Directory.Exists(path) ? 2u // ERROR_FILE_NOT_FOUND
                : (dwFlagsAndAttributes & FileFlagsAndAttributes.FILE_FLAG_BACKUP_SEMANTICS) == 0 ? 5u : 0u; // ERROR_ACCESS_DENIED
            return new SafeHFILE(s_lastError == 0 ? CloudFiles.Open(path) : new IntPtr(-1));
        }

        /// <summary>The item's attributes, with REPARSE_POINT for a placeholder, OFFLINE while it is dehydrated and its pin state.</summary>
        public static FileFlagsAndAttributes GetFileAttributes(string lpFileName)
        {
            var path = CloudFiles.Native(lpFileName);
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                s_lastError = 2;
                return (FileFlagsAndAttributes)uint.MaxValue;
            }
            return CloudFiles.Attributes(path);
        }

        public static bool GetFileInformationByHandle(HFILE hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation)
        {
            lpFileInformation = default;
            var path = CloudFiles.PathOf(hFile);
            if (path == null || (!File.Exists(path) && !Directory.Exists(path)))
            {
                s_lastError = 6; // ERROR_INVALID_HANDLE
                return false;
            }
            var size = File.Exists(path) ? new FileInfo(path).Length : 0;
            // No file index is to be had through System.IO: the hash of the full path stands in.
            var index = (uint)Path.GetFullPath(path).GetHashCode();
            lpFileInformation = new BY_HANDLE_FILE_INFORMATION
            {
                dwFileAttributes = CloudFiles.Attributes(path),
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)size,
                nFileIndexLow = index,
            };
            return true;
        }

        /// <summary>FSCTL_READ_FILE_USN_DATA: the USN of the placeholder's last change.</summary>
        public static bool DeviceIoControl<TOut>(HFILE hDev, IOControlCode ioControlCode, out TOut outVal) where TOut : struct
        {
            outVal = default;
            var state = CloudFiles.StateOf(CloudFiles.PathOf(hDev));
            if (ioControlCode != IOControlCode.FSCTL_READ_FILE_USN_DATA || typeof(TOut) != typeof(USN_RECORD_V2) || state == null)
            {
                s_lastError = 1; // ERROR_INVALID_FUNCTION
                return false;
            }
            outVal = (TOut)(object)new USN_RECORD_V2 { Usn = state.Usn };
            return true;
        }

        public static Win32Error GetLastError() => new Win32Error(s_lastError);
    }
}

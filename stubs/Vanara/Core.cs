// Stand-in for the Vanara interop libraries that 009_LibSync (and 003's cloud sync) call: the
// Windows Cloud Files API (cldapi.dll), the Shell, OLE and property-system calls around it, and the
// Kernel32 file calls. All of these are parts of Windows; the served Vanara.PInvoke packages call
// kernel32.dll, cldapi.dll and shell32.dll, which are not here. Written from the callers, with only
// the members they use. The Cloud Files platform itself is emulated in CloudFiles.cs: a sync root is
// a recorded folder, placeholders are plain files whose state is kept beside them, and hydration,
// listing, delete and rename call the connected provider's callbacks (see CloudFilter).
// This file: the shared value types (HRESULT, Win32Error, NTStatus, HFILE, FileFlagsAndAttributes)
// and the helpers of Vanara.Extensions and Vanara.InteropServices.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Vanara.PInvoke
{
    public struct HRESULT
    {
        private readonly int _value;
        public HRESULT(int value) { _value = value; }

        public static readonly HRESULT S_OK = new HRESULT(0);
        public bool Succeeded => _value >= 0;
        public bool Failed => _value < 0;

        public static HRESULT HRESULT_FROM_WIN32(Win32Error error)
        {
            var code = (int)(uint)error;
            return new HRESULT(code <= 0 ? code : unchecked((int)(((uint)code & 0xFFFF) | 0x80070000)));
        }

        /// <summary>A Win32 failure becomes a Win32Exception with its error code; others the runtime's exception for the HRESULT.</summary>
        public Exception GetException()
        {
            if (Succeeded)
                return null;
            if (((uint)_value & 0xFFFF0000) == 0x80070000)
                return new Win32Exception(_value & 0xFFFF);
            return Marshal.GetExceptionForHR(_value);
        }

        public void ThrowIfFailed()
        {
            var e = GetException();
            if (e != null)
                throw e;
        }

        public static explicit operator int(HRESULT hr) => hr._value;
        public static bool operator ==(HRESULT a, HRESULT b) => a._value == b._value;
        public static bool operator !=(HRESULT a, HRESULT b) => a._value != b._value;
        public override bool Equals(object obj) => obj is HRESULT h && h._value == _value;
        public override int GetHashCode() => _value;
        public override string ToString() => $"0x{_value:X8}";
    }

    public struct Win32Error
    {
        private readonly uint _value;
        public Win32Error(uint value) { _value = value; }

        public void ThrowIfFailed()
        {
            if (_value != 0)
                throw new Win32Exception((int)_value);
        }

        public static implicit operator uint(Win32Error e) => e._value;
    }

    public struct NTStatus
    {
        private readonly int _value;
        private NTStatus(int value) { _value = value; }

        public static readonly NTStatus STATUS_SUCCESS = new NTStatus(0);
        public static readonly NTStatus STATUS_UNSUCCESSFUL = new NTStatus(unchecked((int)0xC0000001));

        public bool Succeeded => _value >= 0;

        /// <summary>A Win32 error code as an NTSTATUS of facility NTWIN32; zero and negative values pass unchanged.</summary>
        public static NTStatus NTSTATUS_FROM_WIN32(uint x) =>
            new NTStatus((int)x <= 0 ? (int)x : unchecked((int)((x & 0xFFFF) | 0xC0070000)));

        public override string ToString() => $"0x{_value:X8}";
    }

    /// <summary>A Win32 file handle.</summary>
    public struct HFILE
    {
        private readonly IntPtr _handle;
        public HFILE(IntPtr handle) { _handle = handle; }
        public static implicit operator HFILE(IntPtr handle) => new HFILE(handle);
        public static implicit operator IntPtr(HFILE h) => h._handle;
    }

    [Flags]
    public enum FileFlagsAndAttributes : uint
    {
        FILE_ATTRIBUTE_DIRECTORY = 0x10,
        FILE_ATTRIBUTE_NORMAL = 0x80,
        FILE_ATTRIBUTE_REPARSE_POINT = 0x400,
        FILE_ATTRIBUTE_OFFLINE = 0x1000,
        FILE_ATTRIBUTE_PINNED = 0x80000,
        FILE_ATTRIBUTE_UNPINNED = 0x100000,
        FILE_FLAG_BACKUP_SEMANTICS = 0x02000000,
    }

    public class SECURITY_ATTRIBUTES { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class PInvokeDataAttribute : Attribute
    {
        public PInvokeDataAttribute(string header) { Header = header; }
        public string Header { get; }
        public string MSDNShortId { get; set; }
    }
}

namespace Vanara.Extensions
{
    public static class FileTimeExtensions
    {
        /// <summary>A local time is converted to UTC; any other is taken as UTC.</summary>
        public static FILETIME ToFileTimeStruct(this DateTime dateTime)
        {
            var ft = dateTime.ToFileTimeUtc();
            return new FILETIME { dwLowDateTime = unchecked((int)ft), dwHighDateTime = (int)(ft >> 32) };
        }
    }

    public static class InteropExtensions
    {
        /// <summary>Lays the structures out one after another in memory from <paramref name="memAlloc"/>.</summary>
        public static IntPtr MarshalToPtr<T>(this IEnumerable<T> items, Func<int, IntPtr> memAlloc, out int bytesAllocated) where T : struct
        {
            var array = items.ToArray();
            var size = Marshal.SizeOf<T>();
            bytesAllocated = size * array.Length;
            var ptr = memAlloc(bytesAllocated);
            for (var i = 0; i < array.Length; i++)
                Marshal.StructureToPtr(array[i], ptr + i * size, false);
            return ptr;
        }
    }
}

namespace Vanara.InteropServices
{
    /// <summary>A block of CoTaskMem memory sized for a structure of type T (or larger).</summary>
    public class SafeCoTaskMemStruct<T> : IDisposable where T : struct
    {
        private IntPtr _ptr;
        public SafeCoTaskMemStruct(int size) { _ptr = Marshal.AllocCoTaskMem(size); }

        public void Dispose()
        {
            if (_ptr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(_ptr);
            _ptr = IntPtr.Zero;
        }
    }
}

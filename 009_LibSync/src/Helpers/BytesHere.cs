using System;
using System.Runtime.InteropServices;

namespace LibSync.Helpers
{
    /// <summary>
    /// A copy of the bytes in native memory, valid until Dispose. Null bytes give a zero pointer and
    /// a length of 0.
    /// </summary>
    public sealed class BytesHere : IDisposable
    {
        public IntPtr Ptr { get; private set; }

        public int Length { get; }

        public BytesHere(byte[] bytes)
        {
            if (bytes is null)
                return;
            Length = bytes.Length;
            Ptr = Marshal.AllocCoTaskMem(Math.Max(1, bytes.Length));
            Marshal.Copy(bytes, 0, Ptr, bytes.Length);
        }

        public void Dispose()
        {
            if (Ptr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(Ptr);
            Ptr = IntPtr.Zero;
        }
    }
}

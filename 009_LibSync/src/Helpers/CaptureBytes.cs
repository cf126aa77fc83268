using System;
using System.Runtime.InteropServices;

namespace LibSync.Helpers
{
    public static class CaptureBytes
    {
        /// <summary>
        /// Copies native bytes into a managed array. A zero pointer gives null.
        /// </summary>
        public static byte[] From(IntPtr ptr, uint length)
        {
            if (ptr == IntPtr.Zero)
                return null;
            var bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}

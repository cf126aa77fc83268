using System;
using System.IO;

namespace Libafp2fuse
{
    /// <summary>
    /// The writer beside BER: every value goes out big-endian, most significant byte first.
    /// </summary>
    public class BEW
    {
        private Stream os;
        public BEW(Stream os) { this.os = os; }

        public void Write(byte v) { os.WriteByte(v); }
        public void Write(UInt16 v) { Write((byte)(v >> 8)); Write((byte)v); }
        public void Write(UInt32 v) { Write((UInt16)(v >> 16)); Write((UInt16)v); }
        public void Write(Int32 v) { Write((UInt32)v); }
        public void Write(UInt64 v) { Write((UInt32)(v >> 32)); Write((UInt32)v); }
        public void Write(Int64 v) { Write((UInt64)v); }
        public void Write(byte[] v) { os.Write(v, 0, v.Length); }
    }
}

/*
 * Reads big-endian integers from a stream by wrapping it in a BinaryReader and assembling each
 * value one byte at a time, most significant byte first; the unsigned reads reinterpret the bits
 * of the signed result.
 */
using System;
using System.IO;

namespace Libafp2fuse
{
    public class BER
    {
        private BinaryReader br;
        public BER(System.IO.Stream si) { br = new BinaryReader(si);  }
        public Stream BaseStream => br.BaseStream;

        public byte ReadByte() { return br.ReadByte(); }
        public sbyte ReadSByte() { return br.ReadSByte(); }

        public Int16 ReadInt16()
        {
            // C# evaluates operands left to right, so the first byte read becomes the high byte:
            // bytes 0x12 then 0x34 give 0x1234.
            return (short)((br.ReadByte() << 8) | br.ReadByte());
        }
        public UInt16 ReadUInt16() => (ushort)ReadInt16();

        public Int32 ReadInt32()
        {
            return ((((br.ReadByte() << 8) | br.ReadByte()) << 8 | br.ReadByte()) << 8 | br.ReadByte());
            
        }
        public UInt32 ReadUInt32() { return (uint)ReadInt32();  }

        public byte[] ReadBytes(int cb) { return cb == 0 ? new byte[] { } : br.ReadBytes(cb); }

        public UInt64 ReadUInt64() { return (ulong)ReadInt64(); }
        public Int64 ReadInt64()
        {
            long value = 0;
            for (int i = 0; i < 8; i++)
                value = (value << 8) | br.ReadByte();
            return value;
        }
    }
}

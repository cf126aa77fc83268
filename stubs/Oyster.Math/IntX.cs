// Stand-in for the Oyster.Math (IntX) big-integer library, which no registry here serves.
// Only the members that Libafp2fuse's DHX logins call, over System.Numerics.BigInteger. It keeps
// IntX's digit layout, which the callers read: little-endian 32-bit digits, trimmed of high zero
// digits (none for zero), and four little-endian bytes per digit in DigitConverter.
using System;
using System.Numerics;

namespace Oyster.Math
{
    public sealed class IntX
    {
        private readonly BigInteger value;

        private IntX(BigInteger value)
        {
            this.value = value;
        }

        public IntX(uint[] digits, bool negative)
        {
            var bytes = new byte[digits.Length * 4 + 1];   // the extra zero byte keeps it unsigned
            Buffer.BlockCopy(digits, 0, bytes, 0, digits.Length * 4);
            value = new BigInteger(bytes);
            if (negative) value = -value;
        }

        public void GetInternalState(out uint[] digits, out bool negative)
        {
            negative = value.Sign < 0;
            var bytes = BigInteger.Abs(value).ToByteArray();
            var n = bytes.Length;
            while (n > 0 && bytes[n - 1] == 0) n--;
            digits = new uint[(n + 3) / 4];
            Buffer.BlockCopy(bytes, 0, digits, 0, n);
        }

        public static implicit operator IntX(int v) => new IntX(v);
        public static implicit operator IntX(uint v) => new IntX(v);

        public static IntX operator +(IntX a, IntX b) => new IntX(a.value + b.value);
        public static IntX operator *(IntX a, IntX b) => new IntX(a.value * b.value);
        public static IntX operator %(IntX a, IntX b) => new IntX(a.value % b.value);
        public static IntX operator >>(IntX a, int shift) => new IntX(a.value >> shift);
        public static bool operator >(IntX a, IntX b) => a.value > b.value;
        public static bool operator <(IntX a, IntX b) => a.value < b.value;
        public static bool operator ==(IntX a, IntX b) => ReferenceEquals(a, b) || (!(a is null) && !(b is null) && a.value == b.value);
        public static bool operator !=(IntX a, IntX b) => !(a == b);

        public override bool Equals(object obj) => obj is IntX x && x.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    public static class DigitConverter
    {
        public static uint[] FromBytes(byte[] bytes)
        {
            if (bytes.Length % 4 != 0) throw new ArgumentException("byte count must be a multiple of 4", nameof(bytes));
            var digits = new uint[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, digits, 0, bytes.Length);
            return digits;
        }

        public static byte[] ToBytes(uint[] digits)
        {
            var bytes = new byte[digits.Length * 4];
            Buffer.BlockCopy(digits, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}

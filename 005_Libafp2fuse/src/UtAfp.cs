/*
 * Reads and writes length-prefixed strings for AFP messages. Readers take a 1- or 2-byte length,
 * then decode that many bytes with code page 10001 or UTF-8, and the writers mirror them. The
 * path-type overloads choose between a string with a 1-byte length and a UTF-8 name with an
 * encoding value and a 2-byte length. Even pads a stream to an even length.
 */
using System;
using System.IO;
using System.Text;

namespace Libafp2fuse
{
    class UtAfp
    {
        public static string Read1Str(Stream si)
        {
            // A new reader over the same stream is created on each call, so reading advances the
            // caller's stream position.
            BER br = new BER(si);
            byte Len = br.ReadByte();
            Encoding e = Encoding.GetEncoding(10001);
            return e.GetString(br.ReadBytes(Len));
        }

        public static string Read1UTF8Str(Stream si)
        {
            BER br = new BER(si);
            byte Len = br.ReadByte();
            Encoding e = Encoding.UTF8;
            return e.GetString(br.ReadBytes(Len));
        }

        public static string Read2UTF8Str(Stream si)
        {
            BER br = new BER(si);
            int Len = br.ReadUInt16();
            Encoding e = Encoding.UTF8;
            return e.GetString(br.ReadBytes(Len));
        }

        public static void Write1UTF8Str(Stream os, string s)
        {
            byte[] s1 = Encoding.UTF8.GetBytes(s);
            // Convert.ToByte throws OverflowException when the encoded string is longer than 255
            // bytes.
            os.WriteByte(Convert.ToByte(s1.Length));
            os.Write(s1, 0, s1.Length);
        }

        public static void Write1Str(Stream os, string s)
        {
            byte[] s1 = Encoding.GetEncoding(10001).GetBytes(s);
            os.WriteByte(Convert.ToByte(s1.Length));
            os.Write(s1, 0, s1.Length);
        }

        static uint kTextEncodingMacJapanese { get { return 1; } }

        public static void Write1Str(Stream os, string s, AfpPathType pathType)
        {
            bool isU8 = pathType == AfpPathType.kFPUTF8Name;
            var e = isU8 ? Encoding.UTF8 : Encoding.GetEncoding(10001);
            byte[] s1 = e.GetBytes(s);
            // UTF-8 names carry a 4-byte encoding value and a 2-byte length, so 6 bytes precede
            // the text instead of 1.
            if (isU8)
            {
                BEW bw = new BEW(os);
                bw.Write(kTextEncodingMacJapanese);
                bw.Write(Convert.ToUInt16(s1.Length));
            }
            else
                os.WriteByte(Convert.ToByte(s1.Length));
            os.Write(s1, 0, s1.Length);
        }

        public static void Write1Str(Stream os, MacStr s, AfpPathType pathType)
        {
            bool isU8 = pathType == AfpPathType.kFPUTF8Name;
            var e = isU8 ? Encoding.UTF8 : Encoding.GetEncoding(10001);
                // UTF-8 names use the stored form and its encoding number; other names are
                // recomposed first.
                byte[] s1 = e.GetBytes(isU8 ? s.GetMac() : s.GetWin());
            if (isU8)
            {
                BEW bw = new BEW(os);
                bw.Write(s.TextEncoding);
                bw.Write(Convert.ToUInt16(s1.Length));
            }
            else
                os.WriteByte(Convert.ToByte(s1.Length));
            os.Write(s1, 0, s1.Length);
        }

        public static void Even(Stream os)
        {
            long less_one = os.Length;
            if ((less_one & 1) != 0)
                os.WriteByte(0);
        }
    }
}

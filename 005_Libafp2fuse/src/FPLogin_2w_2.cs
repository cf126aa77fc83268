/*
 * Builds and parses the pieces of a two-step login exchange, and parses volume parameters and
 * session tokens from server replies. FPLogin_2w_2 writes the continuation request, which carries
 * a continuation ID and two 8-byte blocks. TwoWay2ndPack, GetSessionTokenPack and VolumeParameters
 * are each filled in by their constructor from a BER reader that is already positioned at the
 * start of their data. VolumeParameters also needs a seekable stream, because it jumps to the
 * volume name after reading its fixed fields.
 */
using System.IO;
using System;

namespace Libafp2fuse
{
    public class FPLogin_2w_2 : IFP
    {
        public ushort ContID ;
        public byte[] EncPasswd ;
        public byte[] RandKey ;

        public FPLogin_2w_2 WithContID(ushort UserID)
        {
            this.ContID = UserID;
            return this;
        }

        public FPLogin_2w_2 WithEncPasswd(byte[] EncPasswd)
        {
            this.EncPasswd = EncPasswd;
            return this;
        }

        public FPLogin_2w_2 WithRandKey(byte[] RandKey)
        {
            this.RandKey = RandKey;
            return this;
        }

        /// <summary>
        /// Both byte arrays are checked before anything is written, so a bad input throws and no
        /// partial buffer is returned. Only the first 8 bytes of each array are sent, so each array
        /// must be exactly 8 bytes long.
        /// </summary>
        public byte[] ToArray()
        {
            if (EncPasswd == null)
            {
                throw new NullReferenceException("EncPasswd");
            }
            if (EncPasswd.Length != 8)
            {
                throw new ArgumentException("EncPasswd.Length != 8");
            }
            if (RandKey == null)
            {
                throw new NullReferenceException("RandKey");
            }
            if (RandKey.Length != 8)
            {
                throw new ArgumentException("RandKey.Length != 8");
            }

            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPLoginCont);
            // A zero pad byte follows the command so that ContID starts on an even offset.
            msbe.Write(PadByte.Zero);

            msbe.Write(this.ContID);
            // These two writes go straight to the MemoryStream, not through BEW, so the bytes are
            // copied raw in array order.
            ms.Write(EncPasswd, 0, 8);
            ms.Write(RandKey, 0, 8);

            return ms.ToArray();
        }
    }

    public class TwoWay2ndPack
    {
        public byte[] ClientKey;

        /// <summary>
        /// Consumes exactly 8 bytes from the reader and leaves it positioned just after them.
        /// </summary>
        public TwoWay2ndPack(BER br)
        {
            ClientKey = br.ReadBytes(8);
        }
    }

    public class GetSessionTokenPack
    {
        public byte[] Token;

        public GetSessionTokenPack(BER br)
        {
            // Token
            int Tmp = br.ReadInt32();
            Token = br.ReadBytes(Tmp);
        }
    }

    public class VolumeParameters
    {
        // All fields are optional depending on bitmap
        public ushort? VolAttribute;
        public ushort? VolID;
        public ushort? VolSignature;

        public uint? CreateDate;
        public uint? ModDate;
        public uint? VolBackupDate;

        public uint? VolBytesFree;
        public uint? VolBytesTotal;
        public uint? VolBlockSize;

        public MacStr VolName;

        public ulong? VolExtBytesFree;
        public ulong? VolExtBytesTotal;

        /// <summary>
        /// The fields appear back to back, and only the ones whose bit is set in Bitmap are
        /// present, so the reads must stay in this order. Reordering them would shift every field
        /// after the change. The name is not stored inline. A 16-bit offset, counted from where
        /// these parameters begin, points to it.
        /// </summary>
        public VolumeParameters(BER br, ushort Bitmap)
        {
            Stream strm = br.BaseStream;

            // Saved before any read, because the name offset is relative to this position and not
            // to the current one.
            long offsetThis = br.BaseStream.Position;

            ushort? NamePos = null;

            if ((Bitmap & (ushort)AfpVolBitmap.Attributes) != 0) VolAttribute = br.ReadUInt16();
            if ((Bitmap & (ushort)AfpVolBitmap.Signature) != 0) VolSignature = br.ReadUInt16();
            if ((Bitmap & (ushort)AfpVolBitmap.CreateDate) != 0) CreateDate = br.ReadUInt32();
            if ((Bitmap & (ushort)AfpVolBitmap.ModifiedDate) != 0) ModDate = br.ReadUInt32();
            if ((Bitmap & (ushort)AfpVolBitmap.BackupDate) != 0) VolBackupDate = br.ReadUInt32();
            if ((Bitmap & (ushort)AfpVolBitmap.VolumeID) != 0) VolID = br.ReadUInt16();
            if ((Bitmap & (ushort)AfpVolBitmap.BytesFree) != 0) VolBytesFree = br.ReadUInt32();
            if ((Bitmap & (ushort)AfpVolBitmap.BytesTotal) != 0) VolBytesTotal = br.ReadUInt32();
            if ((Bitmap & (ushort)AfpVolBitmap.Name) != 0) NamePos = br.ReadUInt16();
            if ((Bitmap & (ushort)AfpVolBitmap.ExtBytesFree) != 0) VolExtBytesFree = br.ReadUInt64();
            if ((Bitmap & (ushort)AfpVolBitmap.ExtBytesTotal) != 0) VolExtBytesTotal = br.ReadUInt64();
            if ((Bitmap & (ushort)AfpVolBitmap.BlockSize) != 0) VolBlockSize = br.ReadUInt32();

            if (NamePos != null)
            {
                // For example, with Attributes and Name set, the code reads 2 attribute bytes and
                // then a name offset of, say, 4. The name is then read at offsetThis + 4.
                // Afterward the stream sits after the name, not after the fixed fields.
                strm.Position = offsetThis + NamePos.Value;
                VolName = MacStr.FrmWin(UtAfp.Read1Str(strm));
            }
        }

        /// <summary>
        /// Prefers the 64-bit extended value, falls back to the 32-bit value widened to 64 bits,
        /// and returns null when neither bit was in the bitmap.
        /// </summary>
        public ulong? VolBytesFree64
        {
            get
            {
                if (VolExtBytesFree != null)
                {
                    return VolExtBytesFree;
                }
                else if (VolBytesFree != null)
                {
                    return VolBytesFree.Value;
                }
                else
                {
                    return null;
                }
            }
        }

        public ulong? VolBytesTotal64
        {
            get
            {
                if (VolExtBytesTotal != null)
                {
                    return VolExtBytesTotal;
                }
                else if (VolBytesTotal != null)
                {
                    return VolBytesTotal.Value;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}

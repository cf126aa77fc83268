/*
 * Builds a request that changes the lengths of an open fork. The fork is identified by its
 * reference number. The four length setters store a value and OR the matching bit into Bitmap.
 * ToArray then writes, in bit order, only the lengths whose bits are set, and throws
 * NotSupportedException for every other bit. WithFileBitmap replaces the whole bitmap, so calling
 * it after a length setter clears that setter's bit. Calling it with a length bit whose value was
 * never set makes ToArray fail.
 */
using System;
using System.IO;

namespace Libafp2fuse
{
    public class FPSetForkParms : IFP
    {
        public ushort OForkRefNum;
        public ushort Bitmap;
        /// <summary>
        /// Nullable, so a bit set without a value shows up as an InvalidOperationException when
        /// ToArray reads .Value.
        /// </summary>
        public uint? DataForkLen;
        public uint? RsrcForkLen;
        public ulong? ExtDataForkLen;
        public ulong? ExtRsrcForkLen;

        public FPSetForkParms WithOForkRefNum(ushort OForkRefNum)
        {
            this.OForkRefNum = OForkRefNum;
            return this;
        }

        public FPSetForkParms WithDataForkLen(uint DataForkLen)
        {
            this.DataForkLen = DataForkLen;
            Bitmap = (ushort)(Bitmap | (ushort)AfpFileBitmap.DataForkLenBit);
            return this;
        }

        public FPSetForkParms WithRsrcForkLen(uint RsrcForkLen)
        {
            this.RsrcForkLen = RsrcForkLen;
            Bitmap = (ushort)(Bitmap | (ushort)AfpFileBitmap.RsrcForkLenBit);
            return this;
        }

        /// <summary>
        /// For example, WithOForkRefNum(3).WithExtDataForkLen(5000) makes ToArray write the
        /// command, a zero pad, 3, a bitmap holding only ExtDataForkLenBit, and then 5000 as a
        /// ulong.
        /// </summary>
        public FPSetForkParms WithExtDataForkLen(ulong ExtDataForkLen)
        {
            this.ExtDataForkLen = ExtDataForkLen;
            Bitmap = (ushort)(Bitmap | (ushort)AfpFileBitmap.ExtDataForkLenBit);
            return this;
        }

        public FPSetForkParms WithExtRsrcForkLen(ulong ExtRsrcForkLen)
        {
            this.ExtRsrcForkLen = ExtRsrcForkLen;
            Bitmap = (ushort)(Bitmap | (ushort)AfpFileBitmap.ExtRsrcForkLenBit);
            return this;
        }

        /// <summary>
        /// Replaces the bitmap outright. Any length bits set earlier are lost unless they are
        /// included again here.
        /// </summary>
        public FPSetForkParms WithFileBitmap(ushort FileBitmap)
        {
            this.Bitmap = FileBitmap;

            return this;
        }

        public FPSetForkParms WithFileBitmap(AfpFileBitmap FileBitmap)
        {
            this.Bitmap = (ushort)FileBitmap;

            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPSetForkParms);
            msbe.Write(PadByte.Zero);

            msbe.Write(OForkRefNum);
            msbe.Write(Bitmap);

            // These non-length bits are rejected before any length is written. The lengths are
            // checked in the order data, resource, extended data, extended resource, which is the
            // order they must appear in the stream.
            if ((Bitmap & (ushort)AfpBitmap.AttributesBit) != 0)
            {
                throw new NotSupportedException("Attribute");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.ParentDirIDBit) != 0)
            {
                throw new NotSupportedException("ParentDirID");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.CreateDateBit) != 0)
            {
                throw new NotSupportedException("CreateDate");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.ModDateBit) != 0)
            {
                throw new NotSupportedException("ModDate");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.BackupDateBit) != 0)
            {
                throw new NotSupportedException("BackupDate");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.FinderInfoBit) != 0)
            {
                throw new NotSupportedException("FinderInfo");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.LongNameBit) != 0)
            {
                throw new NotSupportedException("LongName");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.ShortNameBit) != 0)
            {
                throw new NotSupportedException("ShortName");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.NodeIDBit) != 0)
            {
                throw new NotSupportedException("NodeID");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.DataForkLenBit) != 0)
            {
                // Throws if DataForkLenBit was set through WithFileBitmap without a matching
                // WithDataForkLen call.
                msbe.Write(DataForkLen.Value);
            }
            if ((Bitmap & (ushort)AfpFileBitmap.RsrcForkLenBit) != 0)
            {
                msbe.Write(RsrcForkLen.Value);
            }
            if ((Bitmap & (ushort)AfpFileBitmap.ExtDataForkLenBit) != 0)
            {
                msbe.Write(ExtDataForkLen.Value);
            }
            // This check sits between the extended data length and the extended resource length,
            // so a request with both of those bits and LaunchLimitBit throws after the first is
            // already written.
            if ((Bitmap & (ushort)AfpFileBitmap.LaunchLimitBit) != 0)
            {
                throw new NotSupportedException("Launch Limit");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.UTF8NameBit) != 0)
            {
                throw new NotSupportedException("Unicode Name");
            }
            if ((Bitmap & (ushort)AfpFileBitmap.ExtRsrcForkLenBit) != 0)
            {
                msbe.Write(ExtRsrcForkLen.Value);
            }
            if ((Bitmap & (ushort)AfpFileBitmap.UnixPrivsBit) != 0)
            {
                throw new NotSupportedException("Unix privileges");
            }

            return ms.ToArray();
        }
    }
}

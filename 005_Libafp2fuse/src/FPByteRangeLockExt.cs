/*
 * Builds the request bytes for an extended byte-range lock or unlock on an open fork. Callers
 * chain the With methods to fill the public fields, then call ToArray. ToArray writes the command,
 * the flags byte, the fork reference, and the 64-bit offset and length, in that order. The flags
 * byte carries both the lock/unlock choice and the seek-from-end choice.
 */
using System;
using System.IO;

namespace Libafp2fuse
{
    public class FPByteRangeLockExt : IFP
    {
        public byte Flags = 0;
        public ushort OForkRefNum;
        public long Offset;
        public long Length;

        /// <summary>
        /// Replaces the whole flags byte. If it is called after WithSeekEnd or WithUnlock, it wipes
        /// the bits those methods set, so call it first.
        /// </summary>
        public FPByteRangeLockExt WithFlags(byte Flags)
        {
            this.Flags = Flags;
            return this;
        }

        public FPByteRangeLockExt WithOForkRefNum(ushort OForkRefNum)
        {
            this.OForkRefNum = OForkRefNum;
            return this;
        }

        public FPByteRangeLockExt WithOffset(long Offset)
        {
            this.Offset = Offset;
            return this;
        }

        public FPByteRangeLockExt WithLength(long Length)
        {
            this.Length = Length;
            return this;
        }

        public FPByteRangeLockExt WithSeekSet()
        {
            this.Flags = (byte)(this.Flags & 0x7F); // Clear SeekEnd bit
            return this;
        }

        public FPByteRangeLockExt WithSeekEnd()
        {
            this.Flags = (byte)(this.Flags | 0x80); // Set SeekEnd bit
            return this;
        }

        public FPByteRangeLockExt WithLock()
        {
            this.Flags = (byte)(this.Flags & 0xFE); // Clear Lock/Unlock bit
            return this;
        }

        public FPByteRangeLockExt WithUnlock()
        {
            this.Flags = (byte)(this.Flags | 0x01); // Set Lock/Unlock bit
            return this;
        }

        /// <summary>
        /// Every call builds a fresh stream, so repeated calls give the same bytes as long as the
        /// fields stay the same.
        /// </summary>
        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPByteRangeLockExt);
            // Flags sits directly after the command byte. There is no pad byte here, unlike the
            // other requests in this library.
            msbe.Write(Flags);

            msbe.Write(OForkRefNum);
            msbe.Write(Offset);
            msbe.Write(Length);

            return ms.ToArray();
        }
    }
}

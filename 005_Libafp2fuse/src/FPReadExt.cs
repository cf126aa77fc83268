/*
 * Builds an extended read request that asks for ReqCount bytes from an open fork starting at
 * Offset. Both values are written as 64-bit fields after the command, a pad byte and the fork
 * reference. If no setter is called, the request reads from offset 0 and asks for 10000 bytes.
 */
using System.IO;

namespace Libafp2fuse
{
    public class FPReadExt : IFP
    {
        public ushort OForkRefNum;
        public long Offset = 0;
        public long ReqCount = 10000;

        public FPReadExt WithOForkRefNum(ushort OForkRefNum)
        {
            this.OForkRefNum = OForkRefNum;
            return this;
        }

        public FPReadExt WithOffset(long Offset)
        {
            this.Offset = Offset;
            return this;
        }

        public FPReadExt WithReqCount(long ReqCount)
        {
            this.ReqCount = ReqCount;
            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPReadExt);
            msbe.Write(PadByte.Zero);

            msbe.Write(OForkRefNum);
            msbe.Write(Offset);
            msbe.Write(ReqCount);

            return ms.ToArray();
        }
    }
}

using System;
using System.IO;

namespace Libafp2fuse
{
     /// <summary>
     /// Builds an FPWriteExt request: a 20-byte command part (64-bit offset and count) and then the
     /// data. Bit 0x80 of Flag measures Offset from the end of the fork.
     /// </summary>
     public class FPWriteExt : IFPWrite
     {

          public byte Flag;
          public ushort OForkRefNum;
          public long Offset;
          public int ReqCount;
          public byte[] ForkData;

          public FPWriteExt WithSeekSet()
          {
               Flag = (byte)(Flag & 0x7f);
               return this;
          }

          public FPWriteExt WithSeekEnd()
          {
               Flag = (byte)(Flag | 0x80);
               return this;
          }

          public FPWriteExt WithOForkRefNum(ushort OForkRefNum)
          {
               this.OForkRefNum = OForkRefNum;
               return this;
          }

          public FPWriteExt WithOffset(long Offset)
          {
               this.Offset = Offset;
               return this;
          }

          public FPWriteExt WithReqCount(int ReqCount)
          {
               this.ReqCount = ReqCount;
               return this;
          }

          public FPWriteExt WithForkData(byte[] ForkData)
          {
               this.ForkData = ForkData;
               return this;
          }

          /// <summary>
          /// writeOffset is the length of the command part, which DSIWrite sends as its data offset.
          /// Only the first ReqCount bytes of ForkData go out.
          /// </summary>
          public byte[] ToArray(out UInt32 writeOffset)
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)61);
               writer.Write(Flag);
               writer.Write(OForkRefNum);
               writer.Write(Offset);
               writer.Write((long)ReqCount);
               writeOffset = Convert.ToUInt32(fs.Length);
               fs.Write(ForkData, 0, ReqCount);

               return fs.ToArray();
          }

     }

}

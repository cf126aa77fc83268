/*
 * Builds the request that lists a folder. The With methods fill public fields and return the
 * builder for chaining, and ToArray lays the fields out big-endian through BEW in a fixed order,
 * ending with the path written by UtAfp.Write1Str. Fields never set stay zero, except PathType,
 * which starts at 0x02.
 */
using System;
using System.IO;

namespace Libafp2fuse
{
     /// <summary>
     /// Builds the request that lists a folder, ReqCount entries from StartIndex (1 is the first),
     /// each with the parameters its bitmap asks for. The reply is read by EnumeratePack(br, true).
     /// </summary>
     public class FPEnumerateExt2 : IFP
     {

          public ushort VolumeID;
          public uint DirectoryID;
          public ushort FileBitmap;
          public ushort DirectoryBitmap;
          public int StartIndex;
          public int ReqCount;
          public int MaxReplySize;
          public byte PathType = 0x02;
          public MacStr Path;

          public FPEnumerateExt2 WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPEnumerateExt2 WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          /// <summary>
          /// The enum is stored as its raw 16-bit value, so combined flags go out as one bitmap.
          /// </summary>
          public FPEnumerateExt2 WithFileBitmap(AfpFileBitmap FileBitmap)
          {
               this.FileBitmap = (ushort)FileBitmap;
               return this;
          }

          public FPEnumerateExt2 WithDirectoryBitmap(AfpDirectoryBitmap DirectoryBitmap)
          {
               this.DirectoryBitmap = (ushort)DirectoryBitmap;
               return this;
          }

          public FPEnumerateExt2 WithStartIndex(int StartIndex)
          {
               this.StartIndex = StartIndex;
               return this;
          }

          public FPEnumerateExt2 WithReqCount(int ReqCount)
          {
               this.ReqCount = ReqCount;
               return this;
          }

          public FPEnumerateExt2 WithMaxReplySize(int MaxReplySize)
          {
               this.MaxReplySize = MaxReplySize;
               return this;
          }

          public FPEnumerateExt2 WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPEnumerateExt2 WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               // Command code 68 and a pad byte. The fixed part before the path is 23 bytes
               // (1+1+2+4+2+2+2+4+4+1). A ReqCount outside 0 to 65535 makes Convert.ToUInt16 throw
               // OverflowException, so no request is built.
               writer.Write((byte)68);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               writer.Write(FileBitmap);
               writer.Write(DirectoryBitmap);
               // The count is two bytes, the start index and the reply limit four.
               writer.Write(Convert.ToUInt16(ReqCount));
               // StartIndex and MaxReplySize use the Int32 overload, so a negative value goes out
               // as its two's-complement bits, for example -1 as FF FF FF FF.
               writer.Write(StartIndex);
               writer.Write(MaxReplySize);
               writer.Write(PathType);
               // The stored byte is cast back to AfpPathType, so Write1Str receives the same path
               // type as the byte just written.
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);

               return fs.ToArray();
          }

     }

}

/*
 * Serializes a delete request for the object named by Path within DirectoryID on VolumeID. The
 * With methods set fields and return the instance. ToArray writes command byte 8, a zero byte,
 * volume, directory and path type, then the path in the encoding PathType selects, and then
 * UtPadding.Write2.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPDelete : IFP
     {

          public ushort VolumeID;
          public uint DirectoryID;
          /// <summary>
          /// Defaults to 0x02 until replaced; ToArray casts it to AfpPathType for the path
          /// encoding.
          /// </summary>
          public byte PathType = 0x02;
          public MacStr Path;

          public FPDelete WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPDelete WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public FPDelete WithPathType(byte PathType)
          {
               this.PathType = PathType;
               return this;
          }

          public FPDelete WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPDelete WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)8);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               writer.Write(PathType);
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);
               // Runs after the path so any padding follows the whole body.
               UtPadding.Write2(fs);

               return fs.ToArray();
          }

     }

}

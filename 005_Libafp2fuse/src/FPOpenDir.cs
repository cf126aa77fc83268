/*
 * Serializes a request to open a directory. The With methods set volume, parent directory, path
 * type and path, returning the instance. ToArray writes command byte 25, a zero byte, VolumeID,
 * DirectoryID and PathType. The path follows, encoded per PathType, and UtPadding.Write2 comes
 * last.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPOpenDir : IFP
     {

          public ushort VolumeID;
          public uint DirectoryID;
          /// <summary>
          /// Defaults to 0x02; ToArray casts this byte to AfpPathType to choose how Path is
          /// encoded.
          /// </summary>
          public byte PathType = 0x02;
          public MacStr Path;

          public FPOpenDir WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPOpenDir WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public FPOpenDir WithPathType(byte PathType)
          {
               this.PathType = PathType;
               return this;
          }

          public FPOpenDir WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPOpenDir WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)25);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               writer.Write(PathType);
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);
               // Called after the path so any padding lands after the complete body.
               UtPadding.Write2(fs);

               return fs.ToArray();
          }

     }

}

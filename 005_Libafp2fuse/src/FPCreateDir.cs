/*
 * Serializes a directory-creation request into bytes. Callers chain the With methods, each of
 * which sets one field and returns the same instance, then call ToArray. ToArray writes a fixed
 * header of command byte, zero byte, volume, directory and path type through a BEW over a memory
 * stream. It then appends Path, encoded by UtAfp according to PathType, and finishes with
 * UtPadding.Write2.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPCreateDir : IFP
     {

          public ushort VolumeID;
          public uint DirectoryID;
          /// <summary>
          /// Defaults to 0x02 until a WithPathType overload replaces it; ToArray casts the same
          /// byte to AfpPathType to choose how Path is encoded.
          /// </summary>
          public byte PathType = 0x02;
          public MacStr Path;

          public FPCreateDir WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPCreateDir WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public FPCreateDir WithPathType(byte PathType)
          {
               this.PathType = PathType;
               return this;
          }

          public FPCreateDir WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPCreateDir WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)6);
               // The zero byte after the command byte places VolumeID at offset 2.
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               writer.Write(PathType);
               // Path must be written after the PathType byte, because the server reads the type
               // before the string it describes.
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);
               UtPadding.Write2(fs);

               return fs.ToArray();
          }

     }

}

/*
 * Serializes a file-creation request. The With methods fill the fields and return the same
 * instance for chaining. ToArray writes the command byte, then Flag in the second slot (where most
 * requests here write zero), then volume, directory and path type. Last come the path, encoded per
 * PathType, and UtPadding.Write2.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPCreateFile : IFP
     {

          public byte Flag;
          public ushort VolumeID;
          public uint DirectoryID;
          /// <summary>
          /// Defaults to 0x02; it is both written as a byte and cast to AfpPathType to pick the
          /// path encoding.
          /// </summary>
          public byte PathType = 0x02;
          public MacStr Path;

          public FPCreateFile WithFlag(byte Flag)
          {
               this.Flag = Flag;
               return this;
          }

          public FPCreateFile WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPCreateFile WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public FPCreateFile WithPathType(byte PathType)
          {
               this.PathType = PathType;
               return this;
          }

          public FPCreateFile WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPCreateFile WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public FPCreateFile WithSoftCreate()
          {
               // Clears only bit 7 and keeps the other bits, e.g. Flag 0x85 becomes 0x05.
               Flag = (byte)(Flag & 0x7f);
               return this;
          }

          public FPCreateFile WithHardCreate()
          {
               // Sets bit 7 and keeps the other bits, e.g. 0x05 becomes 0x85. A later WithFlag
               // call replaces the whole byte, so call this after it.
               Flag = (byte)(Flag | 0x80);
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)7);
               // Carries the bit set by WithSoftCreate or WithHardCreate, in the slot other
               // requests fill with zero.
               writer.Write(Flag);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               writer.Write(PathType);
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);
               UtPadding.Write2(fs);

               return fs.ToArray();
          }

     }

}

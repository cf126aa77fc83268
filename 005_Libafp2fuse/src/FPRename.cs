/*
 * Serializes a rename request for the object at Path under DirectoryID on VolumeID. The With
 * methods set each field and return the instance. ToArray writes command byte 28, a zero byte,
 * VolumeID and DirectoryID. Two type-and-string pairs follow, first for the current path and then
 * for the new name, each encoded per its own type byte.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPRename : IFP
     {

          public ushort VolumeID;
          public uint DirectoryID;
          /// <summary>
          /// Both type bytes default to 0x02; each applies only to the string written right after
          /// it.
          /// </summary>
          public byte PathType = 0x02;
          public MacStr Path;
          public byte NewType = 0x02;
          public MacStr NewPath;

          public FPRename WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPRename WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public FPRename WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public FPRename WithPathType(byte PathType)
          {
               this.PathType = PathType;
               return this;
          }

          public FPRename WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPRename WithNewPath(MacStr NewPath)
          {
               this.NewPath = NewPath;
               return this;
          }

          public FPRename WithNewType(byte NewType)
          {
               this.NewType = NewType;
               return this;
          }

          public FPRename WithNewType(AfpPathType NewType)
          {
               this.NewType = (byte)NewType;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)28);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               writer.Write(PathType);
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);
               // NewType goes out just before NewPath and also selects its encoding, so this pair
               // must stay after the Path pair.
               writer.Write(NewType);
               UtAfp.Write1Str(fs, NewPath, (AfpPathType)NewType);

               return fs.ToArray();
          }

     }

}

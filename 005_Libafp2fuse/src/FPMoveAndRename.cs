/*
 * Serializes a move-and-rename request naming a source object, a destination directory and a new
 * name on one volume. The With methods set each field and return the instance, and the byte and
 * AfpPathType overloads both store a byte. ToArray writes command byte 23, a zero byte, VolumeID,
 * then the source and destination directory IDs. Three type-and-string pairs follow for source
 * path, destination path and new name, each string encoded per its own type byte. No padding call
 * is made.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPMoveAndRename : IFP
     {

          public ushort VolumeID;
          /// <summary>
          /// SourcePath is resolved against this directory and DestPath against DestDirectoryID;
          /// the two IDs are written back to back.
          /// </summary>
          public uint SourceDirectoryID;
          public uint DestDirectoryID;
          /// <summary>
          /// Each of the three type bytes defaults to 0x02 and pairs only with the string written
          /// right after it.
          /// </summary>
          public byte SourcePathType = 0x02;
          public MacStr SourcePath;
          public byte DestPathType = 0x02;
          public MacStr DestPath;
          /// <summary>
          /// Type byte for NewName, despite the different naming pattern from the other two type
          /// fields.
          /// </summary>
          public byte NewType = 0x02;
          public MacStr NewName;

          public FPMoveAndRename WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPMoveAndRename WithSourceDirectoryID(uint SourceDirectoryID)
          {
               this.SourceDirectoryID = SourceDirectoryID;
               return this;
          }

          public FPMoveAndRename WithDestDirectoryID(uint DestDirectoryID)
          {
               this.DestDirectoryID = DestDirectoryID;
               return this;
          }

          public FPMoveAndRename WithSourcePath(MacStr SourcePath)
          {
               this.SourcePath = SourcePath;
               return this;
          }

          public FPMoveAndRename WithSourcePathType(byte SourcePathType)
          {
               this.SourcePathType = SourcePathType;
               return this;
          }

          public FPMoveAndRename WithSourcePathType(AfpPathType SourcePathType)
          {
               this.SourcePathType = (byte)SourcePathType;
               return this;
          }

          public FPMoveAndRename WithDestPath(MacStr DestPath)
          {
               this.DestPath = DestPath;
               return this;
          }

          public FPMoveAndRename WithDestPathType(byte DestPathType)
          {
               this.DestPathType = DestPathType;
               return this;
          }

          public FPMoveAndRename WithDestPathType(AfpPathType DestPathType)
          {
               this.DestPathType = (byte)DestPathType;
               return this;
          }

          public FPMoveAndRename WithNewName(MacStr NewName)
          {
               this.NewName = NewName;
               return this;
          }

          public FPMoveAndRename WithNewType(byte NewType)
          {
               this.NewType = NewType;
               return this;
          }

          public FPMoveAndRename WithNewType(AfpPathType NewType)
          {
               this.NewType = (byte)NewType;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)23);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(SourceDirectoryID);
               // Source directory ID comes before the destination ID; swapping these lines would
               // move the wrong object.
               writer.Write(DestDirectoryID);
               writer.Write(SourcePathType);
               // Each type byte is written just before its string, and the same byte selects that
               // string's encoding, so the three pairs must keep this order.
               UtAfp.Write1Str(fs, SourcePath, (AfpPathType)SourcePathType);
               writer.Write(DestPathType);
               UtAfp.Write1Str(fs, DestPath, (AfpPathType)DestPathType);
               writer.Write(NewType);
               // A null NewName still passes through UtAfp.Write1Str; how it is encoded depends on
               // that method.
               UtAfp.Write1Str(fs, NewName, (AfpPathType)NewType);

               return fs.ToArray();
          }

     }

}

/*
 * Serializes a request for file or directory parameters. With methods set volume, directory, both
 * bitmaps, path type and path, each returning the instance. ToArray writes command byte 34, a zero
 * byte, volume, directory, file bitmap, directory bitmap and path type. The path follows, encoded
 * by UtAfp per PathType. No padding is appended after the path.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPGetFileDirParms : IFP
     {

          public ushort VolumeID;
          public uint DirectoryID;
          /// <summary>
          /// Both bitmaps start at 0x0102, and ToArray writes both of them every time; the enum
          /// overloads replace a bitmap with the cast value.
          /// </summary>
          public ushort FileBitmap = 0x0102;
          public ushort DirectoryBitmap = 0x0102;
          /// <summary>
          /// Has no initializer, so it stays 0 unless WithPathType is called, unlike the 0x02
          /// default in the other path requests here. The same value is cast to AfpPathType when
          /// Path is written.
          /// </summary>
          public byte PathType;
          public MacStr Path;

          public FPGetFileDirParms WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPGetFileDirParms WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public FPGetFileDirParms WithFileBitmap(ushort FileBitmap)
          {
               this.FileBitmap = FileBitmap;
               return this;
          }

          public FPGetFileDirParms WithFileBitmap(AfpFileBitmap FileBitmap)
          {
               this.FileBitmap = (ushort)FileBitmap;
               return this;
          }

          public FPGetFileDirParms WithDirectoryBitmap(ushort DirectoryBitmap)
          {
               this.DirectoryBitmap = DirectoryBitmap;
               return this;
          }

          public FPGetFileDirParms WithDirectoryBitmap(AfpDirectoryBitmap DirectoryBitmap)
          {
               this.DirectoryBitmap = (ushort)DirectoryBitmap;
               return this;
          }

          public FPGetFileDirParms WithPathType(byte PathType)
          {
               this.PathType = PathType;
               return this;
          }

          public FPGetFileDirParms WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPGetFileDirParms WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)34);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               // File bitmap goes first, then directory bitmap, matching the field order.
               writer.Write(FileBitmap);
               writer.Write(DirectoryBitmap);
               writer.Write(PathType);
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);

               return fs.ToArray();
          }

     }

}

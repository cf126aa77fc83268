/*
 * Serializes a request to open a file fork. The With methods set fields and return the instance;
 * WithOpenDataFork, WithOpenResourceFork and WithOpenForkOfData change only bit 7 of Flag. ToArray
 * writes command byte 26, Flag, VolumeID, DirectoryID, Bitmap, AccessMode and PathType. The path
 * follows, encoded per PathType, with no padding call after it.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPOpenFork : IFP
     {

          /// <summary>
          /// Bit 7 selects the fork: clear for WithOpenDataFork, set for WithOpenResourceFork.
          /// WithFlag overwrites all eight bits, so call it before those methods.
          /// </summary>
          public byte Flag;
          public ushort VolumeID;
          public uint DirectoryID;
          /// <summary>
          /// No initializer, so 0 is sent unless a WithBitmap overload sets it.
          /// </summary>
          public ushort Bitmap;
          public ushort AccessMode = 0x21; // FPOpenFork default
          public byte PathType = 0x02;
          public MacStr Path;

          public FPOpenFork WithFlag(byte Flag)
          {
               this.Flag = Flag;
               return this;
          }

          public FPOpenFork WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPOpenFork WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public FPOpenFork WithBitmap(ushort Bitmap)
          {
               this.Bitmap = Bitmap;
               return this;
          }

          public FPOpenFork WithBitmap(AfpFileBitmap Bitmap)
          {
               this.Bitmap = (ushort)Bitmap;
               return this;
          }

          public FPOpenFork WithAccessMode(ushort AccessMode)
          {
               this.AccessMode = AccessMode;
               return this;
          }

          public FPOpenFork WithAccessMode(AfpAccessMode AccessMode)
          {
               this.AccessMode = (ushort)AccessMode;
               return this;
          }

          public FPOpenFork WithPathType(byte PathType)
          {
               this.PathType = PathType;
               return this;
          }

          public FPOpenFork WithPath(MacStr Path)
          {
               this.Path = Path;
               return this;
          }

          public FPOpenFork WithPathType(AfpPathType PathType)
          {
               this.PathType = (byte)PathType;
               return this;
          }

          public FPOpenFork WithOpenDataFork()
          {
               // Clears only bit 7, e.g. 0x80 becomes 0x00 and 0x81 becomes 0x01.
               Flag = (byte)(Flag & 0x7f);
               return this;
          }

          public FPOpenFork WithOpenResourceFork()
          {
               // Sets bit 7 and keeps the rest, e.g. 0x01 becomes 0x81.
               Flag = (byte)(Flag | 0x80);
               return this;
          }

          /// <summary>
          /// true routes to WithOpenDataFork and false to WithOpenResourceFork, so calling this
          /// twice leaves the last choice in effect.
          /// </summary>
          public FPOpenFork WithOpenForkOfData(bool dataFork)
          {
               if (dataFork)
               {
                    return WithOpenDataFork();
               }

               return WithOpenResourceFork();
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)26);
               writer.Write(Flag);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);
               writer.Write(Bitmap);
               // Written as a 16-bit field straight after Bitmap, before the path type.
               writer.Write(AccessMode);
               writer.Write(PathType);
               UtAfp.Write1Str(fs, Path, (AfpPathType)PathType);

               return fs.ToArray();
          }

     }

}

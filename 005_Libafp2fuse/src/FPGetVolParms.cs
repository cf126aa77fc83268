/*
 * Serializes a volume-parameter query: command byte 17, a zero byte, VolumeID and Bitmap, in that
 * order, through a BEW over a memory stream.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPGetVolParms : IFP
     {

          public ushort VolumeID;
          /// <summary>
          /// Starts at 0x20; either WithBitmap overload replaces it, and the enum overload casts to
          /// ushort.
          /// </summary>
          public ushort Bitmap = 0x20;

          public FPGetVolParms WithBitmap(ushort Bitmap)
          {
               this.Bitmap = Bitmap;
               return this;
          }

          public FPGetVolParms WithBitmap(AfpVolumeBitmap Bitmap)
          {
               this.Bitmap = (ushort)Bitmap;
               return this;
          }

          public FPGetVolParms WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)17);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(Bitmap);

               return fs.ToArray();
          }

     }

}

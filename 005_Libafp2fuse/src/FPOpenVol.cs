/*
 * Serializes a volume-open request: command byte 24, a zero byte, Bitmap, then the volume name.
 * The v3 flag, set only through WithIsAFPv3, decides whether the name goes out via Write1UTF8Str
 * from GetMac or via Write1Str from GetWin. VolumeName must be set before ToArray, since both
 * branches call into it.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPOpenVol : IFP
     {

          /// <summary>
          /// Starts at 0x20; the enum overload of WithBitmap stores the cast value.
          /// </summary>
          public ushort Bitmap = 0x20;
          public MacStr VolumeName;
          /// <summary>
          /// False until WithIsAFPv3(true), so by default the GetWin branch is taken.
          /// </summary>
          private bool v3;

          public FPOpenVol WithBitmap(ushort Bitmap)
          {
               this.Bitmap = Bitmap;
               return this;
          }

          public FPOpenVol WithBitmap(AfpVolumeBitmap Bitmap)
          {
               this.Bitmap = (ushort)Bitmap;
               return this;
          }

          public FPOpenVol WithVolumeName(MacStr VolumeName)
          {
               this.VolumeName = VolumeName;
               return this;
          }

          public FPOpenVol WithIsAFPv3(bool v3)
          {
               this.v3 = v3;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)24);
               writer.Write((byte)0);
               writer.Write(Bitmap);

               // Only the name encoding changes between the branches; the header bytes before it
               // are the same.
               if (v3)
               {
                    UtAfp.Write1UTF8Str(fs, VolumeName.GetMac());
               }
               else
               {
                    UtAfp.Write1Str(fs, VolumeName.GetWin());
               }

               return fs.ToArray();
          }

     }

}

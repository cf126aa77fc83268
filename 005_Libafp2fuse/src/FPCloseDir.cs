/*
 * Builds the 8-byte request that closes a folder: set the volume and folder IDs through the
 * chained With methods, then call ToArray, which writes each field big-endian through BEW.
 */
using System.IO;

namespace Libafp2fuse
{
     /// <summary>
     /// Builds the request that closes a folder opened with FPOpenDir.
     /// </summary>
     public class FPCloseDir : IFP
     {

          public ushort VolumeID;
          public uint DirectoryID;

          public FPCloseDir WithVolumeID(ushort VolumeID)
          {
               this.VolumeID = VolumeID;
               return this;
          }

          public FPCloseDir WithDirectoryID(uint DirectoryID)
          {
               this.DirectoryID = DirectoryID;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               // Command code 3 and a zero pad byte come first; VolumeID then takes two bytes and
               // DirectoryID four.
               writer.Write((byte)3);
               writer.Write((byte)0);
               writer.Write(VolumeID);
               writer.Write(DirectoryID);

               return fs.ToArray();
          }

     }

}

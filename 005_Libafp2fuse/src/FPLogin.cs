/*
 * Serializes a login with no zero byte after command byte 18. The AFPVersion string and the fixed
 * method string "No User Authent" follow directly, both written by UtAfp.Write1Str. AFPVersion
 * should be set with WithAFPVersion before ToArray.
 */
using System.IO;

namespace Libafp2fuse
{
     public class FPLogin : IFP
     {

          public string  AFPVersion;

          public FPLogin WithAFPVersion(string AFPVersion)
          {
               this.AFPVersion = AFPVersion;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)18);
               UtAfp.Write1Str(fs, AFPVersion);
               UtAfp.Write1Str(fs, "No User Authent");

               return fs.ToArray();
          }

     }

}

/*
 * Serializes a cleartext-password login. ToArray writes command byte 18, then AFPVersion, the
 * method string "Cleartxt Passwrd" and UserName, each through UtAfp.Write1Str. It inserts a zero
 * byte if the stream position is odd, then writes an 8-byte ASCII password.
 */
using System.IO;
using System.Text;

namespace Libafp2fuse
{
     public class FPLogin_Cleartext_Password : IFP
     {

          public string  AFPVersion;
          public string  UserName;
          public string  Passwd;

          public FPLogin_Cleartext_Password WithAFPVersion(string AFPVersion)
          {
               this.AFPVersion = AFPVersion;
               return this;
          }

          public FPLogin_Cleartext_Password WithUserName(string UserName)
          {
               this.UserName = UserName;
               return this;
          }

          public FPLogin_Cleartext_Password WithPasswd(string Passwd)
          {
               this.Passwd = Passwd;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)18);
               UtAfp.Write1Str(fs, AFPVersion);
               UtAfp.Write1Str(fs, "Cleartxt Passwrd");
               UtAfp.Write1Str(fs, UserName);

               // Aligns the password to an even offset: a position of 35 gets one zero byte and
               // becomes 36, while 36 is left alone.
               if ((fs.Position & 0x01) != 0)
               {
                    writer.Write((byte)0x00);
               }

               // Passwd must be non-null. It is padded with NULs to 8 characters and cut to 8, so
               // "abc" becomes abc plus five NULs, and "abcdefghij" becomes "abcdefgh".
               // Encoding.ASCII replaces non-ASCII characters with '?', so the field is always 8
               // bytes.
               writer.Write(Encoding.ASCII.GetBytes(Passwd.PadRight(8, '\0').Substring(0, 8)));

               return fs.ToArray();
          }

     }

}

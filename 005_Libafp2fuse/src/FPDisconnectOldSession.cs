/*
 * Serializes a request carrying a session token: command byte 65, a zero byte, Type, the token
 * length as a 32-bit value, then the raw token bytes.
 */
using System;
using System.IO;

namespace Libafp2fuse
{

     public class FPDisconnectOldSession : IFP
     {

          public ushort Type;
          public byte[] Token;

          public FPDisconnectOldSession WithType(ushort Type)
          {
               this.Type = Type;
               return this;
          }

          public FPDisconnectOldSession WithToken(byte[] Token)
          {
               this.Token = Token;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)65);
               writer.Write((byte)0);
               writer.Write(Type);
               // Token must be set before ToArray, since its Length is read here; the length
               // covers only the token bytes that follow.
               writer.Write(Convert.ToInt32(Token.Length));
               writer.Write(Token);

               return fs.ToArray();
          }

     }

}

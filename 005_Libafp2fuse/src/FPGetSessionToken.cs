/*
 * Serializes a session-token request: command byte 64, a zero byte, Type, the ID length as a
 * 32-bit value, an optional TimeStamp, and then the ID bytes.
 */
using System;
using System.IO;

namespace Libafp2fuse
{

     public class FPGetSessionToken : IFP
     {

          public ushort Type;
          public byte[] ID;
          /// <summary>
          /// Written only when Type is 0x03 or 0x04; otherwise the value is ignored.
          /// </summary>
          public int TimeStamp;

          public FPGetSessionToken WithType(ushort Type)
          {
               this.Type = Type;
               return this;
          }

          public FPGetSessionToken WithType(FPGetSessionTokenType Type)
          {
               this.Type = (ushort)Type;
               return this;
          }

          public FPGetSessionToken WithID(byte[] ID)
          {
               this.ID = ID;
               return this;
          }

          public FPGetSessionToken WithTimeStamp(Int32 TimeStamp)
          {
               this.TimeStamp = TimeStamp;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               writer.Write((byte)64);
               writer.Write((byte)0);
               writer.Write(Type);
               // ID must be set before ToArray; this length counts only the ID bytes, not the
               // timestamp that may sit between it and them.
               writer.Write(Convert.ToInt32(ID.Length));

               // For example, Type 3 gives Type, length, TimeStamp, ID; Type 1 gives Type, length,
               // ID.
               if (Type == 0x03 || Type == 0x04)
               {
                    writer.Write(TimeStamp);
               }

               writer.Write(ID);

               return fs.ToArray();
          }

     }

}

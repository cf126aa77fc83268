/*
 * Builds the 4-byte request that closes an open fork, given the fork reference number set by
 * WithFork.
 */
using System.IO;

namespace Libafp2fuse
{
     /// <summary>
     /// Builds the request that closes an open fork.
     /// </summary>
     public class FPCloseFork : IFP
     {

          public ushort Fork;

          public FPCloseFork WithFork(ushort Fork)
          {
               this.Fork = Fork;
               return this;
          }

          public byte[] ToArray()
          {
               MemoryStream fs = new MemoryStream();
               BEW writer = new BEW(fs);

               // Command code 4, a zero pad byte, then the two-byte fork number, big-endian.
               writer.Write((byte)4);
               writer.Write((byte)0);
               writer.Write(Fork);

               return fs.ToArray();
          }

     }

}

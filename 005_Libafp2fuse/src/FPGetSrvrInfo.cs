/*
 * Returns the fixed two-byte request: command byte 15 and zero.
 */
namespace Libafp2fuse
{
     public class FPGetSrvrInfo : IFP
     {

          public byte[] ToArray()
          {
               return new byte[] { 15, 0 };
          }

     }

}

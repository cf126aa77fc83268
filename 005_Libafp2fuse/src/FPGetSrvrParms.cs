/*
 * Returns the fixed two-byte request: command byte 16 and zero.
 */
namespace Libafp2fuse
{
     public class FPGetSrvrParms : IFP
     {

          public byte[] ToArray()
          {
               return new byte[] { 16, 0 };
          }

     }

}

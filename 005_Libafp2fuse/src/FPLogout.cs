/*
 * Returns the fixed two-byte request: command byte 20 and zero.
 */
namespace Libafp2fuse
{
     public class FPLogout : IFP
     {

          public byte[] ToArray()
          {
               return new byte[] { 20, 0 };
          }

     }

}

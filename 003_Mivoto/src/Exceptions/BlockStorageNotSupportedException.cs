/*
 * Exception whose message comes from the BlockStorageNotSupportedException resource string.
 */
namespace Mivoto.Exceptions
{
    public class BlockStorageNotSupportedException : System.Exception
    {
        public BlockStorageNotSupportedException() : base(strings.BlockStorageNotSupportedException)
        {
        }
    }
}

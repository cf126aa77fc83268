/*
 * Contract for a message that serializes itself into one byte array for a given request ID.
 */
namespace Libafp2fuse
{
    public interface IDSI
    {
        byte[] ToArray(ushort RequestID);
    }
}

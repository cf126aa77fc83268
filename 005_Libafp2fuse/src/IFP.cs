/*
 * Two serializer contracts: one returns a byte array, the other also returns a write offset
 * through an out parameter.
 */
using System;

namespace Libafp2fuse
{
    public interface IFP
    {
        byte[] ToArray();
    }

    public interface IFPWrite
    {
        byte[] ToArray(out UInt32 writeOffset);
    }
}

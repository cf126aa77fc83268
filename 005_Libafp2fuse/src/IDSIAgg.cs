/*
 * Serializes a message for a request ID into a list of byte-array segments instead of one array.
 */
using System;
using System.Collections.Generic;

namespace Libafp2fuse
{
    public interface IDSIAgg
    {
        IList<ArraySegment<byte>> ToArray(ushort RequestID);
    }
}

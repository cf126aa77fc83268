/*
 * Access and deny bits for opening a fork, combined with OR; for example, Read | DenyWrite =
 * 0x0021.
 */
using System;

namespace Libafp2fuse
{
    [Flags]
    public enum AfpAccessMode
    {
        Read = 0x0001,
        Write = 0x0002,
        DenyRead = 0x0010,
        DenyWrite = 0x0020,
    }
}

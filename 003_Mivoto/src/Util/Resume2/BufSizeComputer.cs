using System;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// The buffer size for copying the given number of remaining bytes: the remainder itself, kept
    /// between 4 KiB and 1 MiB.
    /// </summary>
    public class BufSizeComputer
    {
        public BufSizeComputer(long remaining)
        {
            BufSize = (int)Math.Min(Math.Max(remaining, 4L << 10), 1L << 20);
        }

        public int BufSize { get; }
    }
}

using System;
using System.Threading;

namespace LibSync
{
    /// <summary>
    /// A request for part of a file's data. The handler passes the bytes, in order from FileOffset,
    /// to TransferData; each call moves the range forward.
    /// </summary>
    public class FetchDataArg
    {
        public string ClientPath { get; set; }

        public byte[] FileIdentity { get; set; }

        public long FileOffset { get; set; }

        public long Length { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public Action<ReadOnlyMemory<byte>> TransferData { get; set; }
    }
}

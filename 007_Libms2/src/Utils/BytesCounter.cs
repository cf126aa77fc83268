/*
 * Write-only stream that keeps no data and only adds up how many bytes were written, so output can
 * be measured by writing it here.
 */
using System;
using System.IO;

namespace Libms2.Utils
{
    /// <summary>
    /// どれほどチェーンしても、サイズとして書いたサイズを実際には保存しないストリーム
    /// </summary>
    public class BytesCounter : System.IO.Stream
    {
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override void Flush() { }
        long bytes = 0;
        public override long Length { get { return bytes; } }
        /// <summary>
        /// Position only reports the count; setting it, seeking and resizing all throw
        /// UnauthorizedAccessException.
        /// </summary>
        public override long Position { get { return bytes; } set { throw new System.UnauthorizedAccessException(); } }
        public override int Read(byte[] buffer, int offset, int count) { return 0; }
        public override long Seek(long offset, SeekOrigin origin) { throw new System.UnauthorizedAccessException(); }
        public override void SetLength(long value) { throw new System.UnauthorizedAccessException(); }
        /// <summary>
        /// Only count is used: a 10-byte write from offset 4 adds 10, and the buffer is never read.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) { bytes += count; }
    }
}

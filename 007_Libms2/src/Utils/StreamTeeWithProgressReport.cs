/*
 * Write-only stream that forwards each write to an inner stream and reports progress as a fraction
 * from 0 to 1 whenever the whole percent changes. Length and Position both report the bytes
 * written so far. Reading, seeking, resizing and setting Position throw
 * UnauthorizedAccessException.
 */
using System;
using System.IO;

namespace Libms2.Utils
{
    public class StreamTeeWithProgressReport
        : Stream
    {
        private long writtenBytes = 0;
        private Stream outputStream;
        private Action<float> sendProgress;
        private long totalBytes;
        /// <summary>
        /// Starts at 0, so writes that stay below 1% fire no callback.
        /// </summary>
        private int currentPercent;

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override void Flush()
        {
            outputStream.Flush();
        }

        public override long Length => writtenBytes;

        public override long Position { get => writtenBytes; set => throw new UnauthorizedAccessException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new UnauthorizedAccessException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new UnauthorizedAccessException();
        }

        public override void SetLength(long value)
        {
            throw new UnauthorizedAccessException();
        }

        /// <summary>
        /// The inner write runs first; if it throws, the byte count and progress stay unchanged.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            outputStream.Write(buffer, offset, count);
            writtenBytes += count;

            // A total of zero turns reporting off and avoids dividing by zero.
            if (totalBytes == 0)
                return;

            // Progress is a whole percent computed in float, so 150 of 400 bytes gives 37,
            // reported as 0.37. The callback fires only when the percent changes, and writes
            // beyond totalBytes can report values above 1.
            var progressPercent = (int)((writtenBytes * 100f) / totalBytes);
            if (progressPercent == currentPercent)
                return;

            currentPercent = progressPercent;
            sendProgress?.Invoke(currentPercent / 100f);
        }

        public StreamTeeWithProgressReport(Stream outputStream, Action<float> sendProgress, long totalBytes)
        {
            this.outputStream = outputStream;
            this.sendProgress = sendProgress;
            this.totalBytes = totalBytes;
        }
    }
}

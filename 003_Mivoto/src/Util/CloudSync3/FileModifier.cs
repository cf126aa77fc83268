using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libms2.Model;
using Mivoto.Util.Modify;
using Mivoto.Util.Resume;

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// Replaces the content of a file on the server by a multipart modify: begin (an upload key),
    /// the parts in file order (each with its MD5, sent to the URL prepared for it), then finish,
    /// which gives the item as it now is. The key and the parts with their ETags go through the
    /// Get/Set hooks, so a caller that keeps them can go on where a run stopped; a user cancel
    /// drops the upload on the server.
    /// </summary>
    public class FileModifier
    {
        public class ForwardReader
        {
            public Action Close { get; set; }

            /// <summary>Reads the next bytes of the part, like Stream.Read; 0 at its end.</summary>
            public Func<byte[], int, int, int> Read { get; set; }
        }

        public class Part
        {
            public long PartOffset { get; set; }
            public long PartLength { get; set; }

            /// <summary>Set once the part is sent.</summary>
            public string ETag { get; set; }
        }

        public class Arg
        {
            public string FileId { get; set; }
            public string FileName { get; set; }
            public long FileSize { get; set; }

            /// <summary>The part of the file sent, from 0 to 1.</summary>
            public Action<float> OnProgress { get; set; }

            public string ParentId { get; set; }
            public Func<Task<string>> GetS3KeyAsync { get; set; }
            public Func<string, Task> SetS3KeyAsync { get; set; }
            public Func<Task<Part[]>> GetPartsAsync { get; set; }
            public Func<Part[], Task> SetPartsAsync { get; set; }

            /// <summary>Base64 MD5 of the bytes at (offset, length).</summary>
            public Func<long, long, Task<string>> GetMD5HashAsync { get; set; }

            public Func<Part, ForwardReader> GetForwardReader { get; set; }
            public CancellationToken UserCancel { get; set; }
        }

        private readonly Lazy<IModifyWebApi> _modifyWebApi;

        public FileModifier(Lazy<IModifyWebApi> modifyWebApi)
        {
            _modifyWebApi = modifyWebApi;
        }

        public async Task<Item> ModifyFileAsync(Arg arg)
        {
            var api = _modifyWebApi.Value;
            var s3key = await arg.GetS3KeyAsync();
            var parts = s3key == null ? null : await arg.GetPartsAsync();
            if (s3key == null)
            {
                s3key = (await api.BeginMultipartModify(arg.FileId, arg.FileSize, arg.UserCancel)).s3key;
                await arg.SetS3KeyAsync(s3key);
            }
            if (parts == null)
            {
                parts = S3MultipartSizer.Compute(arg.FileSize)
                    .Select(it => new Part { PartOffset = it.Offset, PartLength = it.Length })
                    .ToArray();
                await arg.SetPartsAsync(parts);
            }

            try
            {
                var sent = parts.Where(part => part.ETag != null).Sum(part => part.PartLength);
                for (var index = 0; index < parts.Length; index++)
                {
                    var part = parts[index];
                    if (part.ETag != null)
                    {
                        continue;
                    }
                    var md5 = await arg.GetMD5HashAsync(part.PartOffset, part.PartLength);
                    // Part numbers start at 1.
                    var prepared = await api.PrepareOneOfMultipartModify(arg.FileId, s3key, index + 1, arg.UserCancel);
                    var reader = arg.GetForwardReader(part);
                    try
                    {
                        var sentBefore = sent;
                        part.ETag = await api.SendOneOfMultipartUpload(prepared.url, md5, new ForwardReadStream(reader, part.PartLength),
                            ratio => arg.OnProgress?.Invoke((sentBefore + part.PartLength * ratio) / Math.Max(1, arg.FileSize)),
                            arg.UserCancel);
                    }
                    finally
                    {
                        reader.Close();
                    }
                    sent += part.PartLength;
                    await arg.SetPartsAsync(parts);
                }
                arg.OnProgress?.Invoke(1f);
                return await api.FinishMultipartModify(arg.FileId, s3key, parts.Select(part => part.ETag), arg.FileName, arg.UserCancel);
            }
            catch (Exception) when (arg.UserCancel.IsCancellationRequested)
            {
                await api.CancelMultipartModify(arg.FileId, s3key);
                throw;
            }
        }

        /// <summary>
        /// A part's bytes as a stream to send: reads through the part's ForwardReader.
        /// </summary>
        private class ForwardReadStream : Stream
        {
            private readonly ForwardReader _reader;
            private long _position;

            public ForwardReadStream(ForwardReader reader, long length)
            {
                _reader = reader;
                Length = length;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length { get; }

            public override long Position
            {
                get => _position;
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var read = _reader.Read(buffer, offset, count);
                _position += read;
                return read;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}

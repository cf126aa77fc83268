using System;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// One part of a multipart upload: Length bytes from Offset, sent as PartNumber (from 1). The
    /// hash is kept once computed; an ETag marks the part as sent.
    /// </summary>
    public class UpPart
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int PartNumber { get; set; }
        public long Offset { get; set; }
        public long Length { get; set; }
        public string MD5Hash { get; set; }
        public string ETag { get; set; }
    }
}

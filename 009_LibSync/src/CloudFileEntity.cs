using System;
using System.IO;

namespace LibSync
{
    /// <summary>
    /// One file or folder of a placeholder listing. RelativePath is its name in the listed folder.
    /// </summary>
    public class CloudFileEntity
    {
        public string RelativePath { get; set; }

        public byte[] FileIdentity { get; set; }

        public DateTime LastWriteTime { get; set; }

        public FileAttributes FileAttributes { get; set; }

        public long FileSize { get; set; }
    }
}

/*
 * Sealed exception with a fixed Japanese message for a download whose hash does not match; it
 * keeps the file path, the web hash and the local file hash, all read-only.
 */
using System;

namespace Mivoto.Exceptions
{
    public sealed class DownloadHashUnmatchedException : Exception
    {
        public DownloadHashUnmatchedException(string filePath, string webHash, string fileHash) : base("破損検知しました")
        {
            FilePath = filePath;
            WebHash = webHash;
            FileHash = fileHash;
        }

        public string FilePath { get; }
        public string WebHash { get; }
        public string FileHash { get; }
    }
}

using System.Collections.Generic;

namespace LibSync
{
    /// <summary>
    /// The entries of a folder, as the answer to a placeholder listing. HResult 0 means success;
    /// NoMoreFiles marks the folder as fully listed.
    /// </summary>
    public class TransferPlaceholdersResult
    {
        public IEnumerable<CloudFileEntity> Files { get; set; }

        public int HResult { get; set; }

        public long PlaceholderTotalCount { get; set; }

        public uint EntriesProcessed { get; set; }

        public bool NoMoreFiles { get; set; }
    }
}

namespace LibSync
{
    /// <summary>
    /// A local file or folder as the sync root sees it. FileIdentity and InSync are set only for a
    /// placeholder; Offline means that its data is not on this machine.
    /// </summary>
    public class LocalFileItem
    {
        public string FilePath { get; set; }

        public long FileLength { get; set; }

        public bool IsPlaceholder { get; set; }

        public byte[] FileIdentity { get; set; }

        public PinStatus PinStatus { get; set; }

        public bool? InSync { get; set; }

        public bool Offline { get; set; }
    }
}

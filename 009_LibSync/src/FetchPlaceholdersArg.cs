namespace LibSync
{
    /// <summary>
    /// A folder whose entries are asked for, with the name pattern of the listing.
    /// </summary>
    public class FetchPlaceholdersArg
    {
        public byte[] FileIdentity { get; set; }

        public string FilePath { get; set; }

        public string RelativePath { get; set; }

        public string Pattern { get; set; }
    }
}

namespace LibSync
{
    /// <summary>
    /// A placeholder that is about to move from SourceFilePath to FilePath. The move goes ahead
    /// when the handler returns and is refused when it throws.
    /// </summary>
    public class RenameArg
    {
        public byte[] FileIdentity { get; set; }

        public string FilePath { get; set; }

        public string SourceFilePath { get; set; }

        public string SourceRelativePath { get; set; }
    }
}

namespace LibSync
{
    /// <summary>
    /// A placeholder that has moved from SourceFilePath to FilePath.
    /// </summary>
    public class RenameCompletionArg
    {
        public byte[] FileIdentity { get; set; }

        public string FilePath { get; set; }

        public string SourceFilePath { get; set; }
    }
}

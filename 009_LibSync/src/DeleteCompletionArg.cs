namespace LibSync
{
    /// <summary>
    /// A placeholder that is about to be deleted. The delete goes ahead when the handler returns
    /// and is refused when it throws.
    /// </summary>
    public class DeleteCompletionArg
    {
        public byte[] FileIdentity { get; set; }

        public string FilePath { get; set; }

        public string RelativePath { get; set; }
    }
}

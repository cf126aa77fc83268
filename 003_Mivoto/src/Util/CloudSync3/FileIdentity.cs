namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// What a placeholder keeps of its server item (FileIdentityConverterUsecase stores it as
    /// gzipped BSON in the placeholder's identity): the item id, the size and modification time
    /// it was synced at, what the user may do with it and whether it is a folder.
    /// </summary>
    public class FileIdentity
    {
        public string Id { get; set; }
        public long Size { get; set; }
        public string ModifiedAt { get; set; }
        public FileConstraint Constraint { get; set; }
        public bool IsFolder { get; set; }
    }
}

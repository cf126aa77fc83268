using System;

namespace Libafp2fuse
{
    /// <summary>
    /// Bits combine with OR. For example, kFPVolIDBit | kFPVolNameBit gives 0x0120.
    /// </summary>
    [Flags]
    public enum AfpVolumeBitmap
    {
        None = 0,
        kFPVolAttributeBit = 0x0001,
        kFPVolSignatureBit = 0x0002,
        kFPVolCreateDateBit = 0x0004,
        kFPVolModDateBit = 0x0008,
        kFPVolBackupDateBit = 0x0010,
        kFPVolIDBit = 0x0020,
        kFPVolBytesFreeBit = 0x0040,
        kFPVolBytesTotalBit = 0x0080,
        kFPVolNameBit = 0x0100,
        kFPVolExtBytesFreeBit = 0x0200,
        kFPVolExtBytesTotalBit = 0x0400,
        kFPVolBlockSizeBit = 0x0800
    }

    /// <summary>
    /// Values are not in numeric order, and 7 is unused.
    /// </summary>
    public enum DSICommandNumbers
    {
        Attention = 8,
        CloseSession = 1,
        Command = 2,
        GetStatus = 3,
        OpenSession = 4,
        Tickle = 5,
        Write = 6
    }

    /// <summary>
    /// Attributes | NodeID gives 0x0101.
    /// </summary>
    [Flags]
    public enum AfpFileBitmap
    {
        None = 0,
        Attributes = 0x0001,
        ParentDirectoryID = 0x0002,
        CreationDate = 0x0004,
        ModificationDate = 0x0008,
        BackupDate = 0x0010,
        FinderInfo = 0x0020,
        LongName = 0x0040,
        ShortName = 0x0080,
        NodeID = 0x0100,
        DataForkLength = 0x0200,
        ResourceForkLength = 0x0400,
        ExtDataForkLength = 0x0800,
        LaunchLimit = 0x1000,
        UnicodeName = 0x2000,
        ExtResourceForkLength = 0x4000,
        UNIXPrivileges = 0x8000
    }

    /// <summary>
    /// Unlike the file bitmap, there is no 0x4000 bit here. 0x0200 means OffspringCount here, not a
    /// fork length.
    /// </summary>
    [Flags]
    public enum AfpDirectoryBitmap
    {
        None = 0,
        Attributes = 0x0001,
        ParentDirectoryID = 0x0002,
        CreationDate = 0x0004,
        ModificationDate = 0x0008,
        BackupDate = 0x0010,
        FinderInfo = 0x0020,
        LongName = 0x0040,
        ShortName = 0x0080,
        NodeID = 0x0100,
        OffspringCount = 0x0200,
        OwnerID = 0x0400,
        GroupID = 0x0800,
        AccessRights = 0x1000,
        UnicodeName = 0x2000,
        UNIXPrivileges = 0x8000
    }
}

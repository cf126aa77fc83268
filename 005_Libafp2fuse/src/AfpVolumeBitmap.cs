/*
 * Flag enums whose single-bit members choose which volume, file or directory parameters a request
 * selects, plus the DSI command codes. A request ORs the wanted bits together into one bitmap
 * value. AfpBitmap and AfpVolBitmap define their members by casting AfpFileBitmap and
 * AfpVolumeBitmap members, so both name sets always hold equal numbers and a value can be cast
 * between them.
 */
using System;

namespace Libafp2fuse
{
    /// <summary>
    /// Example: kFPVolAttributeBit | kFPVolIDBit | kFPVolNameBit = 0x0001 + 0x0020 + 0x0100 =
    /// 0x0121; the highest bit is 0x0800, so any combination fits in 16 bits.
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
    /// Plain codes, not flags: every member has an explicit value, so listing Attention first, at
    /// 8, changes no number.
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
    /// Bits 0x0001 to 0x0100 mean the same as in AfpDirectoryBitmap, but from 0x0200 up the same
    /// bit names a different field (0x0200 is DataForkLength here and OffspringCount for
    /// directories), so the enum must match whether the target is a file or a directory.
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
        UNIXPrivileges = 0x8000,
        // The same bits under the names that FPSetFileParms and FPSetForkParms use.
        ParentDirIDBit = ParentDirectoryID,
        CreateDateBit = CreationDate,
        ModDateBit = ModificationDate,
        BackupDateBit = BackupDate,
        FinderInfoBit = FinderInfo,
        LongNameBit = LongName,
        ShortNameBit = ShortName,
        NodeIDBit = NodeID,
        DataForkLenBit = DataForkLength,
        RsrcForkLenBit = ResourceForkLength,
        ExtDataForkLenBit = ExtDataForkLength,
        LaunchLimitBit = LaunchLimit,
        UTF8NameBit = UnicodeName,
        ExtRsrcForkLenBit = ExtResourceForkLength,
        UnixPrivsBit = UNIXPrivileges
    }

    /// <summary>
    /// No member uses 0x4000 here, while AfpFileBitmap uses it for ExtResourceForkLength; 0x8000 is
    /// UNIXPrivileges in both.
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
        UNIXPrivileges = 0x8000,
        // The same bits under the names that FPSetFileParms uses.
        OffspringCountBit = OffspringCount,
        OwnerIDBit = OwnerID,
        GroupIDBit = GroupID,
        AccessRightsBit = AccessRights,
        UTF8NameBit = UnicodeName,
        UnixPrivsBit = UNIXPrivileges
    }

    /// <summary>
    /// The bits that files and directories share, under the names FPSetFileParms and
    /// FPSetForkParms use; the values are those of AfpFileBitmap.
    /// </summary>
    public enum AfpBitmap : ushort
    {
        /// <summary>
        /// Only the nine bits 0x0001 to 0x0100, which mean the same for files and directories,
        /// appear; each fits the ushort base, so no cast loses bits.
        /// </summary>
        AttributesBit = (ushort)AfpFileBitmap.Attributes,
        ParentDirIDBit = (ushort)AfpFileBitmap.ParentDirectoryID,
        CreateDateBit = (ushort)AfpFileBitmap.CreationDate,
        ModDateBit = (ushort)AfpFileBitmap.ModificationDate,
        BackupDateBit = (ushort)AfpFileBitmap.BackupDate,
        FinderInfoBit = (ushort)AfpFileBitmap.FinderInfo,
        LongNameBit = (ushort)AfpFileBitmap.LongName,
        ShortNameBit = (ushort)AfpFileBitmap.ShortName,
        NodeIDBit = (ushort)AfpFileBitmap.NodeID
    }

    /// <summary>
    /// The volume bitmap under the names VolumeParameters reads; the values are those of
    /// AfpVolumeBitmap.
    /// </summary>
    [Flags]
    public enum AfpVolBitmap
    {
        /// <summary>
        /// Each int cast keeps the value, e.g. Name = 0x0100 and BlockSize = 0x0800.
        /// </summary>
        Attributes = (int)AfpVolumeBitmap.kFPVolAttributeBit,
        Signature = (int)AfpVolumeBitmap.kFPVolSignatureBit,
        CreateDate = (int)AfpVolumeBitmap.kFPVolCreateDateBit,
        ModifiedDate = (int)AfpVolumeBitmap.kFPVolModDateBit,
        BackupDate = (int)AfpVolumeBitmap.kFPVolBackupDateBit,
        VolumeID = (int)AfpVolumeBitmap.kFPVolIDBit,
        BytesFree = (int)AfpVolumeBitmap.kFPVolBytesFreeBit,
        BytesTotal = (int)AfpVolumeBitmap.kFPVolBytesTotalBit,
        Name = (int)AfpVolumeBitmap.kFPVolNameBit,
        ExtBytesFree = (int)AfpVolumeBitmap.kFPVolExtBytesFreeBit,
        ExtBytesTotal = (int)AfpVolumeBitmap.kFPVolExtBytesTotalBit,
        BlockSize = (int)AfpVolumeBitmap.kFPVolBlockSizeBit
    }
}

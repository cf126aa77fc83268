/*
 * A flat data record for one DSI request or reply, with every field a command might use as a
 * public settable property. Value fields are nullable, so a field that a message lacks stays null
 * rather than zero. Rid, Tid and Request are not nullable and default to 0 and false.
 */
using Libafp2fuse.Errors;
using Libafp2fuse.Util;
using System.IO;

namespace Libafp2fuse
{
    public class DSI3_Yaml
    {
        public long Rid { get; set; }
        public long Tid { get; set; }
        public bool Request { get; set; }
        public string DSI { get;  set; }
        public string Command { get;  set; }
        /// <summary>
        /// Bitmaps and the access mode are raw ushort values; cast them to AfpVolumeBitmap,
        /// AfpFileBitmap, AfpDirectoryBitmap or AfpAccessMode to test bits.
        /// </summary>
        public ushort? VolumeBitmap { get; set; }
        public string VolumeName { get; set; }
        public ushort? VolumeID { get; set; }
        public uint? DirectoryID { get; set; }
        public ushort? FileBitmap { get; set; }
        public ushort? DirectoryBitmap { get; set; }
        public int? StartIndex { get; set; }
        public int? MaxReplySize { get; set; }
        /// <summary>
        /// PathType, SourcePathType and DestPathType hold byte codes; AfpPathType names 1, 2 and 3.
        /// </summary>
        public byte? PathType { get; set; }
        public string Path { get; set; }
        public ushort? AccessMode { get; set; }
        public byte? NewType { get; set; }
        public string NewPath { get; set; }
        public uint? SourceDirectoryID { get; set; }
        public uint? DestDirectoryID { get; set; }
        public byte? SourcePathType { get; set; }
        public string SourcePath { get; set; }
        public byte? DestPathType { get; set; }
        public string DestPath { get; set; }
        public string NewName { get; set; }
        public ushort? Fork { get; set; }
        public bool? IsFile { get; set; }
        public ushort? Attributes { get; set; }
        public uint? ParentDirectoryID { get; set; }
        public uint? CreationDate { get; set; }
        public uint? ModificationDate { get; set; }
        public uint? BackupDate { get; set; }
        public uint? NodeID { get; set; }
        public string FinderInfo { get; set; }
        public long? Offset { get; set; }
        public long? ReqCount { get; set; }
        public byte? NewLineMask { get; set; }
        public byte? NewLineChar { get; set; }
        /// <summary>
        /// The 32-bit lengths and their 64-bit Ext counterparts are separate properties, as
        /// DataForkLength and ExtDataForkLength are separate bits in AfpFileBitmap.
        /// </summary>
        public uint? DataForkLen { get; set; }
        public uint? RsrcForkLen { get; set; }
        public ulong? ExtDataForkLen { get; set; }
        public ulong? ExtRsrcForkLen { get; set; }
        public bool? Unlock { get; set; }
        public bool? FromEnd { get; set; }
        public bool? RsrkFork { get; set; }
        public bool? HardCreate { get; set; }
        public int? ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
        public uint? TotalDataLength { get; set; }
    }
}

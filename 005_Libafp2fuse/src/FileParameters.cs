/*
 * Decodes AFP reply structures from a reader positioned at their start. FileParameters reads the
 * fields selected by a bitmap in ascending bit order; bits from 512 up mean different fields for
 * files and for directories. It then seeks to name strings stored at offsets from the block's
 * start. EnumeratePack cuts each enumeration entry into its own stream and parses it with the file
 * or directory bitmap, while the other pack classes read a leading field. UtPadding skips or
 * writes a byte so that a stream's position or length stays even.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Libafp2fuse
{
    public class FileParameters
    {
        public byte? FileDir;
        public ushort? Attributes;
        public uint? ParentDirectoryID;
        public uint? CreationDate;
        public uint? ModificationDate;
        public uint? BackupDate;
        public byte[] FinderInfo;
        public string LongName;
        public string ShortName;
        public MacStr UTF8Name;
        public uint? NodeID;
        public uint? DataForkSize;
        public uint? ResourceForkSize;
        public uint? UTF8NameOff;
        public ulong? ExtDataForkSize;
        public ulong? ExtResourceForkSize;
        public ushort? OffspringCount;
        public uint? AccessRights;
        public bool IsDirectory;

        /// <summary>
        /// Prefers the 64-bit size, falls back to the 32-bit one, and gives 0 when the reply
        /// carried neither.
        /// </summary>
        public ulong AnyDataForkSize
        {
            get
            {
                if (ExtDataForkSize.HasValue)
                    return ExtDataForkSize.Value;
                else if (DataForkSize.HasValue)
                    return DataForkSize.Value;
                else
                    return 0;
            }
        }

        public ulong AnyResourceForkSize
        {
            get
            {
                if (ExtResourceForkSize.HasValue)
                    return ExtResourceForkSize.Value;
                else if (ResourceForkSize.HasValue)
                    return ResourceForkSize.Value;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Fields must be read in bit order because each present field shifts the ones after it: a
        /// file bitmap of 0x0101 reads a 2-byte Attributes value and then a 4-byte NodeID. Bits
        /// this code cannot size throw NotSupportedException, which stops parsing of the whole
        /// block.
        /// </summary>
        public FileParameters(BER br, bool IsFile, ushort Bitmap)
        {
            Stream si = br.BaseStream;
            // Name offsets inside the block are relative to this position, so it must be captured
            // before any field is read.
            long started_at = si.Position;
            IsDirectory = !IsFile;
            ushort? LongNameOff = null;
            ushort? ShortNameOff = null;
            if ((Bitmap & 1) != 0)
                Attributes = br.ReadUInt16();
            if ((Bitmap & 2) != 0)
                ParentDirectoryID = br.ReadUInt32();
            if ((Bitmap & 4) != 0)
                CreationDate = br.ReadUInt32();
            if ((Bitmap & 8) != 0)
                ModificationDate = br.ReadUInt32();
            if ((Bitmap & 16) != 0)
                BackupDate = br.ReadUInt32();
            if ((Bitmap & 32) != 0)
                FinderInfo = br.ReadBytes(32);
            if ((Bitmap & 64) != 0)
                LongNameOff = br.ReadUInt16();
            if ((Bitmap & 128) != 0)
                ShortNameOff = br.ReadUInt16();
            if ((Bitmap & 256) != 0)
                NodeID = br.ReadUInt32();
            if (IsFile)
            {
                if ((Bitmap & 512) != 0)
                    DataForkSize = br.ReadUInt32();
                if ((Bitmap & 1024) != 0)
                    ResourceForkSize = br.ReadUInt32();
                if ((Bitmap & 2048) != 0)
                    ExtDataForkSize = br.ReadUInt64();
                if ((Bitmap & 4096) != 0)
                    throw new NotSupportedException("Launch limit");
                if ((Bitmap & 8192) != 0)
                    UTF8NameOff = br.ReadUInt16();
                if ((Bitmap & 16384) != 0)
                    ExtResourceForkSize = br.ReadUInt64();
                if ((Bitmap & 32768) != 0)
                    throw new NotSupportedException("Unix privileges");
            }
            else // directory
            {
                if ((Bitmap & 512) != 0)
                    OffspringCount = br.ReadUInt16();
                if ((Bitmap & 1024) != 0)
                    throw new NotSupportedException("Owner ID");
                if ((Bitmap & 2048) != 0)
                    throw new NotSupportedException("Group ID");
                if ((Bitmap & 4096) != 0)
                    AccessRights = br.ReadUInt32();
                if ((Bitmap & 8192) != 0)
                    UTF8NameOff = br.ReadUInt16();
                if ((Bitmap & 16384) != 0)
                    throw new NotSupportedException("?");
                if ((Bitmap & 32768) != 0)
                    throw new NotSupportedException("Unix privileges");
            }
            // Names are read only after all fixed fields, because their offsets point past them.
            // The stream is left wherever the last name read ends.
            if (ShortNameOff != null)
            {
                si.Position = started_at + ShortNameOff.Value;
                ShortName = UtAfp.Read1Str(si);
            }
            if (LongNameOff != null)
            {
                si.Position = started_at + LongNameOff.Value;
                LongName = UtAfp.Read1Str(si);
            }
            if (UTF8NameOff != null)
            {
                si.Position = started_at + UTF8NameOff.Value;
                // The UTF-8 name is preceded by a 4-byte text encoding value, which is kept in the
                // MacStr, and then by a 2-byte length.
                UInt32 textEncoding = br.ReadUInt32();
                UTF8Name = MacStr.FrmMac(UtAfp.Read2UTF8Str(si), textEncoding);
            }
        }

        /// <summary>
        /// Builds parameters holding only a name and a kind, with every other field left unset.
        /// </summary>
        public FileParameters(MacStr UTF8Name, bool IsFile)
        {
            this.UTF8Name = UTF8Name;
            IsDirectory = !IsFile;
        }

        /// <summary>
        /// Prefers the UTF-8 name in composed form, then the long name, then the short name; the
        /// result is null if none was read.
        /// </summary>
        public string Name
        {
            get
            {
                string result = null;
                if (result == null && UTF8Name != null)
                    result = UTF8Name.GetWin();
                if (result == null)
                    result = LongName ?? ShortName;
                return result;
            }
        }
    }

    public class CreateDirPack
    {
        public uint DirectoryID;

        public CreateDirPack(BER br)
        {
            DirectoryID = br.ReadUInt32();
        }
    }

    public class OpenDirPack
    {
        public uint DirectoryID;

        public OpenDirPack(BER br)
        {
            DirectoryID = br.ReadUInt32();
        }
    }

    public class EnumeratePack
    {
        public List<FileParameters> Ents = new List<FileParameters>();
        public ushort FileBitmap;
        public ushort DirectoryBitmap;
        public ushort ActualCount;

        /// <summary>
        /// ext selects the wider entry header: a 2-byte length plus a pad byte, instead of a 1-byte
        /// length.
        /// </summary>
        public EnumeratePack(BER br, bool ext)
        {
            FileBitmap = br.ReadUInt16();
            DirectoryBitmap = br.ReadUInt16();
            ActualCount = br.ReadUInt16();
            for (int i = 0; i < ActualCount; i++)
            {
                int FileStructureLength;
                if (ext)
                    FileStructureLength = br.ReadUInt16();
                else
                    FileStructureLength = br.ReadByte();
                var FileIsDir = br.ReadByte();
                if (ext)
                    br.ReadByte(); // Pad
                // The entry length counts its own header, so the header size is subtracted: with
                // ext and a length of 40, the body is 36 bytes (40 - 2 length - 1 flag - 1 pad).
                // Parsing from a separate stream makes name offsets relative to the body and keeps
                // FileParameters' seeking from moving the outer reader.
                var onlyfile = new BER(new MemoryStream(br.ReadBytes(ext ? FileStructureLength - 4 : FileStructureLength - 2), false));
                // The high bit (128) of the flag byte marks a directory.
                var IsFile = (FileIsDir & 128) == 0;
                Ents.Add(new FileParameters(onlyfile, IsFile, (UInt16)(IsFile ? FileBitmap : DirectoryBitmap)));

                // Skips the pad byte when the outer stream's position is odd, so the next entry
                // starts at an even position.
                UtPadding.Read2(br.BaseStream);
            }
        }
    }

    class UtPadding
    {
        /// <summary>
        /// Tests the stream position to decide whether one pad byte follows.
        /// </summary>
        public static void Read2(Stream os)
        {
            // Evenness is taken from the absolute position: at 13 one byte is skipped to reach 14,
            // and at 14 nothing is skipped.
            if ((1 & os.Position) != 0)
            {
                os.Seek(1, SeekOrigin.Current);
            }
        }

        /// <summary>
        /// Unlike Read2, this tests Length rather than Position and writes one zero byte when the
        /// written data has an odd length.
        /// </summary>
        public static void Write2(Stream os)
        {
            if ((1 & os.Length) != 0)
            {
                os.WriteByte(0);
            }
        }
    }

    public class GetVolParmsPack
    {
        public ushort Bitmap;
        public VolumeParameters Ent;

        public GetVolParmsPack(BER br)
        {
            Bitmap = br.ReadUInt16();
            Ent = new VolumeParameters(br, Bitmap);
        }
    }
}

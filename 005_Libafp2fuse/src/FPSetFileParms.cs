/*
 * Builds a request that sets parameters on a file or directory, which is found by volume ID,
 * directory ID and a path. The bitmap decides which parameter fields follow the path. ToArray
 * writes only those fields, in a fixed order, and throws NotSupportedException for any bit it
 * cannot encode. The bitmap setters replace the whole bitmap and record whether the target is a
 * file. WithFinderInfo, WithModDate and WithCreateDate instead OR their bit into the current
 * bitmap. So a bitmap setter must be called before those three methods, or it erases their bits.
 * Attributes, ParentDirectoryID, BackupDate and NodeID have no setter and are assigned directly.
 */
using System;
using System.IO;

namespace Libafp2fuse
{
    public class FPSetFileParms : IFP
    {
        public ushort VolumeID;
        public uint DirectoryID;
        public ushort Bitmap;
        public byte PathType;
        public MacStr Path;
        public ushort Attributes;
        public uint ParentDirectoryID ;
        public uint CreationDate;
        public uint ModificationDate;
        public uint BackupDate;
        public uint NodeID;
        public byte[] FinderInfo;

        /// <summary>
        /// Only chooses which set of unsupported-bit checks ToArray runs after the shared fields.
        /// It does not change which shared fields are written.
        /// </summary>
        public bool IsFile = true; // Else is folder

        public FPSetFileParms WithVolumeID(ushort VolumeID)
        {
            this.VolumeID = VolumeID;
            return this;
        }

        public FPSetFileParms WithDirectoryID(uint DirectoryID)
        {
            this.DirectoryID = DirectoryID;
            return this;
        }

        /// <summary>
        /// Overwrites any bits already added by WithFinderInfo, WithModDate or WithCreateDate.
        /// </summary>
        public FPSetFileParms WithFileBitmap(ushort FileBitmap)
        {
            this.Bitmap = FileBitmap;
            IsFile = true;

            return this;
        }

        public FPSetFileParms WithFileBitmap(AfpFileBitmap FileBitmap)
        {
            this.Bitmap = (ushort)FileBitmap;
            IsFile = true;

            return this;
        }

        public FPSetFileParms WithDirectoryBitmap(ushort DirectoryBitmap)
        {
            this.Bitmap = DirectoryBitmap;
            IsFile = false;

            return this;
        }

        public FPSetFileParms WithDirectoryBitmap(AfpDirectoryBitmap DirectoryBitmap)
        {
            this.Bitmap = (ushort)DirectoryBitmap;
            IsFile = false;

            return this;
        }

        public FPSetFileParms WithPathType(byte PathType)
        {
            this.PathType = PathType;
            return this;
        }

        public FPSetFileParms WithPathType(AfpPathType PathType)
        {
            this.PathType = (byte)PathType;
            return this;
        }

        public FPSetFileParms WithPath(MacStr Path)
        {
            this.Path = Path;
            return this;
        }

        /// <summary>
        /// The array is written through BEW exactly as given. Its length is not checked here.
        /// </summary>
        public FPSetFileParms WithFinderInfo(byte[] FinderInfo)
        {
            this.FinderInfo = FinderInfo;
            Bitmap = (ushort)(Bitmap | (ushort)AfpBitmap.FinderInfoBit);
            return this;
        }

        /// <summary>
        /// Converts the local time to a Mac timestamp, using the server's time-zone offset, so the
        /// server stores the intended moment.
        /// </summary>
        public FPSetFileParms WithModDate(DateTime ModDate, TimeSpan tzAFPServer)
        {
            ModificationDate = UtAFPtz.ToMac(ModDate, tzAFPServer);
            Bitmap = (ushort)(Bitmap | (ushort)AfpBitmap.ModDateBit);
            return this;
        }

        public FPSetFileParms WithCreateDate(DateTime CreateDate, TimeSpan tzAFPServer)
        {
            CreationDate = UtAFPtz.ToMac(CreateDate, tzAFPServer);
            Bitmap = (ushort)(Bitmap | (ushort)AfpBitmap.CreateDateBit);
            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPSetFileParms);
            msbe.Write(PadByte.Zero);

            msbe.Write(VolumeID);
            msbe.Write(DirectoryID);
            msbe.Write(Bitmap);

            // The path type byte comes first, then the path string encoded according to that type.
            // UtAfp.Even is then applied to the stream before the bitmap-selected fields.
            msbe.Write(PathType);
            UtAfp.Write1Str(ms, Path, (AfpPathType)PathType);
            UtAfp.Even(ms);

            // Each field is written only when its bit is set, and in this fixed order. The
            // receiver reads them by position, so changing the order shifts every later field.
            if ((Bitmap & (ushort)AfpBitmap.AttributesBit) != 0)
            {
                msbe.Write(Attributes);
            }

            if ((Bitmap & (ushort)AfpBitmap.ParentDirIDBit) != 0)
            {
                msbe.Write(ParentDirectoryID);
            }

            if ((Bitmap & (ushort)AfpBitmap.CreateDateBit) != 0)
            {
                msbe.Write(CreationDate);
            }

            if ((Bitmap & (ushort)AfpBitmap.ModDateBit) != 0)
            {
                msbe.Write(ModificationDate);
            }

            if ((Bitmap & (ushort)AfpBitmap.BackupDateBit) != 0)
            {
                msbe.Write(BackupDate);
            }

            if ((Bitmap & (ushort)AfpBitmap.FinderInfoBit) != 0)
            {
                msbe.Write(FinderInfo);
            }

            // These throws can happen after some fields are already in the stream. The partial
            // buffer is discarded because the method never returns it.
            if ((Bitmap & (ushort)AfpBitmap.LongNameBit) != 0)
            {
                throw new NotSupportedException("Long Name");
            }

            if ((Bitmap & (ushort)AfpBitmap.ShortNameBit) != 0)
            {
                throw new NotSupportedException("Short Name");
            }

            if ((Bitmap & (ushort)AfpBitmap.NodeIDBit) != 0)
            {
                msbe.Write(NodeID);
            }

            // Checks the remaining bits against the file bitmap or the directory bitmap, depending
            // on IsFile. So the same Bitmap value can pass or throw depending on which bitmap
            // setter was called last.
            if (this.IsFile)
            {
                if ((Bitmap & (ushort)AfpFileBitmap.DataForkLenBit) != 0)
                {
                    throw new NotSupportedException("Data Fork Length");
                }
                if ((Bitmap & (ushort)AfpFileBitmap.RsrcForkLenBit) != 0)
                {
                    throw new NotSupportedException("Resource Fork Length");
                }
                if ((Bitmap & (ushort)AfpFileBitmap.ExtDataForkLenBit) != 0)
                {
                    throw new NotSupportedException("Ext. Data Fork Length");
                }
                if ((Bitmap & (ushort)AfpFileBitmap.LaunchLimitBit) != 0)
                {
                    throw new NotSupportedException("Launch Limit");
                }
                if ((Bitmap & (ushort)AfpFileBitmap.UTF8NameBit) != 0)
                {
                    throw new NotSupportedException("Unicode Name");
                }
                if ((Bitmap & (ushort)AfpFileBitmap.ExtRsrcForkLenBit) != 0)
                {
                    throw new NotSupportedException("Ext. Resource Fork Length");
                }
                if ((Bitmap & (ushort)AfpFileBitmap.UnixPrivsBit) != 0)
                {
                    throw new NotSupportedException("Unix privileges");
                }
            }
            else // Directory
            {
                if ((Bitmap & (ushort)AfpDirectoryBitmap.OffspringCountBit) != 0)
                {
                    throw new NotSupportedException("Offspring Count");
                }
                if ((Bitmap & (ushort)AfpDirectoryBitmap.OwnerIDBit) != 0)
                {
                    throw new NotSupportedException("Owner ID");
                }
                if ((Bitmap & (ushort)AfpDirectoryBitmap.GroupIDBit) != 0)
                {
                    throw new NotSupportedException("Group ID");
                }
                if ((Bitmap & (ushort)AfpDirectoryBitmap.AccessRightsBit) != 0)
                {
                    throw new NotSupportedException("Access Rights");
                }
                if ((Bitmap & (ushort)AfpDirectoryBitmap.UTF8NameBit) != 0)
                {
                    throw new NotSupportedException("Unicode Name");
                }
                if ((Bitmap & (ushort)AfpDirectoryBitmap.UnixPrivsBit) != 0)
                {
                    throw new NotSupportedException("Unix privileges");
                }
            }

            return ms.ToArray();
        }
    }
}

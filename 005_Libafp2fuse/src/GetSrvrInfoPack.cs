/*
 * Parses a server information reply. The constructor reads a fixed header of offsets and flags
 * plus the server name. It then seeks to the stored offsets to read the version list, the
 * authentication module list and the machine type; the other offsets are only stored. Each flag
 * property tests one bit of Flags.
 */
using System.Collections.Generic;

namespace Libafp2fuse
{
    public class GetSrvrInfoPack
    {
        public ushort MachineTypeOff;
        public ushort AFPVersionCountOff;
        public ushort UAMCountOff;
        public ushort VolumeIconAndMaskOff;
        public ushort Flags;
        public string ServerName;
        public string MachineType;
        public ushort ServerSignatureOff;
        public ushort NetworkAddressesCountOff;
        public ushort DirectoryNamesCountOff;
        public ushort UTF8ServerNameOff;

        public bool SupportsCopyFile { get { return (Flags & 1 << 0) != 0; } }
        public bool SupportsChaingingPassword { get { return (Flags & 1 << 1) != 0; } }
        public bool DoesNotAllowPasswordSaving { get { return (Flags & 1 << 2) != 0; } }
        public bool SupportsServerMessages { get { return (Flags & 1 << 3) != 0; } }
        public bool SupportsServerSignature { get { return (Flags & 1 << 4) != 0; } }
        public bool SupportsTCPIP { get { return (Flags & 1 << 5) != 0; } }
        public bool SupportsServerNotifications { get { return (Flags & 1 << 6) != 0; } }
        public bool SupportsReconnect { get { return (Flags & 1 << 7) != 0; } }
        public bool SupportsOpenDirectory { get { return (Flags & 1 << 8) != 0; } }
        public bool SupportsUTF8ServerName { get { return (Flags & 1 << 9) != 0; } }
        public bool SupportsUUIDs { get { return (Flags & 1 << 10) != 0; } }
        public bool SupportsSuperClient { get { return (Flags & 1 << 15) != 0; } }

        public List<string> AFPVersionsList = new List<string>();
        public List<string> UAMsList = new List<string>();

        /// <summary>
        /// Offsets are used as absolute stream positions, so the reply must begin at position 0 of
        /// the reader's stream.
        /// </summary>
        public GetSrvrInfoPack(BER br)
        {
            var si = br.BaseStream;
            MachineTypeOff = br.ReadUInt16();
            AFPVersionCountOff = br.ReadUInt16();
            UAMCountOff = br.ReadUInt16();
            VolumeIconAndMaskOff = br.ReadUInt16();
            Flags = br.ReadUInt16();
            ServerName = UtAfp.Read1Str(si);
            // The name starts at position 10, after five 2-byte fields. A 2-character name ends at
            // 13, so one pad byte is skipped to reach 14; a 3-character name ends at 14 and
            // nothing is skipped.
            UtPadding.Read2(si);
            ServerSignatureOff = br.ReadUInt16();
            NetworkAddressesCountOff = br.ReadUInt16();
            DirectoryNamesCountOff = br.ReadUInt16();
            UTF8ServerNameOff = br.ReadUInt16();

            // Each list is a 1-byte count followed by that many length-prefixed strings; a count
            // of 0 gives an empty list.
            si.Position = AFPVersionCountOff;
            int AFPVersionsCount = br.ReadByte();
            for (int i = 0; i < AFPVersionsCount; i++)
                AFPVersionsList.Add(UtAfp.Read1Str(si));
            si.Position = UAMCountOff;
            int UAMsCount = br.ReadByte();
            for (int i = 0; i < UAMsCount; i++)
                UAMsList.Add(UtAfp.Read1Str(si));

            si.Position = MachineTypeOff;
            MachineType = UtAfp.Read1Str(si);
        }
    }
}

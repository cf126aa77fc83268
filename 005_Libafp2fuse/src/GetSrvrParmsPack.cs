/*
 * Parses a server parameters reply: a 4-byte server time, a 1-byte volume count, and that many
 * volume entries, each made of a flag byte and a name.
 */
using System;
using System.Collections.Generic;

namespace Libafp2fuse
{
    public class GetSrvrParmsPack
    {
        public UInt32 ServerTime;
        public List<VolStruc> Volumes = new List<VolStruc>();

        public GetSrvrParmsPack(BER br, bool v3)
        {
            ServerTime = br.ReadUInt32();
            int VolumesCount = br.ReadByte();
            for (int i = 0; i < VolumesCount; i++)
                Volumes.Add(new VolStruc(br, v3));
        }
    }

    public class VolStruc
    {
        public byte Flags;
        public MacStr VolName;

        public VolStruc(BER br, bool v3)
        {
            Flags = br.ReadByte();
            // With v3 the name is read as UTF-8 and kept unchanged. Otherwise it is read with the
            // code page string reader and converted to decomposed form.
            VolName = v3 ? MacStr.FrmMac(UtAfp.Read1UTF8Str(br.BaseStream)) : MacStr.FrmWin(UtAfp.Read1Str(br.BaseStream));
        }

        public bool HasConfigInfo { get { return (Flags & 1) != 0; } }
        public bool HasPassword { get { return (Flags & 0x80) != 0; } }
    }
}

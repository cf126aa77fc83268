using System.IO;

namespace Libafp2fuse
{
    /// <summary>
    /// First step of the DHX2 login: the AFP version, the method name and the user name. The server
    /// answers -5001 with DHXv2ReplyPack.
    /// </summary>
    public class FPLogin_DHXv2_1 : IFP
    {
        public string AFPVersion;
        public string UserID;

        public FPLogin_DHXv2_1 WithAFPVersion(string AFPVersion)
        {
            this.AFPVersion = AFPVersion;
            return this;
        }

        public FPLogin_DHXv2_1 WithUserID(string UserID)
        {
            this.UserID = UserID;
            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write((byte)AfpCommandNumbers.kFPLogin);
            UtAfp.Write1Str(ms, AFPVersion);
            UtAfp.Write1Str(ms, "DHX2");
            UtAfp.Write1Str(ms, UserID);

            return ms.ToArray();
        }
    }

    /// <summary>
    /// The server's first DHX2 reply: the continuation ID, g, and p and Mb, which share one length.
    /// </summary>
    public class DHXv2ReplyPack
    {
        public ushort Id;
        public uint g;
        public byte[] p;
        public byte[] Mb;

        public DHXv2ReplyPack(BER br)
        {
            Id = br.ReadUInt16();
            g = br.ReadUInt32();
            int len = br.ReadUInt16();
            p = br.ReadBytes(len);
            Mb = br.ReadBytes(len);
        }
    }

    /// <summary>
    /// Second step: Ma and the client nonce encrypted with the shared key (16 bytes).
    /// </summary>
    public class FPLogin_DHXv2_2 : IFP
    {
        public ushort ContID;
        public byte[] Ma;
        public byte[] Body;

        public FPLogin_DHXv2_2 WithContID(ushort ContID)
        {
            this.ContID = ContID;
            return this;
        }

        public FPLogin_DHXv2_2 WithMa(byte[] Ma)
        {
            this.Ma = Ma;
            return this;
        }

        public FPLogin_DHXv2_2 WithBody(byte[] Body)
        {
            this.Body = Body;
            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPLoginCont);
            msbe.Write(PadByte.Zero);
            msbe.Write(this.ContID);
            msbe.Write(Ma);
            msbe.Write(Body);

            return ms.ToArray();
        }
    }

    /// <summary>
    /// The server's second DHX2 reply: the next continuation ID and 32 encrypted bytes (the client
    /// nonce plus one, then the server nonce).
    /// </summary>
    public class DHXv2ContReplyPack
    {
        public ushort Id;
        public byte[] Body;

        public DHXv2ContReplyPack(BER br)
        {
            Id = br.ReadUInt16();
            Body = br.ReadBytes(32);
        }
    }

    /// <summary>
    /// Last step: the server nonce plus one and the password, encrypted (272 bytes).
    /// </summary>
    public class FPLogin_DHXv2_3 : IFP
    {
        public ushort ContID;
        public byte[] Body;

        public FPLogin_DHXv2_3 WithContID(ushort ContID)
        {
            this.ContID = ContID;
            return this;
        }

        public FPLogin_DHXv2_3 WithBody(byte[] Body)
        {
            this.Body = Body;
            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPLoginCont);
            msbe.Write(PadByte.Zero);
            msbe.Write(this.ContID);
            msbe.Write(Body);

            return ms.ToArray();
        }
    }
}

using System.IO;

namespace Libafp2fuse
{
    /// <summary>
    /// First step of the DHCAST128 login: the AFP version, the method name, the user name and,
    /// from an even offset, Ma (16 bytes). The server answers -5001 with DHXReplyPack.
    /// </summary>
    public class FPLogin_DHX : IFP
    {
        public string AFPVersion;
        public string UserID;
        public byte[] Ma;

        public FPLogin_DHX WithAFPVersion(string AFPVersion)
        {
            this.AFPVersion = AFPVersion;
            return this;
        }

        public FPLogin_DHX WithUserID(string UserID)
        {
            this.UserID = UserID;
            return this;
        }

        public FPLogin_DHX WithMa(byte[] Ma)
        {
            this.Ma = Ma;
            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write((byte)AfpCommandNumbers.kFPLogin);
            UtAfp.Write1Str(ms, AFPVersion);
            UtAfp.Write1Str(ms, "DHCAST128");
            UtAfp.Write1Str(ms, UserID);
            UtAfp.Even(ms);
            msbe.Write(Ma);

            return ms.ToArray();
        }
    }

    /// <summary>
    /// The server's DHCAST128 reply: the continuation ID, Mb (16 bytes), and the server nonce and
    /// signature encrypted together (32 bytes).
    /// </summary>
    public class DHXReplyPack
    {
        public ushort Id;
        public byte[] Mb;
        public byte[] nonce_ss;

        public DHXReplyPack(BER br)
        {
            Id = br.ReadUInt16();
            Mb = br.ReadBytes(16);
            nonce_ss = br.ReadBytes(32);
        }
    }

    /// <summary>
    /// Last DHCAST128 step: the server nonce plus one and the password, encrypted (80 bytes).
    /// </summary>
    public class FPLogin_DHX_2 : IFP
    {
        public ushort ContID;
        public byte[] Nonce1Passwd;

        public FPLogin_DHX_2 WithContID(ushort ContID)
        {
            this.ContID = ContID;
            return this;
        }

        public FPLogin_DHX_2 WithNonce1Passwd(byte[] Nonce1Passwd)
        {
            this.Nonce1Passwd = Nonce1Passwd;
            return this;
        }

        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var msbe = new BEW(ms);

            msbe.Write(Command.FPLoginCont);
            msbe.Write(PadByte.Zero);
            msbe.Write(this.ContID);
            msbe.Write(Nonce1Passwd);

            return ms.ToArray();
        }
    }
}

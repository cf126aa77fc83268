using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Renci.SshNet.Security.Cryptography.Ciphers;
using Renci.SshNet.Security.Cryptography.Ciphers.Modes;

namespace MivotoServer
{
    public partial class AfpServer
    {
        /// <summary>
        /// One login exchange: Diffie-Hellman agreement on a key, then the password sent encrypted
        /// with CAST-128 in CBC mode (fixed IVs, one per direction) after a nonce round.
        /// Step answers -5001 while it waits for the next FPLoginCont and 0 when the password is
        /// right; a wrong one is -5023.
        /// </summary>
        private abstract class Login
        {
            internal readonly User User;
            internal ushort Id;

            protected Login(User user)
            {
                User = user;
                using (var rng = RandomNumberGenerator.Create())
                {
                    var id = new byte[2];
                    rng.GetBytes(id);
                    Id = BitConverter.ToUInt16(id, 0);
                }
            }

            internal abstract int Step(Req r, Buf w);

            protected static byte[] Random(int n)
            {
                var b = new byte[n];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
                return b;
            }

            protected static BigInteger FromBE(byte[] b) => new BigInteger(Enumerable.Reverse(b).Concat(new byte[] { 0 }).ToArray());

            /// <summary>
            /// Big-endian, left-padded (or cut) to n bytes.
            /// </summary>
            protected static byte[] BE(BigInteger v, int n)
            {
                var le = v.ToByteArray();
                var ret = new byte[n];
                for (int i = 0; i < n && i < le.Length; i++) ret[n - 1 - i] = le[i];
                return ret;
            }

            protected static byte[] Plus1(byte[] nonce) => BE(FromBE(nonce) + 1, nonce.Length);

            // The IVs: "LWallace" from client to server, "CJalbert" from server to client. CBC
            // changes its IV array as it goes, so each use takes a new one.
            protected static byte[] Encrypt(byte[] key, byte[] data) =>
                new CastCipher(key, new CbcCipherMode(Encoding.ASCII.GetBytes("CJalbert")), null).Encrypt(data);

            protected static byte[] Decrypt(byte[] key, byte[] data) =>
                new CastCipher(key, new CbcCipherMode(Encoding.ASCII.GetBytes("LWallace")), null).Decrypt(data);

            /// <summary>
            /// The password follows the nonce, padded with zeros.
            /// </summary>
            protected int CheckPassword(byte[] plain, byte[] nonce)
            {
                var pass = plain.Skip(16).TakeWhile(b => b != 0).ToArray();
                var ok = plain.Take(16).SequenceEqual(Plus1(nonce)) && Encoding.UTF8.GetString(pass) == User.Password;
                if (!ok) throw new AfpError(UserNotAuth);
                return 0;
            }
        }

        /// <summary>
        /// DHX2 over the 1024-bit MODP group of RFC 2409 (g = 2). The client answers with Ma and its
        /// nonce, gets its nonce plus one and the server nonce back, and sends the server nonce plus
        /// one with the password (256 bytes). The key is the MD5 of the shared secret.
        /// </summary>
        private class Dhx2Login : Login
        {
            private static readonly BigInteger P = BigInteger.Parse("00" +
                "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
                "EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
                "EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF", System.Globalization.NumberStyles.HexNumber);
            private const int G = 2, Len = 128;
            private readonly BigInteger rb = FromBE(Random(32));
            private byte[] key, serverNonce;
            private bool started;

            internal Dhx2Login(User user) : base(user)
            {
            }

            internal override int Step(Req r, Buf w)
            {
                if (!started)
                {
                    started = true;
                    w.U16(Id);
                    w.U32(G);
                    w.U16(Len);
                    w.Bytes(BE(P, Len));
                    w.Bytes(BE(BigInteger.ModPow(G, rb, P), Len));
                    return AuthContinue;
                }
                if (key == null)
                {
                    // Ma takes what the client sent before its 16-byte encrypted nonce.
                    var rest = r.Rest();
                    if (rest.Length < 17) throw new AfpError(ParamErr);
                    var ma = FromBE(rest.Take(rest.Length - 16).ToArray());
                    using (var md5 = MD5.Create()) key = md5.ComputeHash(BE(BigInteger.ModPow(ma, rb, P), Len));
                    var clientNonce = Decrypt(key, rest.Skip(rest.Length - 16).ToArray());
                    serverNonce = Random(16);
                    w.U16(++Id);
                    w.Bytes(Encrypt(key, Plus1(clientNonce).Concat(serverNonce).ToArray()));
                    return AuthContinue;
                }
                return CheckPassword(Decrypt(key, r.Bytes(272)), serverNonce);
            }
        }

        /// <summary>
        /// DHCAST128: fixed p and g = 7; Ma comes with the login. The server sends Mb and its nonce
        /// with a zero signature, and the client the nonce plus one with the password (64 bytes). The
        /// key is the shared secret itself.
        /// </summary>
        private class DhcastLogin : Login
        {
            private static readonly BigInteger P = FromBE(new byte[] { 186, 40, 115, 223, 176, 96, 87, 212, 63, 32, 36, 116, 76, 238, 231, 91 });
            private readonly byte[] ma;
            private byte[] key, nonce;

            internal DhcastLogin(User user, byte[] ma) : base(user)
            {
                this.ma = ma;
            }

            internal override int Step(Req r, Buf w)
            {
                if (key == null)
                {
                    var rb = FromBE(Random(16));
                    key = BE(BigInteger.ModPow(FromBE(ma), rb, P), 16);
                    nonce = Random(16);
                    w.U16(Id);
                    w.Bytes(BE(BigInteger.ModPow(7, rb, P), 16));
                    w.Bytes(Encrypt(key, nonce.Concat(new byte[16]).ToArray()));
                    return AuthContinue;
                }
                return CheckPassword(Decrypt(key, r.Bytes(80)), nonce);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MivotoServer
{
    /// <summary>
    /// The service's AFP file server: DSI over TCP on 127.0.0.1, each connection on its own thread,
    /// one request at a time under one lock. A session outlives its link: a client whose link broke
    /// logs in again and takes its session over (open forks included) with FPDisconnectOldSession
    /// and the token it got from FPGetSessionToken. Stop closes the links but keeps the sessions;
    /// a session left without a link for two minutes ends at the next login.
    /// </summary>
    public partial class AfpServer
    {
        private const string ServerName = "MivotoServer";
        private static readonly string[] Versions = { "AFP3.4", "AFP3.3", "AFP3.2", "AFP3.1" };
        private static readonly string[] Uams = { "DHX2", "DHCAST128" };
        private static readonly TimeSpan KeepDropped = TimeSpan.FromMinutes(2);
        // One-byte-length strings (versions, methods, user and volume names) use the code page
        // that the client reads them with (Mac Japanese).
        private static readonly Encoding MacEnc;

        private const int AccessDenied = -5000, AuthContinue = -5001, BadUAM = -5002, BadVersNum = -5003,
            BitmapErr = -5004, DenyConflict = -5006, DirNotEmpty = -5007, EOFErr = -5009, FileBusy = -5010,
            LockErr = -5013, MiscErr = -5014, ObjectExists = -5017, ObjectNotFound = -5018, ParamErr = -5019,
            RangeNotLocked = -5020, RangeOverlap = -5021, UserNotAuth = -5023, CallNotSupported = -5024,
            ObjectTypeErr = -5025;

        static AfpServer()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            MacEnc = Encoding.GetEncoding(10001);
        }

        private readonly string dataDir;
        private readonly object sync = new object();
        private readonly List<Connection> conns = new List<Connection>();
        private readonly List<Session> sessions = new List<Session>();
        private TcpListener listener;

        public int Port { get; private set; }

        /// <summary>
        /// Port 0 takes a free port; Port tells which once started, and a restart keeps it.
        /// </summary>
        public AfpServer(string dataDir, int port)
        {
            this.dataDir = Path.GetFullPath(dataDir);
            Port = port;
        }

        public void Start()
        {
            var l = new TcpListener(IPAddress.Loopback, Port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            listener = l;
            new Thread(() => Accept(l)) { IsBackground = true, Name = "AFP accept" }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
            Connection[] all;
            lock (sync) all = conns.ToArray();
            foreach (var c in all) c.Close();
        }

        private void Accept(TcpListener l)
        {
            try
            {
                while (true)
                {
                    var c = new Connection(this, l.AcceptTcpClient());
                    lock (sync) conns.Add(c);
                    new Thread(c.Run) { IsBackground = true, Name = "AFP connection" }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Stopped.
            }
        }

        private class Session
        {
            internal Connection Conn;
            internal string User;
            internal bool LoggedIn;
            internal Login Login;
            internal byte[] Token;
            internal DateTime DroppedAt;
        }

        private class AfpError : Exception
        {
            internal readonly int Code;
            internal AfpError(int code) { Code = code; }
        }

        private class Connection
        {
            private readonly AfpServer server;
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            internal Session Session;

            internal Connection(AfpServer server, TcpClient client)
            {
                this.server = server;
                this.client = client;
                client.NoDelay = true;
                stream = client.GetStream();
            }

            /// <summary>
            /// Reads DSI requests (16-byte header, then the payload) and answers each in turn.
            /// </summary>
            internal void Run()
            {
                try
                {
                    while (true)
                    {
                        var head = new Req(ReadExactly(16), 16);
                        byte flags = head.U8(), command = head.U8();
                        ushort requestID = head.U16();
                        var dataOffset = (int)head.U32();
                        var payload = ReadExactly((int)head.U32());
                        if (flags != 0) continue;               // a reply: the server asks nothing
                        switch (command)
                        {
                            case 1:                                 // CloseSession
                                lock (server.sync) server.EndSession(this);
                                return;
                            case 2:                                 // Command
                            case 6:                                 // Write: the data follows the AFP request
                                var reply = new Buf();
                                var code = server.Handle(this, new Req(payload, command == 6 ? dataOffset : payload.Length), reply);
                                Send(command, requestID, code, reply.ToArray());
                                break;
                            case 3:                                 // GetStatus
                                Send(command, requestID, 0, server.Status());
                                break;
                            case 4:                                 // OpenSession: reply with the request quantum (1 MiB)
                                lock (server.sync) server.sessions.Add(Session = new Session { Conn = this });
                                Send(command, requestID, 0, new byte[] { 0, 4, 0, 0x10, 0, 0 });
                                break;
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                }
                finally
                {
                    Close();
                    server.Dropped(this);
                }
            }

            private byte[] ReadExactly(int count)
            {
                var buf = new byte[count];
                for (int got = 0, n; got < count; got += n)
                {
                    if ((n = stream.Read(buf, got, count - got)) <= 0) throw new EndOfStreamException();
                }
                return buf;
            }

            private void Send(byte command, ushort requestID, int code, byte[] payload)
            {
                var w = new Buf();
                w.U8(1);
                w.U8(command);
                w.U16(requestID);
                w.U32((uint)code);
                w.U32((uint)payload.Length);
                w.U32(0);
                w.Bytes(payload);
                var b = w.ToArray();
                stream.Write(b, 0, b.Length);
            }

            internal void Close()
            {
                client.Close();
            }
        }

        /// <summary>
        /// A link that went down without CloseSession or FPLogout leaves a logged-in session waiting
        /// for its client to come back.
        /// </summary>
        private void Dropped(Connection c)
        {
            lock (sync)
            {
                conns.Remove(c);
                var s = c.Session;
                if (s == null || s.Conn != c) return;
                s.Conn = null;
                s.DroppedAt = DateTime.UtcNow;
                if (!s.LoggedIn) sessions.Remove(s);
            }
        }

        private void EndSession(Connection c)
        {
            var s = c.Session;
            if (s == null) return;
            foreach (var f in forks.Values.Where(f => f.Owner == s).ToList()) CloseFork(f);
            sessions.Remove(s);
            c.Session = null;
        }

        /// <summary>
        /// The DSI GetStatus reply (server information): offsets to the machine type and to the lists
        /// of AFP versions and login methods, the flags, and the server name.
        /// </summary>
        private byte[] Status()
        {
            var w = new Buf();
            w.U16(0);                                   // machine type, patched below
            w.U16(0);                                   // versions
            w.U16(0);                                   // login methods
            w.U16(0);                                   // no volume icon
            w.U16(0x20 | 0x80);                         // TCP/IP, reconnect
            w.Pstr(ServerName, MacEnc);
            if (w.Length % 2 != 0) w.U8(0);             // pad to an even offset
            w.U16(0);                                   // no signature, addresses, directory names
            w.U16(0);
            w.U16(0);
            w.U16(0);                                   // no UTF-8 server name
            w.Patch16(0, w.Length);
            w.Pstr(ServerName, MacEnc);
            w.Patch16(2, w.Length);
            w.U8((byte)Versions.Length);
            foreach (var v in Versions) w.Pstr(v, MacEnc);
            w.Patch16(4, w.Length);
            w.U8((byte)Uams.Length);
            foreach (var u in Uams) w.Pstr(u, MacEnc);
            return w.ToArray();
        }

        /// <summary>
        /// Runs one AFP request (its code is the first byte) and returns the AFP result code; the
        /// reply data goes to w.
        /// </summary>
        private int Handle(Connection c, Req r, Buf w)
        {
            lock (sync)
            {
                try
                {
                    var s = c.Session;
                    var command = r.U8();
                    if (s == null) throw new AfpError(ParamErr);
                    if (command == 18) return FPLogin(s, r, w);
                    if (command == 19) return FPLoginCont(s, r, w);
                    if (!s.LoggedIn) throw new AfpError(UserNotAuth);
                    var flag = r.U8();                      // a pad byte, or the command's flags
                    switch (command)
                    {
                        case 3: VolumeOf(r); r.U32(); return 0;                 // FPCloseDir: directory IDs stay valid
                        case 4: CloseFork(ForkOf(s, r)); return 0;
                        case 6: return FPCreateDir(r, w);
                        case 7: return FPCreateFile(flag, r);
                        case 8: return FPDelete(r);
                        case 16: return FPGetSrvrParms(w);
                        case 17: return FPGetVolParms(r, w);
                        case 20: EndSession(c); return 0;                       // FPLogout
                        case 23: return FPMoveAndRename(r);
                        case 24: return FPOpenVol(s, r, w);
                        case 25: return FPOpenDir(r, w);
                        case 26: return FPOpenFork(s, flag, r, w);
                        case 28: return FPRename(r);
                        case 30: return FPSetFileParms(r);
                        case 31: return FPSetForkParms(s, r);
                        case 34: return FPGetFileDirParms(r, w);
                        case 59: return FPByteRangeLockExt(s, flag, r, w);
                        case 60: return FPReadExt(s, r, w);
                        case 61: return FPWriteExt(s, flag, r, w);
                        case 64: return FPGetSessionToken(s, r, w);
                        case 65: return FPDisconnectOldSession(c, r);
                        case 68: return FPEnumerateExt2(r, w);
                        default: return CallNotSupported;
                    }
                }
                catch (AfpError e)
                {
                    w.Clear();
                    return e.Code;
                }
                catch (Exception e)
                {
                    // A short request or a bad name is the client's error; the file system's refusal
                    // is access denied; anything else fails this request only.
                    w.Clear();
                    return e is UnauthorizedAccessException ? AccessDenied : e is EndOfStreamException || e is ArgumentException ? ParamErr : MiscErr;
                }
            }
        }

        /// <summary>
        /// FPLogin: the AFP version, the login method and the user, then the method's first step.
        /// Sessions left without a link for too long end here.
        /// </summary>
        private int FPLogin(Session s, Req r, Buf w)
        {
            foreach (var old in sessions.Where(x => x.Conn == null && DateTime.UtcNow - x.DroppedAt > KeepDropped).ToList())
            {
                foreach (var f in forks.Values.Where(f => f.Owner == old).ToList()) CloseFork(f);
                sessions.Remove(old);
            }
            var version = r.Pstr(MacEnc);
            var uam = r.Pstr(MacEnc);
            if (!Versions.Contains(version)) throw new AfpError(BadVersNum);
            var user = ServerData.Load(dataDir).FindUser(r.Pstr(MacEnc));
            if (user == null) throw new AfpError(UserNotAuth);
            s.LoggedIn = false;
            if (uam == "DHX2")
            {
                s.Login = new Dhx2Login(user);
            }
            else if (uam == "DHCAST128")
            {
                r.Even();
                s.Login = new DhcastLogin(user, r.Bytes(16));
            }
            else
            {
                throw new AfpError(BadUAM);
            }
            return s.Login.Step(r, w);
        }

        private int FPLoginCont(Session s, Req r, Buf w)
        {
            r.U8();
            var login = s.Login;
            if (login == null || r.U16() != login.Id) throw new AfpError(ParamErr);
            var code = login.Step(r, w);
            if (code == 0)
            {
                s.User = login.User.Login;
                s.LoggedIn = true;
                s.Login = null;
            }
            return code;
        }

        /// <summary>
        /// A token that FPDisconnectOldSession takes. Types 3 and 4 carry a time stamp before the ID.
        /// </summary>
        private int FPGetSessionToken(Session s, Req r, Buf w)
        {
            var type = r.U16();
            var idLength = (int)r.U32();
            if (type == 3 || type == 4) r.U32();
            r.Bytes(idLength);
            s.Token = new byte[8];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(s.Token);
            w.U32((uint)s.Token.Length);
            w.Bytes(s.Token);
            return 0;
        }

        /// <summary>
        /// The link takes over the session that the token names, with its forks, and drops the one it
        /// just logged in with. The session's old link, if still up, is closed.
        /// </summary>
        private int FPDisconnectOldSession(Connection c, Req r)
        {
            r.U16();
            var token = r.Bytes((int)r.U32());
            var s = c.Session;
            var old = sessions.Find(x => x != s && x.Token != null && x.Token.SequenceEqual(token));
            if (old == null) throw new AfpError(ParamErr);
            if (old.User != s.User) throw new AfpError(AccessDenied);
            var oldConn = old.Conn;
            sessions.Remove(s);
            old.Conn = c;
            c.Session = old;
            oldConn?.Close();
            return 0;
        }

        /// <summary>
        /// Reads an AFP request from its first byte. Past end, the data of a DSI Write.
        /// </summary>
        private class Req
        {
            private readonly byte[] b;
            private readonly int end;
            internal int Pos;

            internal Req(byte[] b, int end)
            {
                this.b = b;
                this.end = end;
            }

            internal byte U8()
            {
                if (Pos >= end) throw new EndOfStreamException();
                return b[Pos++];
            }

            internal ushort U16() => (ushort)(U8() << 8 | U8());
            internal uint U32() => (uint)U16() << 16 | U16();
            internal long S64() => (long)((ulong)U32() << 32 | U32());

            internal byte[] Bytes(int n)
            {
                if (n < 0 || Pos + n > end) throw new EndOfStreamException();
                var ret = new byte[n];
                Buffer.BlockCopy(b, Pos, ret, 0, n);
                Pos += n;
                return ret;
            }

            internal byte[] Rest() => Bytes(end - Pos);
            internal byte[] Data() => b.Skip(end).ToArray();
            internal string Pstr(Encoding e) => e.GetString(Bytes(U8()));
            internal void Even() { if ((Pos & 1) != 0) Pos++; }

            /// <summary>
            /// A path type byte and a path: type 3 is UTF-8 with a text encoding hint and a two-byte
            /// length, the others a one-byte length in the Mac code page.
            /// </summary>
            internal string Path()
            {
                var type = U8();
                if (type != 3) return Pstr(MacEnc);
                U32();
                return Encoding.UTF8.GetString(Bytes(U16()));
            }
        }

        /// <summary>
        /// Writes big-endian reply data.
        /// </summary>
        private class Buf
        {
            private readonly MemoryStream ms = new MemoryStream();

            internal int Length => (int)ms.Length;
            internal void U8(byte v) => ms.WriteByte(v);
            internal void U16(int v) { U8((byte)(v >> 8)); U8((byte)v); }
            internal void U32(uint v) { U16((int)(v >> 16)); U16((int)v); }
            internal void U64(long v) { U32((uint)(v >> 32)); U32((uint)v); }
            internal void Bytes(byte[] v) => ms.Write(v, 0, v.Length);
            internal void Clear() => ms.SetLength(0);
            internal byte[] ToArray() => ms.ToArray();

            internal void Pstr(string s, Encoding e)
            {
                var v = e.GetBytes(s);
                U8(Convert.ToByte(v.Length));
                Bytes(v);
            }

            internal void Patch16(int at, int v)
            {
                var pos = ms.Position;
                ms.Position = at;
                U16(v);
                ms.Position = pos;
            }
        }
    }
}

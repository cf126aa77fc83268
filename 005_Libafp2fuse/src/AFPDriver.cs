/*
 * Keeps one AFP session to a file server and exposes it as path-based file and directory
 * operations. Connect probes the server over a short-lived DSI connection to choose the highest
 * AFP version it lists, then opens a persistent MyDSI3 connection and logs in with DHX2 or
 * DHCAST128. Every public path is combined with Root into an MPUt. Volumes are opened once and
 * kept in openedVolumes, and directory listings are cached for 30 seconds in cachedDirs, which a
 * background CacheUpdater can refill. File data goes through OpenedFork handles, a block cache
 * (RWCache) and a slot limiter (WLock). Disconnect and session loss clear forks, volumes and both
 * caches, because those hold server IDs that belong to the old session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using Oyster.Math;
using System.Runtime.CompilerServices;
using System.IO;

using Sharpbrake.Client;
using NLog;
using Oyster.Math;
using Libafp2fuse;
using Renci.SshNet.Security.Cryptography.Ciphers;
using Renci.SshNet.Security.Cryptography.Ciphers.Modes;

namespace Libafp2fuse
{
    /// <summary>
    /// Methods other than Connect and the With/property setters send through comm without a null
    /// check, so Connect must have succeeded first. Shared collections are guarded by locking the
    /// collection object itself.
    /// </summary>
    public class AFPDriver
    {
        private string _P = "";
        private string _U = "";
        private System.Net.IPEndPoint _Addr;
        private bool _Secure = false;
        private string _Root = "";
        private Action<Socket> _HTTPSConnect = null;

        /// <summary>
        /// Copied into the connection object during Connect, so a handler assigned after Connect
        /// does not reach the current connection.
        /// </summary>
        public Action<AFPReconnectStatus> OnAFPReconnectStatusNotify = null;

        /// <summary>
        /// Replaced by each Connect and set to null by Disconnect; Alive reports false while it is
        /// null.
        /// </summary>
        private MyDSI3 comm;
        private string afpVer;
        /// <summary>
        /// Numeric form of the chosen version (340 for "AFP3.4" down to 220 for "AFP2.2"), -1 until
        /// a version is chosen; IsVer compares against it.
        /// </summary>
        private int afpVerno = -1;
        private GetSrvrInfoPack srvrInfo;
        /// <summary>
        /// Starts at zero; DiffToAFP returns it as is, and TimezoneToAFP rounds it to whole hours
        /// for the date fields of FPSetFileParms.
        /// </summary>
        private TimeSpan tzDiff2AFP = TimeSpan.Zero;

        /// <summary>
        /// Path strings of directories that a thread is enumerating right now; a path present here
        /// makes PrecacheDirectory2 return null so the caller polls instead of sending a second
        /// enumeration.
        /// </summary>
        private SortedSet<string> precacheWaiters = new SortedSet<string>();

        /// <summary>
        /// Token from the last successful FPGetSessionToken; the next run of ReconnectAction passes
        /// it to FPDisconnectOldSession before fetching a new one.
        /// </summary>
        private byte[] SessionToken = null;
        /// <summary>
        /// Key is a directory path, value is the listing of its children. Entries expire after 30
        /// seconds, and edits are patched in or whole listings dropped by the Mark and Update
        /// helpers.
        /// </summary>
        protected SortedDictionary<MPUt, DirectoryCache> cachedDirs = new SortedDictionary<MPUt, DirectoryCache>();
        private readonly CacheUpdater cacheUp;
        /// <summary>
        /// Volume name to OpenedVol, filled lazily by OpenVol and emptied on Disconnect or session
        /// loss.
        /// </summary>
        private SortedDictionary<string, OpenedVol> openedVolumes = new SortedDictionary<string, OpenedVol>();
        /// <summary>
        /// Each fork returned by OpenFile stays here until Close; the list drives open-fork
        /// reporting, rename tracking, delete-on-close marking and GetAway.
        /// </summary>
        private List<OpenedFork> forks = new List<OpenedFork>();
        private readonly Sharpbrake.Client.AirbrakeNotifier airbrake;
        /// <summary>
        /// Created without a due time, so it does not fire until Connect calls Change; Disconnect
        /// stops it again.
        /// </summary>
        private readonly System.Threading.Timer timerKeepAlive;
        private static Logger Logger = LogManager.GetCurrentClassLogger();
        private static Logger RLogger = LogManager.GetLogger("RWCache");
        /// <summary>
        /// Starts with one slot, so only one FPReadExt or FPWriteExt is in flight at a time;
        /// WithNeedFast(true) allows five.
        /// </summary>
        private WLock LimitRw = new WLock(1);
        /// <summary>
        /// Data cache per file, keyed by RWCache.GetName, i.e. "volumeId:nodeId".
        /// </summary>
        private RWCache rwc = new RWCache();
        private RequestReorder reorderRequest = new RequestReorder();
        private object lockOpenFork = new object();
        /// <summary>
        /// Random 16-byte ID made once per driver instance and sent with every session-token
        /// request, so tokens fetched after a reconnect carry the same ID.
        /// </summary>
        private byte[] ReconSession = Guid.NewGuid().ToByteArray();

        private class ReportUtil
        {

            public static void Report(Logger ts, TransmitRes res)
            {
            }
            /// <summary>
            /// Throws through Fail when the packet is not a response or carries a nonzero error
            /// code; callers that need specific error codes use Report and test the code
            /// themselves.
            /// </summary>
            public static void ReportChecked(Logger ts, TransmitRes res)
            {
                Report(ts, res);
                if (!res.pack.IsResponse || res.pack.ErrorCode != 0)
                {
                    Fail(ts, res);
                }
            }

            /// <summary>
            /// Always throws, so code placed after a Fail call is never reached at run time.
            /// </summary>
            public static void Fail(Logger ts, TransmitRes res)
            {
                throw new DSIException(res.pack.ErrorCode, res.pack);
            }

        }


        /// <summary>
        /// When keepalive is false the timer is still created, with an empty callback, so Connect
        /// and Disconnect can call Change on it in both cases.
        /// </summary>
        public AFPDriver(Sharpbrake.Client.AirbrakeNotifier airbrake, bool keepalive = true)
        {
            this.airbrake = airbrake;
            this.cacheUp = new CacheUpdater(airbrake);
            this.timerKeepAlive = keepalive
				? new System.Threading.Timer(timerKeepAlive_Tick)
				: new System.Threading.Timer(Dummy);
        }

        public AFPDriver WithUrl(Uri uri)
        {
            // Splitting into at most two parts keeps colons inside the password, and unescaping
            // happens after the split: user info "u:a%3Ab" gives U = "u" and P = "a:b"; without a
            // colon P becomes "".
            var auth = uri.UserInfo.Split(new char[] { ':' }, 2);
            this.U = Uri.UnescapeDataString(auth[0]);
            this.P = auth.Length >= 2 ? Uri.UnescapeDataString(auth[1]) : "";
            // A literal IP host is used as is; otherwise the first address returned by DNS is
            // taken.
            var ip = IPAddress.None;
            if (!IPAddress.TryParse(uri.Host, out ip))
            {
                foreach (var ipe in Dns.GetHostAddresses(uri.Host))
                {
                    ip = ipe;
                    break;
                }
            }
            // Uri.Port is -1 when the URI has no explicit port and the scheme has no known
            // default, so 548 is used then.
            int p = uri.Port;
            if (p < 0)
            {
                p = 548;
            }
            this.Addr = new IPEndPoint(ip, p);
            // LocalPath is the unescaped path part of the URI; all later paths are combined with
            // it through MPUt.
            this.Root = uri.LocalPath;
            return this;
        }

        public AFPDriver WithAddr(IPEndPoint Addr)
        {
            this.Addr = Addr;
            return this;
        }

        public AFPDriver WithU(string U)
        {
            this.U = U;
            return this;
        }

        public AFPDriver WithP(string P)
        {
            this.P = P;
            return this;
        }

        public AFPDriver WithRoot(string Root)
        {
            this.Root = Root;
            return this;
        }

        /// <summary>
        /// SetMaxSeets shifts the available count by the difference, so the change also applies
        /// while slots are held.
        /// </summary>
        public AFPDriver WithNeedFast(bool f)
        {
            LimitRw.SetMaxSeets(f ? 5 : 1);
            return this;
        }

        public string P
        {
            get
            {
                return _P;
            }
            set
            {
                _P = value;
            }
        }

        public string U
        {
            get
            {
                return _U;
            }
            set
            {
                _U = value;
            }
        }

        public System.Net.IPEndPoint Addr
        {
            get
            {
                return _Addr;
            }
            set
            {
                _Addr = value;
            }
        }

        public bool Secure
        {
            get
            {
                return _Secure;
            }
            set
            {
                _Secure = value;
            }
        }

        public string Root
        {
            get
            {
                return _Root;
            }
            set
            {
                _Root = value;
            }
        }

        ///<summary>AFPDriver.Connectが成功してからAFPDriver.Disconnectしたときに確実に返す</summary>
        public bool Alive
        {
            get
            {
                return this.comm != null && this.comm.Alive;
            }
        }

        public Action<Socket> HTTPSConnect
        {
            get
            {
                return _HTTPSConnect;
            }
            set
            {
                _HTTPSConnect = value;
            }
        }

        /// <summary>
        /// Compares against the numeric version: after "AFP3.1" was chosen, IsVer(300) is true and
        /// IsVer(320) is false.
        /// </summary>
        public bool IsVer(int v)
        {
            return this.afpVerno >= v;
        }

        string kDHCAST128UAMStr
        {
            get
            {
                return "DHCAST128";
            }
        }
        string kDHX2UAMStr
        {
            get
            {
                return "DHX2";
            }
        }

        /// <summary>
        /// Disconnect runs first, and it disposes the RequestReorder, which is why a new one is
        /// created right after it.
        /// </summary>
        public void Connect()
        {
            Disconnect();
            this.reorderRequest = new RequestReorder();
            // comm also points at this probe connection while the block runs; it is disposed at
            // the end of the block and replaced by the persistent connection below.
            using (MyDSI3 dsi3 = this.comm = new MyDSI3(this.Addr, this.Secure, this.HTTPSConnect, this.airbrake))
            {
                var r = dsi3.TransmitForAuth(new DSIGetStatus());
                AFPDriver.ReportUtil.ReportChecked(Logger, r);
                this.srvrInfo = new GetSrvrInfoPack(r.br);
            }
            // The first match in order 3.4, 3.3, 3.2, 3.1, X03, 2.2 wins. If none is listed,
            // afpVer and afpVerno keep their previous values (null and -1 on a fresh driver).
            string m;
            if (this.srvrInfo.AFPVersionsList.Contains(m = "AFP3.4"))
            {
                this.afpVer = m;
                this.afpVerno = 340;
            }
            else if (this.srvrInfo.AFPVersionsList.Contains(m = "AFP3.3"))
            {
                this.afpVer = m;
                this.afpVerno = 330;
            }
            else if (this.srvrInfo.AFPVersionsList.Contains(m = "AFP3.2"))
            {
                this.afpVer = m;
                this.afpVerno = 320;
            }
            else if (this.srvrInfo.AFPVersionsList.Contains(m = "AFP3.1"))
            {
                this.afpVer = m;
                this.afpVerno = 310;
            }
            else if (this.srvrInfo.AFPVersionsList.Contains(m = "AFPX03"))
            {
                this.afpVer = m;
                this.afpVerno = 300;
            }
            else if (this.srvrInfo.AFPVersionsList.Contains(m = "AFP2.2"))
            {
                this.afpVer = m;
                this.afpVerno = 220;
            }
            // The persistent connection is set up with no timeout, internal reconnect, the
            // session-lost handler and the reconnect status callback before any login traffic.
            this.comm = new MyDSI3(this.Addr, this.Secure, this.HTTPSConnect, this.airbrake);
            this.comm.OnAFPReconnectStatusNotify = this.OnAFPReconnectStatusNotify;
            this.comm.SessionLost = ResetSessionOnSessionLost;
            this.comm.NoTimeout = true;
            this.comm.TryInternalReconnect = true;
            // Logs in on the auth channel: open the DSI session, authenticate with the UAMs from
            // the status reply, disconnect the previous session by token if one was saved, then
            // fetch a fresh token. Returns true only when an old session was disconnected.
            this.comm.ReconnectAction = () =>
            {
                {
                    var r2 = comm.TransmitForAuth(new DSIOpenSession());
                    AFPDriver.ReportUtil.ReportChecked(Logger, r2);
                }
                Auth(this.srvrInfo.UAMsList);

                // Stays false on the first login, because SessionToken is null then.
                bool s = false;
                if (SessionToken != null)
                {
                    s = DisconnectByTokenForAuthWithRetry(SessionToken);
                }
                // A failed token request gives null, so the next run of this action skips the
                // old-session disconnect.
                SessionToken = GetDisconnectTokenForAuth();
                if (SessionToken != null)
                {
                    Logger.Debug("AFP トークン取得");
                }
                return s;
            };
            // Clears a token left from an earlier Connect so the first login does not try to
            // disconnect an old session.
            this.SessionToken = null;
            // First login runs synchronously here, so any login failure propagates out of Connect.
            this.comm.ReconnectAction();
            // Normal Transmit calls are meant only after login, so this switch comes after the
            // login sequence.
            this.comm.SetNormalTransmitActive();
            this.cacheUp.Start(this);
            // First keepalive after 1 second, then every 60 seconds.
            this.timerKeepAlive.Change(1000, 1000 * 60);
        }


        public TimeSpan DiffToAFP
        {
            get
            {
                return this.tzDiff2AFP;
            }
        }
        /// <summary>
        /// Math.Round rounds half to even: a difference of 8.6 h gives 9 h, and one of 8.5 h gives
        /// 8 h.
        /// </summary>
        public TimeSpan TimezoneToAFP
        {
            get
            {
                return TimeSpan.FromHours(Math.Round(this.tzDiff2AFP.TotalHours));
            }
        }

        /// <summary>
        /// DHX2 is preferred when listed, then DHCAST128; with neither, NotSupportedException lists
        /// the offered UAMs. In both paths the server's -1068 reply to the last step becomes
        /// NoMoreSessionsException, 0 means logged in, and any other reply goes to Fail.
        /// </summary>
        private void Auth(List<string> UAMsList)
        {
            if (UAMsList.Contains(this.kDHX2UAMStr))
            {
                var r2 = comm.TransmitForAuth(new DSICommand().WithRequestPayload(new FPLogin_DHXv2_1().WithAFPVersion(afpVer).WithUserID(this.U)));
                AFPDriver.ReportUtil.Report(Logger, r2);
                // Only a response with -5001 continues to the next login step; a plain success
                // here is treated as a failure too.
                if (r2.pack.IsResponse && r2.pack.ErrorCode == -5001)
                {
                    var p2 = new DHXv2ReplyPack(r2.br);
                    // The server's reply supplies g, p and its public value Mb; UtDHXv2 chooses
                    // the private exponent and computes Ma from them.
                    var u2 = new UtDHXv2(p2.g, p2.p, p2.Mb);

                    // Second step: the continuation ID from the reply, our public value Ma, and
                    // our random nonce encrypted with the derived key.
                    var r3 = comm.TransmitForAuth(new DSICommand().WithRequestPayload(new FPLogin_DHXv2_2().WithContID(p2.Id).WithMa(u2.GetMa()).WithBody(u2.Compute())));
                    AFPDriver.ReportUtil.Report(Logger, r3);
                    if (r3.pack.IsResponse && r3.pack.ErrorCode == -5001)
                    {
                        var p3 = new DHXv2ContReplyPack(r3.br);
                        var u3 = new UtDHXv2Cont(u2, p3.Body);

                        // Third step: the continuation ID and the server nonce plus one followed
                        // by the password, encrypted with the same key.
                        var r4 = comm.TransmitForAuth(new DSICommand().WithRequestPayload(new FPLogin_DHXv2_3().WithContID(p3.Id)
                                                                       .WithBody(u3.Compute(P))));
                        AFPDriver.ReportUtil.Report(Logger, r4);
                        if (r4.pack.IsResponse && r4.pack.ErrorCode == -1068)
                        {
                            throw new NoMoreSessionsException();
                        }
                        else if (r4.pack.IsResponse && r4.pack.ErrorCode == 0)
                        {
                        }
                        else
                        { // なにかまずいことになってる
                            AFPDriver.ReportUtil.Fail(Logger, r4);
                        }
                    }
                    else
                    { // なにかまずいことになってる
                        AFPDriver.ReportUtil.Fail(Logger, r3);
                    }
                }
                else
                { // なにかまずいことになってる
                    AFPDriver.ReportUtil.Fail(Logger, r2);
                }
            }
            else if (UAMsList.Contains(this.kDHCAST128UAMStr))
            {
                // DHCAST128 uses the fixed g and p from DHXUt, so Ma can be sent in the first
                // request.
                var u2 = new UtDHCAST128();
                var r2 = comm.TransmitForAuth(new DSICommand().WithRequestPayload(new FPLogin_DHX().WithAFPVersion(afpVer).WithUserID(this.U).WithMa(u2.GetMa())));
                AFPDriver.ReportUtil.Report(Logger, r2);
                if (r2.pack.IsResponse && r2.pack.ErrorCode == -5001)
                {
                    var p2 = new DHXReplyPack(r2.br);
                    // Decrypts the 32-byte nonce block from the reply with the shared key and
                    // checks that Mb is 16 bytes.
                    var u3 = new UtDHCAST128Cont(u2, p2.Mb, p2.nonce_ss);

                    // Second and last step: the server nonce plus one followed by the password,
                    // encrypted.
                    var r3 = comm.TransmitForAuth(new DSICommand().WithRequestPayload(new FPLogin_DHX_2().WithContID(p2.Id).WithNonce1Passwd(u3.Compute(P))));
                    AFPDriver.ReportUtil.Report(Logger, r3);
                    if (r3.pack.IsResponse && r3.pack.ErrorCode == -1068)
                    {
                        throw new NoMoreSessionsException();
                    }
                    else if (r3.pack.IsResponse && r3.pack.ErrorCode == 0)
                    {
                    }
                    else
                    { // なにかまずいことになってる
                        AFPDriver.ReportUtil.Fail(Logger, r3);
                    }
                }
                else
                { // なにかまずいことになってる
                    AFPDriver.ReportUtil.Fail(Logger, r2);
                }
            }
            else
            {
                throw new NotSupportedException("NotSupported UAMs: " + string.Join(",", UAMsList.ToArray()));
            }
        }

        /// <summary>
        /// Opens, or finds already open, the volume named by prefix combined with Root, without
        /// touching any directory.
        /// </summary>
        public void RunOpenVol(string prefix)
        {
            var mfp = new MPUt(Root).Combine(prefix);
            this.OpenVol(mfp.VolName);
        }

        /// <summary>
        /// Stops the timer before tearing down comm, so a tick does not use a connection that is
        /// being disposed.
        /// </summary>
        public void Disconnect()
        {
            // Logout is sent only on a live connection and without waiting for a reply.
            this.timerKeepAlive.Change(Timeout.Infinite, Timeout.Infinite);
            if (this.comm != null)
            {
                if (this.comm.Alive)
                {
                    this.comm.SendNoResponse(new DSICommand().WithRequestPayload(new FPLogout()));
                }
                // The local state cleared below holds fork, volume and directory IDs that are
                // valid only inside the closed session.
                this.comm.Dispose();
                this.comm = null;
            }
            lock (forks)
            {
                forks.Clear();
            }
            lock (this.openedVolumes)
            {
                this.openedVolumes.Clear();
            }
            lock (cachedDirs)
            {
                this.cachedDirs.Clear();
            }
            this.cacheUp.Stop();
            this.rwc.Clear();
            // The next Connect creates a new RequestReorder, since this one has exited its thread.
            this.reorderRequest.Dispose();
        }
        /// <summary>
        /// Set as the connection's session-lost handler. Unlike Disconnect it keeps comm and the
        /// keepalive timer and only drops state tied to the lost session.
        /// </summary>
        private void ResetSessionOnSessionLost()
        {
            Logger.Info("セッション回復に失敗しました。キャッシュを破棄します。");
            lock (this.forks)
            {
                this.forks.Clear();
            }
            lock (this.openedVolumes)
            {
                this.openedVolumes.Clear();
            }
            lock (this.cachedDirs)
            {
                this.cachedDirs.Clear();
            }
            // Restarts the updater thread so background refreshes continue on the new session.
            this.cacheUp.Restart();
            this.rwc.Clear();
        }


        /// <summary>
        /// Runs Disconnect during garbage collection, which also logs out if the connection is
        /// still alive.
        /// </summary>
        ~AFPDriver()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Builds an entry from the path shape alone (root, volume or file), with no server
        /// request.
        /// </summary>
        public Ent1 CreateTemporaryEntry(string fp)
        {
            var testPath = new MPUt(Root).Combine(fp);
            if (testPath.IsRoot)
            {
                return new RootEnt();
            }
            else if (testPath.IsVol)
            {
                return new VolEnt().WithName(testPath.VolName);
            }
            else
            {
                return new FileEnt().WithMacfp(testPath);
            }
        }

        /// <summary>指定ファイルの情報をサーバから取得</summary>
        public Ent1 QueryObj(string fp)
        {
            // Walks every prefix of the combined path from the root down. A volume step opens the
            // volume and lists its root, an intermediate directory must appear in the previous
            // listing or DirectoryNotFoundException is thrown, and the last step is looked up in
            // the cached listing of its parent.
            var steps = new MPUt(Root).Combine(fp).GetEveryPath();
            Ent1 me = new RootEnt();
            List<Ent1> list = null;
            for (int i = 0; i < steps.Length; i++)
            {
                // For a path such as Vol/a/b the steps are expected to be the root, Vol, Vol/a and
                // Vol/a/b, each checked against the listing fetched in the previous iteration.
                var testPath = steps[i];
                var isLast = i + 1 == steps.Length;
                if (!testPath.IsRoot)
                {
                    if (testPath.IsVol)
                    {
                        if (isLast)
                        {
                            var vol = OpenVol(testPath.VolName);
                            // A volume as the last step returns a VolEnt with the Parms stored on
                            // the OpenedVol.
                            me = new VolEnt().WithName(testPath.VolName).WithParms(vol.Parms);
                        }
                        list = PrecacheDirectory(testPath);        // 上位はキャッシュを用いる
                    }
                    else
                    {
                        if (isLast)
                        {
                            // The parent was listed in the previous iteration, so this lookup
                            // reads the cache only; an absent name means FileNotFoundException.
                            me = QueryCachedDirectory(testPath);
                            if (me == null)
                            {
                                throw new System.IO.FileNotFoundException();
                            }
                        }
                        else
                        {
                            if (list.FindIndex((entry) => entry.Macfp.Equals(testPath)) < 0)
                            {
                                throw new System.IO.DirectoryNotFoundException();
                            }
                            list = PrecacheDirectory(testPath);        // 上位はキャッシュを用いる
                        }
                    }
                }
            }
            return me;
        }

        /// <summary>ボリューム一覧を取得</summary>
        public List<VolEnt> QueryVols()
        {
            // The server parameters are parsed in the AFP 3 layout when IsVer(300) holds, and each
            // volume name is converted with GetWin.
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPGetSrvrParms()));
            AFPDriver.ReportUtil.Report(Logger, res);
            var v = new GetSrvrParmsPack(res.br, IsVer(300));
            var list = new List<VolEnt>();
            foreach (var vol in v.Volumes)
            {
                list.Add(new VolEnt().WithName(vol.VolName.GetWin()));
            }
            return list;
        }

        /// <summary>
        /// Controls two things: whether invalidated directories are refetched in the background,
        /// and (through NeedToUpdateLocalDirectoryCache) whether create, delete and move patch
        /// cached listings locally.
        /// </summary>
        public bool UseCacheUpdater
        {
            get;
            set;
        }

        /// <summary>
        /// Drops the cached listing so the next query refetches it; with the updater on, the
        /// refetch is queued right away. A null parent is ignored.
        /// </summary>
        protected void UpdateCachedDirectory(MPUt directory)
        {
            if (directory == null)
                return;
            lock (cachedDirs)
            {
                this.cachedDirs.Remove(directory);
            }
            if (this.UseCacheUpdater)
            {
                this.cacheUp.QueueUpdate(directory);
            }
        }

        /// <summary>
        /// Removes the listing for macfp and the listings of every path below it, then removes
        /// macfp's own entry from the parent's listing. Deleting Vol/a drops the keys Vol/a and
        /// Vol/a/x and the entry a in the listing of Vol.
        /// </summary>
        protected void DeleteCachedDirectory(MPUt macfp)
        {
            lock (cachedDirs)
            {
                foreach (var testPath in cachedDirs.Keys.Where((testPath) => testPath.Equals(macfp) || testPath.IsChildOf(macfp)).ToList())
                {
                    cachedDirs.Remove(testPath);
                }
                DirectoryCache parentList;
                if (this.cachedDirs.TryGetValue(macfp.Parent, out parentList))
                {
                    parentList.RemoveAll((entry) => entry.Macfp.Equals(macfp));
                }
            }
        }

        /// <summary>
        /// Reads the cache only: null when the parent was never listed or does not contain the
        /// name. Expiry is not checked here.
        /// </summary>
        protected Ent1 QueryCachedDirectory(MPUt macfp)
        {
            DirectoryCache list = null;
            lock (this.cachedDirs)
            {
                this.cachedDirs.TryGetValue(macfp.Parent, out list);
            }
            if (list != null)
            {
                foreach (var entry in list)
                {
                    if (entry.Macfp.Equals(macfp))
                    {
                        return entry;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A null result means another thread is fetching the same directory; polling every 50 ms
        /// either finds its stored listing or, if that thread failed, claims the fetch itself.
        /// Exceptions from the fetch propagate out of the loop.
        /// </summary>
        private List<Ent1> PrecacheDirectory(MPUt macfp)
        {
            while (true)
            {
                var list = PrecacheDirectory2(macfp);
                if (list != null)
                {
                    return list;
                }
                Thread.Sleep(50);
            }
        }





        /// <summary>
        /// Returns an unexpired cached listing directly. Otherwise it claims the path in
        /// precacheWaiters (null if already claimed), lists the directory in pages, sorts the
        /// entries, stores them and releases the claim in finally, so a failed fetch does not block
        /// later callers.
        /// </summary>
        private List<Ent1> PrecacheDirectory2(MPUt macfp)
        {
            if (macfp == null)
            {
                throw new NullReferenceException();
            }
            else if (macfp.IsRoot)
            {
                throw new InvalidOperationException();
            }

            lock (this.cachedDirs)
            {
                DirectoryCache list2;
                // On a hit the caller receives the cached DirectoryCache object itself, so changes
                // made to it by the caller show up in the cache.
                if (cachedDirs.TryGetValue(macfp, out list2) && !list2.Expired)
                {
                    return list2;
                }
            }
            var testPath = macfp.ToString();
            var precache = false;
            lock (this.precacheWaiters)
            {
                precache = this.precacheWaiters.Add(testPath);
            }
            if (!precache) return null;
            try
            {
                // The request targets the last path component by name relative to its parent
                // directory, which is opened here and closed in the inner finally.
                var vol = OpenVol(macfp.VolName);
                var odr = OpenDir(vol, macfp.DirName);
                try
                {
                    var startIndex = 1;
                    var list = new List<Ent1>();
                    while (true)
                    {
                        var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPEnumerateExt2()
                            .WithVolumeID(vol.VolID)
                            .WithDirectoryID(odr.DirID)
                            .WithDirectoryBitmap(AfpDirectoryBitmap.Attributes | AfpDirectoryBitmap.CreationDate | AfpDirectoryBitmap.ModificationDate | AfpDirectoryBitmap.UnicodeName)
                            .WithFileBitmap(
                                AfpFileBitmap.Attributes |
                                AfpFileBitmap.CreationDate |
                                AfpFileBitmap.ModificationDate |
                                AfpFileBitmap.FinderInfo |
                                AfpFileBitmap.NodeID |
                                AfpFileBitmap.ExtDataForkLength |
                                AfpFileBitmap.ExtResourceForkLength |
                                AfpFileBitmap.UnicodeName)
                            .WithStartIndex(startIndex)
                            .WithReqCount(1000)
                            .WithMaxReplySize(100000)
                            .WithPathType(AfpPathType.kFPUTF8Name)
                            .WithPath(MacStr.FrmWin(macfp.FileName))));

                        AFPDriver.ReportUtil.Report(Logger, res);

                        if (res.pack.ErrorCode == -5018)
                        { // EOF
                            break;
                        }
                        else if (res.pack.ErrorCode == -5025)
                        { // no directory
                            throw new System.IO.DirectoryNotFoundException();
                        }
                        else if (res.pack.ErrorCode != 0)
                        {
                            AFPDriver.ReportUtil.Fail(Logger, res);
                        }

                        var v2 = new EnumeratePack(res.br, true);
                        // The start index is 1-based and advances by the count the server
                        // returned: a first page of 1000 entries makes the next request start at
                        // 1001.
                        startIndex += v2.ActualCount;
                        foreach (var q in v2.Ents)
                        {
                            if (q.IsDirectory)
                            {
                                list.Add(new DirEnt()
                                    .WithMacfp(macfp.Combine(q.UTF8Name.GetWin()))
                                    .WithParms(q));
                            }
                            else
                            {
                                list.Add(new FileEnt()
                                    .WithMacfp(macfp.Combine(q.UTF8Name.GetWin()))
                                    .WithParms(q));
                            }
                        }
                    }
                    // false sorts before true, so directories come before files, and each group is
                    // ordered by path.
                    list.Sort((x, y) =>
                              {
                                  bool f1 = x is FileEnt, f2 = y is FileEnt;
                                  if (f1 != f2)
                                  {
                                      return f1.CompareTo(f2);
                                  }
                                  return x.Macfp.CompareTo(y.Macfp);
                              });
                    AddOrReplaceDirectoryCache(macfp, list);
                    return list;
                }
                finally
                {
                    this.CloseDir(odr);
                }
            }
            finally
            {
                lock (this.precacheWaiters)
                {
                    this.precacheWaiters.Remove(testPath);
                }
            }
        }

        /// <summary>
        /// Wraps the entries in a new DirectoryCache, whose 30-second expiry starts now, and
        /// replaces any existing listing for the path. A null path is ignored.
        /// </summary>
        protected void AddOrReplaceDirectoryCache(MPUt macfp, IEnumerable<Ent1> entries)
        {
            if (macfp == null)
            {
                return;
            }

            var newList = new DirectoryCache(entries);

            lock (this.cachedDirs)
            {
                this.cachedDirs[macfp] = newList;
            }
        }

        private bool NeedToUpdateLocalDirectoryCache
        {
            get
            {
                return UseCacheUpdater;
            }
        }
        /// <summary>
        /// Adds the new directory to the parent's cached listing, if the parent was listed, unless
        /// an entry with that path is already there.
        /// </summary>
        private void MarkAddedNewDir(MPUt macfp)
        {
            lock (this.cachedDirs)
            {
                this.cachedDirs.TryGetValue(macfp.Parent, out var list);
                if (list != null)
                { // 一度照会されていたら
                    if (list.FindIndex((p) => p.Macfp.Equals(macfp)) < 0)
                    {
                        list.Add(new DirEnt()
                            .WithMacfp(macfp)
                            .WithParms(new FileParameters(MacStr.FrmMac(macfp.FileName), false)));
                    }
                }
            }
        }
        private void MarkDeleted(MPUt macfp)
        {
            lock (this.cachedDirs)
            {
                this.cachedDirs.TryGetValue(macfp.Parent, out var list);
                if (list != null)
                { // 一度照会されていたら
                    list.RemoveAll((p) => p.Macfp.Equals(macfp));
                }
            }
        }
        /// <summary>
        /// Takes the entry out of the source parent's listing and, only when the destination parent
        /// is also cached, drops any entry already at pathTo and re-adds the same object with its
        /// path changed. With no cached destination listing the entry simply leaves the source
        /// listing.
        /// </summary>
        private void MarkMoved(MPUt pathFrm, MPUt pathTo)
        {
            lock (this.cachedDirs)
            {
                this.cachedDirs.TryGetValue(pathFrm.Parent, out var listFrm);
                if (listFrm != null)
                { // 一度照会されていたら
                    var i = listFrm.FindIndex((p) => p.Macfp.Equals(pathFrm));
                    if (0 <= i)
                    {
                        var ent = listFrm[i];
                        listFrm.RemoveAt(i);
                        this.cachedDirs.TryGetValue(pathTo.Parent, out var listTo);
                        if (listTo != null)
                        {
                            listTo.RemoveAll((p) => p.Macfp.Equals(pathTo));
                            ent.Macfp = pathTo;
                            listTo.Add(ent);
                        }
                    }
                }
            }
        }

        /// <summary>指定ディレクトリの下層ファイルを照会</summary>
        public List<Ent1> QueryEnts(IContainerEnt containerEntry)
        {
            // The container must implement ICachePathProvider; its CachePath is listed through the
            // same cache as QueryObj.
            var cpathP = containerEntry as ICachePathProvider;
            if (cpathP == null)
            {
                throw new ArgumentException();
            }
            return this.PrecacheDirectory(cpathP.CachePath);
        }

        /// <summary>
        /// Returns the stored OpenedVol when the volume was opened before; otherwise sends
        /// FPOpenVol asking for ID and name. -5019 becomes DriveNotFoundException and any other
        /// nonzero code goes to Fail.
        /// </summary>
        private OpenedVol OpenVol(string volName)
        {
            OpenedVol vol;
            lock (this.openedVolumes)
            {
                if (this.openedVolumes.TryGetValue(volName, out vol))
                {
                    return vol;
                }
            }
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPOpenVol()
                .WithVolumeName(MacStr.FrmWin(volName))
                .WithIsAFPv3(IsVer(300))
                .WithBitmap(AfpVolumeBitmap.kFPVolIDBit | AfpVolumeBitmap.kFPVolNameBit)));
            AFPDriver.ReportUtil.Report(Logger, res);
            if (res.pack.ErrorCode == 0)
            {
                var v = new OpenVolPack(res.br);
                lock (this.openedVolumes)
                {
                    // Only the name and volume ID from the reply are kept; Parms stays unset here.
                    return this.openedVolumes[volName] = new OpenedVol(volName, v.Ent.VolID.Value);
                }
            }
            else if (res.pack.ErrorCode == -5019)
            {
                throw new System.IO.DriveNotFoundException();
            }
            AFPDriver.ReportUtil.Fail(Logger, res);
            throw new InvalidOperationException();
        }

        /// <summary>
        /// IDs below 3 are not closed, which covers the root ID 2 that OpenDir returns without a
        /// request. The close result is only reported.
        /// </summary>
        private void CloseDir(OpenedDir dir)
        {
            if (dir.DirID < 3)
            {
                return;
            }
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPCloseDir().WithVolumeID(dir.vol.VolID).WithDirectoryID(dir.DirID)));
            AFPDriver.ReportUtil.Report(Logger, res);
        }

        /// <summary>
        /// An empty directory name maps to the volume root, ID 2, with no request. Otherwise the
        /// full directory path is opened relative to the root; -5019 gives DriveNotFoundException
        /// and -5018 DirectoryNotFoundException.
        /// </summary>
        private OpenedDir OpenDir(OpenedVol vol, string dirName)
        {
            if (string.IsNullOrEmpty(dirName))
            {
                return new OpenedDir("", vol, 2);
            }
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPOpenDir()
                .WithVolumeID(vol.VolID)
                .WithDirectoryID(2)
                .WithPath(MacStr.FrmWin(dirName))
                .WithPathType(AfpPathType.kFPUTF8Name)));
            AFPDriver.ReportUtil.Report(Logger, res);
            if (res.pack.ErrorCode == 0)
            {
                var p = new OpenDirPack(res.br);
                return new OpenedDir(dirName, vol, p.DirectoryID);
            }
            else if (res.pack.ErrorCode == -5019)
            {
                throw new System.IO.DriveNotFoundException();
            }
            else if (res.pack.ErrorCode == -5018)
            {
                throw new System.IO.DirectoryNotFoundException();
            }
            AFPDriver.ReportUtil.Fail(Logger, res);
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Builds the fork record with the requested access and deny flags. A server fork is opened
        /// now only when Read or Write is requested; Read, Write, SetLength and LockFile call
        /// Reopen before use. The fork is listed in forks either way.
        /// </summary>
        public OpenedFork OpenFile(FileEnt fe, bool Read, bool Write, bool DenyRead, bool DenyWrite)
        {
            var vol = OpenVol(fe.Macfp.VolName);
            var fork = new OpenedFork(fe, 65535, vol.VolID, null)
            {
                Macfp = fe.Macfp,
                DenyRead = DenyRead,
                DenyWrite = DenyWrite,
                Read = Read,
                Write = Write
            };
            TestMode(fork);
            if (Read || Write)
            {
                Reopen(fork);
            }
            lock (forks)
            {
                forks.Add(fork);
            }
            return fork;
        }

        private void TestMode(OpenedFork yourf)
        {
        }

        /// <summary>
        /// Two forks on the same path conflict when one denies an access the other uses. For
        /// example, an existing fork with DenyWrite against a new Write open throws
        /// DenyConflictException; a request with neither Read nor Write never throws.
        /// </summary>
        private void TestMode(MPUt macfp, bool Read, bool Write, bool DenyRead, bool DenyWrite)
        {
            lock (forks)
            {
                foreach (var f in forks)
                {
                    if (f.Macfp.Equals(macfp))
                    {
                        if ((f.DenyRead && Read) || (f.DenyWrite && Write) || (f.Read && DenyRead) || (f.Write && DenyWrite))
                        {
                            if (Read || Write)
                            {
                                throw new DenyConflictException();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the data fork by name inside its parent directory with the combined access bits,
        /// maps the server's error codes to exceptions, and stores the fork ID, parameters and
        /// length on the fork. The parent directory is closed in finally.
        /// </summary>
        public OpenedFork OpenFile2(OpenedFork fork, bool Read, bool Write, bool DenyRead, bool DenyWrite)
        {
            var macfp = fork.Macfp;
            var vol = OpenVol(macfp.VolName);
            var odr = OpenDir(vol, macfp.DirName);
            try
            {
                var mode = (Read ? AfpAccessMode.Read : 0)
                    | (Write ? AfpAccessMode.Write : 0)
                    | (DenyRead ? AfpAccessMode.DenyRead : 0)
                    | (DenyWrite ? AfpAccessMode.DenyWrite : 0);
                var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPOpenFork()
                    .WithVolumeID(vol.VolID)
                    .WithDirectoryID(odr.DirID)
                    .WithBitmap(AfpFileBitmap.NodeID | AfpFileBitmap.ExtDataForkLength)
                    .WithAccessMode(mode)
                    .WithPathType(AfpPathType.kFPUTF8Name)
                    .WithPath(MacStr.FrmWin(macfp.FileName))
                    .WithOpenDataFork()));
                AFPDriver.ReportUtil.Report(Logger, res);
                if (res.pack.ErrorCode == -5018)
                {
                    throw new System.IO.FileNotFoundException();
                }
                else if (res.pack.ErrorCode == -5006)
                {
                    throw new DenyConflictException();
                }
                else if (res.pack.ErrorCode == -5010)
                {
                    throw new FileBusyException();
                }
                else if (res.pack.ErrorCode == -5031)
                {
                    throw new NotWritableException();
                }
                else if (res.pack.ErrorCode == -5000)
                {
                    throw new UnauthorizedAccessException();
                }
                else if (res.pack.ErrorCode != 0)
                {
                    AFPDriver.ReportUtil.Fail(Logger, res);
                }
                var p = new OpenForkPack(res.br);
                fork.ForkId = p.Fork;
                fork.Parms = p.Parms;
                fork.DatLen = Convert.ToInt64(p.Parms.AnyDataForkSize);
                var name = rwc.GetName(vol.VolID, fork.Parms.NodeID);
                // SetLength trims the cached blocks of this file to the size the server reports,
                // dropping data past a shrunk end; it does nothing if the file has no cache entry.
                rwc.SetLength(name, fork.DatLen);
                return fork;
            }
            finally
            {
                this.CloseDir(odr);
            }
        }

        /// <summary>
        /// The create flag byte is 128 when Hard is set, otherwise 0. After a successful create the
        /// parent listing is invalidated and the file is opened with the requested modes; the
        /// directory is closed after the open returns.
        /// </summary>
        public OpenedFork CreateFile(FileEnt fe, bool Hard, bool Read, bool Write, bool DenyRead, bool DenyWrite)
        {
            var vol = OpenVol(fe.Macfp.VolName);
            var odr = OpenDir(vol, fe.Macfp.DirName);
            try
            {
                var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPCreateFile()
                    .WithFlag((byte)(Hard ? 128 : 0))
                    .WithVolumeID(vol.VolID)
                    .WithDirectoryID(odr.DirID)
                    .WithPathType(AfpPathType.kFPUTF8Name)
                    .WithPath(MacStr.FrmWin(fe.Macfp.FileName))));
                AFPDriver.ReportUtil.Report(Logger, res);
                if (res.pack.ErrorCode == -5006)
                {
                    throw new DenyConflictException();
                }
                else if (res.pack.ErrorCode == -5010)
                {
                    throw new FileBusyException();
                }
                else if (res.pack.ErrorCode == -5017)
                {
                    throw new ObjectExistsException();
                }
                else if (res.pack.ErrorCode == -5031)
                {
                    throw new NotWritableException();
                }
                else if (res.pack.ErrorCode == -5008)
                {
                    throw new DiskFullException();
                }
                else if (res.pack.ErrorCode != 0)
                {
                    AFPDriver.ReportUtil.Fail(Logger, res);
                }
                UpdateCachedDirectory(fe.Macfp.Parent);
                return OpenFile(fe, Read, Write, DenyRead, DenyWrite);
            }
            finally
            {
                this.CloseDir(odr);
            }
        }

        /// <summary>
        /// Soft create treats -5017 as a normal outcome, an existing file, so the same call serves
        /// open-existing and create-new, and CreatedNew records which one happened.
        /// </summary>
        public OpenedFork OpenOrCreateFile(FileEnt fe, bool Append, bool Read, bool Write, bool DenyRead, bool DenyWrite)
        {
            var vol = OpenVol(fe.Macfp.VolName);
            var odr = OpenDir(vol, fe.Macfp.DirName);
            try
            {
                var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPCreateFile()
                    .WithSoftCreate()
                    .WithVolumeID(vol.VolID)
                    .WithDirectoryID(odr.DirID)
                    .WithPathType(AfpPathType.kFPUTF8Name)
                    .WithPath(MacStr.FrmWin(fe.Macfp.FileName))));
                AFPDriver.ReportUtil.Report(Logger, res);
                if (res.pack.ErrorCode == -5006)
                {
                    throw new DenyConflictException();
                }
                else if (res.pack.ErrorCode == -5010)
                {
                    throw new FileBusyException();
                }
                else if (res.pack.ErrorCode == -5031)
                {
                    throw new NotWritableException();
                }
                else if (res.pack.ErrorCode != 0 && res.pack.ErrorCode != -5017)
                {
                    AFPDriver.ReportUtil.Fail(Logger, res);
                }
                UpdateCachedDirectory(fe.Macfp.Parent);
                var fork = OpenFile(fe, Read, Write, DenyRead, DenyWrite);
                fork.Append = Append;
                fork.CreatedNew = res.pack.ErrorCode != -5017;
                return fork;
            }
            finally
            {
                this.CloseDir(odr);
            }
        }

        public void Close(OpenedFork fork)
        {
            Close(fork, 0);
        }

        /// <summary>
        /// Closes the server fork if one is open and removes the fork from the list. A fork marked
        /// for delete-on-close is deleted here; a failure is reported and logged but not thrown.
        /// Finally the block cache is trimmed to the ten most recently used files.
        /// </summary>
        private void Close(OpenedFork fork, int eId)
        {
            if (fork.IsOpened)
            {
                var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPCloseFork().WithFork(fork.ForkId)));
                AFPDriver.ReportUtil.Report(Logger, res);
            }
            lock (forks)
            {
                forks.Remove(fork);
            }
            if (fork.DOC)
            {
                try
                {
                    DeleteFile(fork.Macfp);
                }
                catch (Exception e)
                {
                    this.airbrake.Notify(e);
                    Logger.Error("DeleteOnCloseに失敗しました。\"{0}\"", fork.Macfp.Disp);
                }
            }
            rwc.Optimize();
        }

        private void Dummy(object obj)
        {
        }

        /// <summary>
        /// For each opened volume it asks to open, read-only, a file in the root named by a fresh
        /// GUID, so the request targets a name not expected to exist. The reply is only reported,
        /// and any exception, including one from a torn-down connection, is logged at debug level
        /// and swallowed.
        /// </summary>
        private void timerKeepAlive_Tick(object state)
        {
            OpenedVol[] vols;
            lock (openedVolumes)
            {
                vols = openedVolumes.Values.ToArray();
            }
            try
            {
                foreach (var vol in vols)
                {
                    var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPOpenFork()
                        .WithVolumeID(vol.VolID)
                        .WithDirectoryID(2)
                        .WithBitmap(AfpFileBitmap.NodeID | AfpFileBitmap.ExtDataForkLength)
                        .WithAccessMode(AfpAccessMode.Read)
                        .WithPathType(AfpPathType.kFPUTF8Name)
                        .WithPath(MacStr.FrmWin(Guid.NewGuid().ToString("N")))
                        .WithOpenDataFork()));
                    AFPDriver.ReportUtil.Report(Logger, res);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e, "DoKeepAlive でエラーが発生しました。");
            }
        }

        /// <summary>
        /// Append forks read nothing. The request is clamped to 0..4 MiB (64 blocks of 64 KiB). A
        /// cache hit copies from a single block and returns at once; otherwise the aligned range is
        /// fetched from the server, stored, and copied from the cache.
        /// </summary>
        public uint Read(OpenedFork fork, byte[] buffer, int readBytes, long offset, int buffoffset)
        {
            if (fork.Append)
            {
                return 0;
            }
            Reopen(fork);
            readBytes = Math.Max(0, Math.Min(rwc.RetainedBytes, readBytes));
            var name = rwc.GetName(fork.VolId, fork.Parms.NodeID);
            // Returns -1 when the file or the block at offset is not cached; 0 means the offset is
            // at or past the known end and is returned as end of file.
            var total = rwc.ReadData(name, buffer, readBytes, offset, buffoffset);
            if (0 <= total)
            {
                return Convert.ToUInt32(total);
            }
            total = 0;
            // For 10000 bytes at offset 70000 the plan is one chunk starting at 65536 with 1048576
            // bytes, i.e. blocks 1 through 16.
            foreach (var plan in rwc.GetPlan(readBytes, offset))
            {
                // Waits without a time limit for a slot; the slot is released in finally even when
                // Transmit throws.
                LimitRw.AcquireWriterLock(-1);
                TransmitRes res;
                try
                {
                    res = comm.Transmit(new DSICommand().WithRequestPayload(new FPReadExt()
                        .WithOffset(plan.offset)
                        .WithOForkRefNum(fork.ForkId)
                        .WithReqCount(plan.readBytes)));
                }
                finally
                {
                    LimitRw.ReleaseWriterLock();
                }
                AFPDriver.ReportUtil.Report(Logger, res);
                var isEOF = false;
                // -5019 becomes ParamErrException and -5000 UnauthorizedAccessException; -5009 is
                // kept as end of file so the partial data is still stored and the loop stops.
                if (res.pack.ErrorCode != 0)
                {
                    if (res.pack.ErrorCode == -5019)
                    {
                        throw new ParamErrException();
                    }
                    else if (res.pack.ErrorCode != -5009)
                    {
                        if (res.pack.ErrorCode == -5000)
                        {
                            throw new UnauthorizedAccessException();
                        }
                        AFPDriver.ReportUtil.Fail(Logger, res);
                    }
                    isEOF = true;
                }
                var bin = res.pack.Payload;
                // GetSync returns the file's lock object, or a shared one when the file is not
                // cached yet.
                lock (rwc.GetSync(name))
                {
                    // Store keeps the data only when the reply filled whole blocks or hit end of
                    // file; ReadData then copies what is now cached at the current offset.
                    rwc.Store(name, plan, bin, bin.Length, isEOF);
                    if (0 < readBytes)
                    {
                        var got = rwc.ReadData(name, buffer, readBytes, offset, buffoffset);
                        if (0 < got)
                        {
                            total += got;
                            buffoffset += got;
                            offset += got;
                            readBytes -= got;
                        }
                    }
                }
                if (isEOF)
                {
                    break;
                }
            }
            return Convert.ToUInt32(total);
        }

        /// <summary>
        /// Reopen and the write run inside one slot. Append mode writes at the server's end of file
        /// with offset 0; otherwise it writes at the absolute offset. The returned count is
        /// writeBytes as passed in, not a value from the reply.
        /// </summary>
        public uint Write(OpenedFork fork, byte[] buffer, int writeBytes, long offset)
        {
            LimitRw.AcquireWriterLock(-1);
            TransmitRes res;
            try
            {
                Reopen(fork);
                if (fork.Append)
                {
                    res = comm.Transmit(new DSIWrite().WithRequestPayload(new FPWriteExt()
                        .WithSeekEnd()
                        .WithOForkRefNum(fork.ForkId)
                        .WithOffset(0)
                        .WithReqCount(writeBytes)
                        .WithForkData(buffer)));
                }
                else
                {
                    res = comm.Transmit(new DSIWrite().WithRequestPayload(new FPWriteExt()
                        .WithSeekSet()
                        .WithOForkRefNum(fork.ForkId)
                        .WithOffset(offset)
                        .WithReqCount(writeBytes)
                        .WithForkData(buffer)));
                }
            }
            finally
            {
                LimitRw.ReleaseWriterLock();
            }
            // -5000 and -5031 both become NotWritableException, and -5019 ParamErrException;
            // ReportChecked then throws for any other failure.
            if (res.pack.ErrorCode == -5000)
            {
                throw new NotWritableException();
            }
            else if (res.pack.ErrorCode == -5031)
            {
                throw new NotWritableException();
            }
            else if (res.pack.ErrorCode == -5019)
            {
                throw new ParamErrException();
            }
            AFPDriver.ReportUtil.ReportChecked(Logger, res);
            var name = rwc.GetName(fork.VolId, fork.Parms.NodeID);
            lock (rwc.GetSync(name))
            {
                // The written bytes are mirrored into the block cache so later reads at this range
                // need no server request.
                rwc.WriteData(name, buffer, writeBytes, offset, 0);
            }
            // Updates the file's size in the cached parent listing instead of dropping the
            // listing. Writing 100 bytes at offset 5000 of a 4000-byte cached file records 5100;
            // DataForkSize is cleared and ExtDataForkSize carries the new length.
            lock (this.cachedDirs)
            {
                DirectoryCache list;
                if (this.cachedDirs.TryGetValue(fork.Macfp.Parent, out list))
                {
                    lock (list)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            var fe = list[i] as FileEnt;
                            if (fe != null && fe.Macfp.Equals(fork.Macfp))
                            {
                                fe.Parms.DataForkSize = null;
                                fe.Parms.ExtDataForkSize = (ulong)rwc.GetLen(name);
                                break;
                            }
                        }
                    }
                }
            }
            return Convert.ToUInt32(writeBytes);
        }

        /// <summary>
        /// Sets the extended data fork length on the server, trims the block cache to the new
        /// length, and invalidates the parent listing so the new size is fetched again.
        /// </summary>
        public void SetLength(OpenedFork fork, long pos)
        {
            Reopen(fork);
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPSetForkParms()
                .WithOForkRefNum(fork.ForkId)
                .WithExtDataForkLen(Convert.ToUInt64(pos))));
            AFPDriver.ReportUtil.ReportChecked(Logger, res);
            var name = rwc.GetName(fork.VolId, fork.Parms.NodeID);
            rwc.SetLength(name, pos);
            UpdateCachedDirectory(fork.Macfp.Parent);
        }

        /// <summary>
        /// Locking the fork makes concurrent first uses open the server fork only once.
        /// </summary>
        private void Reopen(OpenedFork fork)
        {
            lock (fork)
            {
                if (fork.IsOpened)
                {
                    return;
                }
                OpenFile2(fork, fork.Read, fork.Write, fork.DenyRead, fork.DenyWrite);
            }
        }

        /// <summary>
        /// The root and volumes cannot be created, so both throw UnauthorizedAccessException. The
        /// new directory is created by name inside its opened parent, -5017 becomes
        /// ObjectExistsException and -5031 NotWritableException, and the parent listing is then
        /// patched and invalidated.
        /// </summary>
        public void CreateDirectory(string fp)
        {
            var macfp = new MPUt(Root).Combine(fp);
            if (macfp.IsRoot)
            {
                throw new UnauthorizedAccessException();
            }
            else if (macfp.IsVol)
            {
                throw new UnauthorizedAccessException();
            }
            var vol = OpenVol(macfp.VolName);
            var odr = OpenDir(vol, macfp.DirName);
            try
            {
                var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPCreateDir()
                    .WithVolumeID(vol.VolID)
                    .WithDirectoryID(odr.DirID)
                    .WithPath(MacStr.FrmWin(macfp.FileName))
                    .WithPathType(AfpPathType.kFPUTF8Name)));
                AFPDriver.ReportUtil.Report(Logger, res);
                if (res.pack.ErrorCode == -5017)
                {
                    throw new ObjectExistsException();
                }
                else if (res.pack.ErrorCode == -5031)
                {
                    throw new NotWritableException();
                }
                else if (res.pack.ErrorCode != 0)
                {
                    AFPDriver.ReportUtil.Fail(Logger, res);
                }
                if (NeedToUpdateLocalDirectoryCache)
                {
                    MarkAddedNewDir(macfp);
                }
                UpdateCachedDirectory(macfp.Parent);
            }
            finally
            {
                this.CloseDir(odr);
            }
        }

        /// <summary>
        /// Deleting the root or a volume throws UnauthorizedAccessException. After a successful
        /// delete the listings of the directory and everything below it are dropped, along with its
        /// entry in the parent listing.
        /// </summary>
        public void DeleteDirectory(string fp)
        {
            var macfp = new MPUt(Root).Combine(fp);
            if (macfp.IsRoot)
            {
                throw new UnauthorizedAccessException();
            }
            else if (macfp.IsVol)
            {
                throw new UnauthorizedAccessException();
            }
            var vol = OpenVol(macfp.VolName);
            var odr = OpenDir(vol, macfp.DirName);
            try
            {
                var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPDelete()
                    .WithVolumeID(vol.VolID)
                    .WithDirectoryID(odr.DirID)
                    .WithPath(MacStr.FrmWin(macfp.FileName))
                    .WithPathType(AfpPathType.kFPUTF8Name)));
                AFPDriver.ReportUtil.Report(Logger, res);
                if (res.pack.ErrorCode == -5007)
                {
                    throw new DirNotEmptyException();
                }
                else if (res.pack.ErrorCode == -5010)
                {
                    throw new FileBusyException();
                }
                else if (res.pack.ErrorCode == -5031)
                {
                    throw new NotWritableException();
                }
                else if (res.pack.ErrorCode != 0)
                {
                    AFPDriver.ReportUtil.Fail(Logger, res);
                }
                DeleteCachedDirectory(macfp);
            }
            finally
            {
                this.CloseDir(odr);
            }
        }

        public void DeleteFile(string fp)
        {
            var macfp = new MPUt(Root).Combine(fp);
            DeleteFile(macfp);
        }

        /// <summary>
        /// A busy file (-5010) is not an error here: each open fork on the path is marked
        /// delete-on-close and Close removes the file later. The cached entry is removed in that
        /// case too.
        /// </summary>
        private void DeleteFile(MPUt macfp)
        {
            if (macfp.IsRoot)
            {
                throw new UnauthorizedAccessException();
            }
            else if (macfp.IsVol)
            {
                throw new UnauthorizedAccessException();
            }
            var vol = OpenVol(macfp.VolName);
            var odr = OpenDir(vol, macfp.DirName);
            try
            {
                var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPDelete()
                    .WithVolumeID(vol.VolID)
                    .WithDirectoryID(odr.DirID)
                    .WithPath(MacStr.FrmWin(macfp.FileName))
                    .WithPathType(AfpPathType.kFPUTF8Name)));
                AFPDriver.ReportUtil.Report(Logger, res);
                if (res.pack.ErrorCode == -5007)
                {
                    throw new DirNotEmptyException();
                }
                else if (res.pack.ErrorCode == -5031)
                {
                    throw new NotWritableException();
                }
                else if (res.pack.ErrorCode == -5010)
                {
                    lock (forks)
                    {
                        foreach (var fork in forks)
                        {
                            if (fork.Macfp.Equals(macfp))
                            {
                                fork.DOC = true;
                            }
                        }
                    }
                }
                else if (res.pack.ErrorCode != 0)
                {
                    AFPDriver.ReportUtil.Fail(Logger, res);
                }
                if (NeedToUpdateLocalDirectoryCache)
                {
                    MarkDeleted(macfp);
                }
                DeleteCachedDirectory(macfp);
            }
            finally
            {
                this.CloseDir(odr);
            }
        }

        /// <summary>
        /// The full path inside the volume is sent relative to root ID 2, so no directory is
        /// opened. Only mtime and ctime are sent; when neither is given the bitmap stays 0 and no
        /// request is made.
        /// </summary>
        public void SetFileTime(string fp, DateTime? ctime, DateTime? atime, DateTime? mtime)
        {
            var macfp = new MPUt(Root).Combine(fp);
            if (macfp.IsRoot)
            {
                throw new UnauthorizedAccessException();
            }
            else if (macfp.IsVol)
            {
                throw new UnauthorizedAccessException();
            }
            var vol = OpenVol(macfp.VolName);
            var parms = new FPSetFileParms()
                .WithVolumeID(vol.VolID)
                .WithDirectoryID(2)
                .WithPath(MacStr.FrmWin(macfp.MacLocalPath))
                .WithPathType(AfpPathType.kFPUTF8Name);
            if (mtime.HasValue)
            {
                parms.WithModDate(mtime.Value, TimezoneToAFP);
            }
            if (ctime.HasValue)
            {
                parms.WithCreateDate(ctime.Value, TimezoneToAFP);
            }
            if (parms.Bitmap != 0)
            {
                var res = comm.Transmit(new DSICommand().WithRequestPayload(parms));
                AFPDriver.ReportUtil.Report(Logger, res);
                if (res.pack.ErrorCode == -5007)
                {
                    throw new DirNotEmptyException();
                }
                else if (res.pack.ErrorCode == -5010)
                {
                    throw new FileBusyException();
                }
                else if (res.pack.ErrorCode != 0)
                {
                    AFPDriver.ReportUtil.Fail(Logger, res);
                }
                UpdateCachedDirectory(macfp.Parent);
            }
        }

        private AfpPathType MaxPathType
        {
            get
            {
                return AfpPathType.kFPUTF8Name;
            }
        }

        /// <summary>
        /// Both paths must be below the root and in the same volume, otherwise
        /// UnauthorizedAccessException. DirectoryCacheUtil resolves each path to a parent directory
        /// ID and a last name; a rename is used within one directory and FPMoveAndRename across
        /// directories.
        /// </summary>
        public void MoveFile(string fp1, string fp2, bool replace)
        {
            var pathFrm = new MPUt(Root).Combine(fp1);
            if (pathFrm.IsRoot)
            {
                throw new UnauthorizedAccessException();
            }
            else if (pathFrm.IsVol)
            {
                throw new UnauthorizedAccessException();
            }
            var pathTo = new MPUt(Root).Combine(fp2);
            if (pathTo.IsRoot)
            {
                throw new UnauthorizedAccessException();
            }
            else if (pathTo.IsVol)
            {
                throw new UnauthorizedAccessException();
            }
            if (pathFrm.VolName != pathTo.VolName)
            {
                throw new UnauthorizedAccessException();
            }
            var vol = OpenVol(pathFrm.VolName);
            using (var dcu = new DirectoryCacheUtil(comm, MaxPathType, airbrake))
            {
                var src = dcu.ResolveFile(vol, pathFrm);
                var dst = dcu.ResolveFile2(vol, pathTo, true);
                if (src.VolumeID == dst.VolumeID)
                {
                    // With replace set, the destination is deleted first and the result of that
                    // delete is only reported, so a missing destination does not stop the move.
                    if (replace)
                    {
                        var res1 = comm.Transmit(new DSICommand().WithRequestPayload(new FPDelete()
                            .WithVolumeID(dst.VolumeID)
                            .WithDirectoryID(dst.DirectoryID)
                            .WithPathType(dst.PathType)
                            .WithPath(MacStr.FrmWin(dst.LastName))));
                        AFPDriver.ReportUtil.Report(Logger, res1);
                        if (NeedToUpdateLocalDirectoryCache)
                        {
                            MarkDeleted(pathTo);
                        }
                    }
                    if (src.DirectoryID == dst.DirectoryID)
                    {
                        var res2 = comm.Transmit(new DSICommand().WithRequestPayload(new FPRename()
                            .WithVolumeID(src.VolumeID)
                            .WithDirectoryID(src.DirectoryID)
                            .WithPathType(src.PathType)
                            .WithPath(MacStr.FrmWin(src.LastName))
                            .WithNewType(dst.PathType)
                            .WithNewPath(MacStr.FrmWin(dst.LastName))));
                        AFPDriver.ReportUtil.Report(Logger, res2);
                        if (res2.pack.ErrorCode == -5017)
                        {
                            throw new ObjectExistsException();
                        }
                        else if (res2.pack.ErrorCode == -5031)
                        {
                            throw new NotWritableException();
                        }
                        else if (res2.pack.ErrorCode != 0)
                        {
                            AFPDriver.ReportUtil.Fail(Logger, res2);
                        }
                        if (NeedToUpdateLocalDirectoryCache)
                        {
                            MarkMoved(pathFrm, pathTo);
                        }
                    }
                    else
                    {
                        // The destination directory is given by ID with an empty path, and the new
                        // name travels in NewName.
                        var res3 = comm.Transmit(new DSICommand().WithRequestPayload(new FPMoveAndRename()
                            .WithVolumeID(src.VolumeID)
                            .WithSourceDirectoryID(src.DirectoryID)
                            .WithDestDirectoryID(dst.DirectoryID)
                            .WithSourcePathType(src.PathType)
                            .WithSourcePath(MacStr.FrmWin(src.LastName))
                            .WithDestPathType(dst.PathType)
                            .WithDestPath(MacStr.FrmWin(""))
                            .WithNewType(dst.PathType)
                            .WithNewName(MacStr.FrmWin(dst.LastName))));
                        AFPDriver.ReportUtil.Report(Logger, res3);
                        if (res3.pack.ErrorCode == -5017)
                        {
                            throw new ObjectExistsException();
                        }
                        else if (res3.pack.ErrorCode == -5031)
                        {
                            throw new NotWritableException();
                        }
                        else if (res3.pack.ErrorCode != 0)
                        {
                            AFPDriver.ReportUtil.Fail(Logger, res3);
                        }
                        if (NeedToUpdateLocalDirectoryCache)
                        {
                            MarkMoved(pathFrm, pathTo);
                        }
                    }
                    // Open forks on the old path are repointed to the new one so later deny
                    // checks, delete-on-close and GetAway match them.
                    lock (forks)
                    {
                        foreach (var fork in forks)
                        {
                            if (fork.Macfp.Equals(pathFrm))
                            {
                                fork.Macfp = pathTo;
                            }
                        }
                    }
                }
            }
            // Both parent listings are invalidated after the move, including when the Mark helpers
            // already patched them.
            UpdateCachedDirectory(pathFrm.Parent);
            UpdateCachedDirectory(pathTo.Parent);
        }

        /// <summary>
        /// The flag byte is 0 when iflock is true and 1 when it is false. -5013 becomes
        /// LockErrException and -5031 NotWritableException.
        /// </summary>
        public void LockFile(OpenedFork fork, long offset, long length, bool iflock)
        {
            Reopen(fork);
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPByteRangeLockExt()
                .WithOForkRefNum(fork.ForkId)
                .WithFlags((byte)(iflock ? 0 : 1))
                .WithOffset(offset)
                .WithLength(length)));
            AFPDriver.ReportUtil.Report(Logger, res);
            if (res.pack.ErrorCode == -5013)
            {
                throw new LockErrException();
            }
            else if (res.pack.ErrorCode == -5031)
            {
                throw new NotWritableException();
            }
            else if (res.pack.ErrorCode != 0)
            {
                AFPDriver.ReportUtil.Fail(Logger, res);
            }
        }

        /// <summary>
        /// The timestamp is whole seconds from 2000-01-01 to local now, cast to int; the result of
        /// the request is only reported.
        /// </summary>
        public void LoginWithTimeAndID(byte[] ID, bool isReconn)
        {
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPGetSessionToken()
                .WithType(isReconn ? FPGetSessionTokenType.kReconnWithTimeAndID : FPGetSessionTokenType.kLoginWithTimeAndID)
                .WithID(ID)
                .WithTimeStamp((int)DateTime.Now.Subtract(new DateTime(2000, 1, 1)).TotalSeconds)));
            AFPDriver.ReportUtil.Report(Logger, res);
        }

        /// <summary>
        /// Requests a token on the normal channel; any nonzero error code gives null.
        /// </summary>
        public byte[] GetDisconnectToken()
        {
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPGetSessionToken()
                .WithType(FPGetSessionTokenType.kLoginWithTimeAndID)
                .WithID(ReconSession)));
            AFPDriver.ReportUtil.Report(Logger, res);
            if (res.pack.ErrorCode == 0)
            {
                return new GetSessionTokenPack(res.br).Token;
            }
            return null;
        }

        /// <summary>
        /// Same request as GetDisconnectToken but sent through the auth channel, because
        /// ReconnectAction runs it before normal transmission is active.
        /// </summary>
        private byte[] GetDisconnectTokenForAuth()
        {
            var res = comm.TransmitForAuth(new DSICommand().WithRequestPayload(new FPGetSessionToken()
                .WithType(FPGetSessionTokenType.kLoginWithTimeAndID)
                .WithID(ReconSession)));
            AFPDriver.ReportUtil.Report(Logger, res);
            if (res.pack.ErrorCode == 0)
            {
                return new GetSessionTokenPack(res.br).Token;
            }
            return null;
        }

        public void DisconnectByToken(byte[] token)
        {
            if (token == null)
            {
                return;
            }
            var res = comm.Transmit(new DSICommand().WithRequestPayload(new FPDisconnectOldSession().WithToken(token)));
            AFPDriver.ReportUtil.Report(Logger, res);
        }

        /// <summary>
        /// At most four attempts: -5014 waits 2 seconds and retries, 0 returns true, and any other
        /// code stops at once. A null token returns false without a request.
        /// </summary>
        private bool DisconnectByTokenForAuthWithRetry(byte[] token)
        {
            if (token != null)
            {
                for (int retry = 1; retry < 5; retry++)
                {
                    Logger.Debug("AFP トークン再生");
                    var res = comm.TransmitForAuth(new DSICommand().WithRequestPayload(new FPDisconnectOldSession().WithToken(token)));
                    AFPDriver.ReportUtil.Report(Logger, res);
                    if (res.pack.ErrorCode == 0)
                    {
                        Logger.Debug("AFP トークン再生、成功。");
                        return true;
                    }
                    else if (res.pack.ErrorCode == -5014)
                    {
                        Logger.Debug("AFP トークン再生、失敗。再試行します。");
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        Logger.Debug("AFP トークン再生、失敗。再試行しません。");
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each line holds the display path, fork ID and access letters separated by tabs; a fork
        /// opened for read and write that denies writes gives "...\t7\tRWxW".
        /// </summary>
        public List<string> GetOpenedForks()
        {
            var list = new List<string>();
            lock (forks)
            {
                foreach (var fork in forks)
                {
                    list.Add(fork.Macfp.Disp + "\t" + fork.ForkId.ToString() + "\t"
                        + (fork.Read ? "R" : "")
                        + (fork.Write ? "W" : "")
                        + (fork.DenyRead ? "xR" : "")
                        + (fork.DenyWrite ? "xW" : ""));
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the volume of Root itself. The reply is parsed without an error check, and a field
        /// missing from it yields 0.
        /// </summary>
        public VolStat QueryVolStat()
        {
            var vol = OpenVol(new MPUt(Root).VolName);
            var p = new GetVolParmsPack(comm.Transmit(new DSICommand().WithRequestPayload(new FPGetVolParms()
                .WithVolumeID(vol.VolID)
                .WithBitmap(AfpVolumeBitmap.kFPVolExtBytesFreeBit | AfpVolumeBitmap.kFPVolExtBytesTotalBit))).br);
            return new VolStat()
            {
                BytesFree = p.Ent.VolExtBytesFree.GetValueOrDefault(),
                BytesTotal = p.Ent.VolExtBytesTotal.GetValueOrDefault()
            };
        }

        /// <summary>
        /// Collects matching forks under the lock first, because Close removes forks from the same
        /// list under that lock.
        /// </summary>
        public void GetAway(FileEnt fe)
        {
            var list = new List<OpenedFork>();
            lock (forks)
            {
                foreach (var fork in forks)
                {
                    if (fork.Macfp.Equals(fe.Macfp))
                    {
                        list.Add(fork);
                    }
                }
            }
            foreach (var fork in list)
            {
                Close(fork);
            }
        }

        public void Flush(OpenedFork fork)
        {
        }

        /// <summary>
        /// Helpers for the login math with IntX. IntX works on little-endian digits while the wire
        /// uses big-endian bytes, so values are reversed on the way in and out.
        /// </summary>
        class DHXUt
        {
            /// <summary>
            /// Fixed generator 7 used by the DHCAST128 exchange.
            /// </summary>
            public static IntX g
            {
                get
                {
                    return 7;
                }
            }
            /// <summary>
            /// Fixed 16-byte modulus given big-endian and reversed by B2L before conversion.
            /// </summary>
            public static IntX p
            {
                get
                {
                    return new IntX(DigitConverter.FromBytes(B2L(new byte[] { 186, 40, 115, 223, 176, 96, 87, 212, 63, 32, 36, 116, 76, 238, 231, 91 })), false);
                }
            }
            /// <summary>
            /// B2L and L2B are the same byte reversal; the two names only mark the direction of the
            /// conversion.
            /// </summary>
            public static byte[] B2L(byte[] bin)
            {
                var ret = (byte[])bin.Clone();
                Array.Reverse(ret);
                return ret;
            }
            public static byte[] L2B(byte[] bin)
            {
                var ret = (byte[])bin.Clone();
                Array.Reverse(ret);
                return ret;
            }
            /// <summary>
            /// Trace.Assert rejects negative values, since only non-negative numbers are exchanged.
            /// </summary>
            public static byte[] GetBytesLE(IntX val)
            {
                uint[] digits;
                bool negative;
                val.GetInternalState(out digits, out negative);
                Trace.Assert(!negative);
                return DigitConverter.ToBytes(digits);
            }
            public static byte[] GetBytesBE(IntX val)
            {
                return L2B(GetBytesLE(val));
            }
            public static IntX GetIntXfrmLE(byte[] bin)
            {
                return new IntX(DigitConverter.FromBytes(bin), false);
            }
            public static IntX GetIntXfrmBE(byte[] bin)
            {
                return GetIntXfrmLE(B2L(bin));
            }
            /// <summary>
            /// Square-and-multiply: 7^5 mod 11 goes e=5 odd (result 7, b 5), e=2 even (b 3), e=1
            /// odd (result 10, b 9), giving 10, which matches 16807 mod 11.
            /// </summary>
            public static IntX PowerMod(IntX b, IntX e, IntX m)
            {
                IntX result = 1;
                while (e > 0)
                {
                    if (e % 2 == 1)
                    {
                        result = result * b % m;
                    }
                    e >>= 1;
                    b = b * b % m;
                }
                return result;
            }
            /// <summary>
            /// cb bytes from the system random generator read little-endian as a non-negative
            /// number.
            /// </summary>
            public static IntX RandX(int cb)
            {
                var bin = new byte[cb];
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(bin);
                }
                return new IntX(DigitConverter.FromBytes(bin), false);
            }
            /// <summary>
            /// Copies cx bytes starting at index x; a source that is too short throws
            /// IndexOutOfRangeException.
            /// </summary>
            public static byte[] Cut(byte[] bin, int x, int cx)
            {
                var ret = new byte[cx];
                for (int i = 0; i < cx; i++)
                {
                    ret[i] = bin[x + i];
                }
                return ret;
            }
            /// <summary>
            /// Used as the CBC IV when decrypting data from the server; C2SIV below is used when
            /// encrypting data sent to the server.
            /// </summary>
            public static byte[] S2CIV
            {
                get
                {
                    return new byte[] { 67, 74, 97, 108, 98, 101, 114, 116 };
                }
            }
            public static byte[] C2SIV
            {
                get
                {
                    return new byte[] { 76, 87, 97, 108, 108, 97, 99, 101 };
                }
            }
        }

        /// <summary>
        /// Decrypts the server's second reply with the MD5-derived key and splits the 32 bytes into
        /// our nonce and the server nonce. Compute builds a 272-byte block, the 16-byte server
        /// nonce plus one and then up to 256 password bytes with zero padding, and encrypts it.
        /// </summary>
        class UtDHXv2Cont
        {
            public UtDHXv2 dhx1;
            public IntX Nonce1;
            public IntX ServerNonce;
            public UtDHXv2Cont(UtDHXv2 dhx1, byte[] body)
            {
                this.dhx1 = dhx1;
                body = new CastCipher(dhx1.GetK(), new CbcCipherMode(DHXUt.S2CIV), null).Decrypt(body);
                this.Nonce1 = DHXUt.GetIntXfrmBE(DHXUt.Cut(body, 0, 16));
                this.ServerNonce = DHXUt.GetIntXfrmBE(DHXUt.Cut(body, 16, 16));
            }
            public byte[] Compute(string passwd)
            {
                return Compute(Encoding.UTF8.GetBytes(passwd));
            }
            public byte[] Compute(byte[] passwd)
            {
                var cipher = new CastCipher(dhx1.GetK(), new CbcCipherMode(DHXUt.C2SIV), null);
                var bin = new byte[272];
                Buffer.BlockCopy(DHXUt.GetBytesBE(ServerNonce + 1), 0, bin, 0, 16);
                Buffer.BlockCopy(passwd, 0, bin, 16, Math.Min(256, passwd.Length));
                return cipher.Encrypt(bin);
            }
        }

        /// <summary>
        /// Ra (8 random bytes) and Nonce (16 random bytes) are drawn at construction. p and Mb must
        /// have equal byte lengths. Ma = g^Ra mod p, K = Mb^Ra mod p, and the cipher key is the MD5
        /// of K's big-endian bytes. Compute must produce exactly 16 encrypted bytes.
        /// </summary>
        class UtDHXv2
        {
            public uint g;
            public IntX p;
            public IntX Mb;
            public IntX Ma;
            public IntX Nonce = DHXUt.RandX(16);
            public IntX Ra = DHXUt.RandX(8);
            public UtDHXv2(uint g, byte[] pBytes, byte[] MbBytes)
            {
                if (pBytes.Length != MbBytes.Length)
                {
                    throw new ArgumentException();
                }
                this.g = g;
                this.p = DHXUt.GetIntXfrmBE(pBytes);
                this.Mb = DHXUt.GetIntXfrmBE(MbBytes);
                this.Ma = DHXUt.PowerMod(g, Ra, p);
            }
            public byte[] GetMa()
            {
                return DHXUt.GetBytesBE(Ma);
            }
            private IntX K
            {
                get
                {
                    return DHXUt.PowerMod(Mb, Ra, p);
                }
            }
            public byte[] GetK()
            {
                var bin = DHXUt.GetBytesBE(K);
                return MD5.Create().ComputeHash(bin);
            }
            public byte[] Compute()
            {
                var bin = new CastCipher(GetK(), new CbcCipherMode(DHXUt.C2SIV), null).Encrypt(DHXUt.GetBytesBE(Nonce));
                if (bin.Length != 16)
                {
                    throw new Exception("Client nonce length " + bin.Length.ToString() + " != 16");
                }
                return bin;
            }
        }

        /// <summary>
        /// Ra is 12 random bytes; Ma is recomputed from the fixed g and p on each read.
        /// </summary>
        class UtDHCAST128
        {
            public IntX Ma
            {
                get
                {
                    return DHXUt.PowerMod(DHXUt.g, Ra, DHXUt.p);
                }
            }
            public byte[] GetMa()
            {
                return DHXUt.GetBytesBE(Ma);
            }
            public IntX Ra = DHXUt.RandX(12);
        }

        /// <summary>
        /// Mb must be 16 bytes and the nonce block 32. Unlike DHX2, the cipher key is K's
        /// big-endian bytes without hashing. Compute builds an 80-byte block, the nonce plus one
        /// and then up to 64 password bytes, and encrypts it.
        /// </summary>
        class UtDHCAST128Cont
        {
            private UtDHCAST128 dhx1;
            private IntX Mb;
            public IntX Nonce;
            public IntX ServerSig;
            private IntX K
            {
                get
                {
                    return DHXUt.PowerMod(Mb, dhx1.Ra, DHXUt.p);
                }
            }
            private byte[] GetK()
            {
                return DHXUt.GetBytesBE(K);
            }
            public UtDHCAST128Cont(UtDHCAST128 dhx1, byte[] MbBytes, byte[] NonceServerSig)
            {
                if (MbBytes.Length != 16)
                {
                    throw new ArgumentException();
                }
                if (NonceServerSig.Length != 32)
                {
                    throw new ArgumentException();
                }
                this.dhx1 = dhx1;
                this.Mb = DHXUt.GetIntXfrmBE(MbBytes);
                var bin = new CastCipher(GetK(), new CbcCipherMode(DHXUt.S2CIV), null).Decrypt(NonceServerSig);
                this.Nonce = DHXUt.GetIntXfrmBE(DHXUt.Cut(bin, 0, 16));
                this.ServerSig = DHXUt.GetIntXfrmBE(DHXUt.Cut(bin, 16, 16));
            }
            public byte[] Compute(string passwd)
            {
                return Compute(Encoding.UTF8.GetBytes(passwd));
            }
            public byte[] Compute(byte[] passwd)
            {
                var bin = new byte[80];
                Buffer.BlockCopy(DHXUt.GetBytesBE(Nonce + 1), 0, bin, 0, 16);
                Buffer.BlockCopy(passwd, 0, bin, 16, Math.Min(passwd.Length, 64));
                return new CastCipher(GetK(), new CbcCipherMode(DHXUt.C2SIV), null).Encrypt(bin);
            }
        }

        /// <summary>
        /// Name and server ID of a volume opened in this session; the ID is invalid after the
        /// session ends.
        /// </summary>
        class OpenedVol
        {
            public string Name
            {
                get;
                set;
            }
            public ushort VolID
            {
                get;
                set;
            }
            public VolumeParameters Parms
            {
                get;
                set;
            }
            public OpenedVol(string name, ushort volID)
            {
                this.Name = name;
                this.VolID = volID;
            }
        }
        /// <summary>
        /// A directory ID inside an opened volume; ID 2 stands for the volume root and is never
        /// sent to FPCloseDir.
        /// </summary>
        class OpenedDir
        {
            public string DirName
            {
                get;
                set;
            }
            public uint DirID
            {
                get;
                set;
            }
            public OpenedVol vol
            {
                get;
                set;
            }
            public OpenedDir(string dirName, OpenedVol vol, uint dirID)
            {
                this.DirName = dirName;
                this.vol = vol;
                this.DirID = dirID;
            }
        }

        /// <summary>
        /// Counting slot limiter. A thread that finds no free slot queues an event, waits, and
        /// re-checks when signalled, so a woken waiter can still lose the slot to another thread
        /// and wait again. A wait that times out throws TimeoutException.
        /// </summary>
        class WLock
        {
            private int avail;
            private int maxSheets;
            private List<Ent> ents = new List<Ent>();
            class Ent
            {
                internal ManualResetEvent ev = new ManualResetEvent(false);
            }
            public WLock(int avail)
            {
                this.avail = this.maxSheets = avail;
            }
            internal void AcquireWriterLock(int to)
            {
                Ent ent = null;
                while (true)
                {
                    lock (ents)
                    {
                        if (0 < avail)
                        {
                            avail--;
                            return;
                        }
                        if (ent == null)
                        {
                            ents.Add(ent = new Ent());
                        }
                    }
                    if (ent.ev.WaitOne(to, false))
                    {
                        lock (ents)
                        {
                            ents.Remove(ent);
                        }
                        ent = null;
                    }
                    else
                    {
                        break;
                    }
                }
                throw new TimeoutException();
            }
            /// <summary>
            /// Returns a slot and signals the oldest queued waiter, which then competes for the
            /// slot.
            /// </summary>
            internal void ReleaseWriterLock()
            {
                lock (ents)
                {
                    avail++;
                    if (0 < ents.Count)
                    {
                        ents[0].ev.Set();
                    }
                }
            }
            /// <summary>
            /// Shifts the free count by the change: with one slot in use (avail 0), raising the
            /// maximum from 1 to 5 makes avail 4. Waiters already queued are woken only by the next
            /// release.
            /// </summary>
            internal void SetMaxSeets(int nv)
            {
                lock (ents)
                {
                    avail += nv - maxSheets;
                    this.maxSheets = nv;
                }
            }
        }
        /// <summary>
        /// Per-file cache of 64 KiB blocks, 64 per file (4 MiB), filled by Read and Write. Each
        /// file's node records maxSize, the known end of data, which limits cached reads.
        /// </summary>
        public class RWCache
        {

            /// <summary>
            /// Returns "volumeId:nodeId", e.g. "3:1234"; null when the node ID is unknown.
            /// </summary>
            public string GetName(ushort volId, uint? nodeId)
            {
                if (nodeId != null)
                {
                    return volId + ":" + nodeId.Value;
                }
                return null;
            }

            /// <summary>
            /// Copies from only one block and never past maxSize. With offset 70000, readBytes
            /// 100000 and maxSize 80000 it copies block 1 from position 4464 for min(61072, 100000,
            /// 10000) = 10000 bytes. An unknown maxSize of -1 yields 0.
            /// </summary>
            public int ReadData(string name, byte[] buffer, int readBytes, long offset, int buffoffset)
            {
                Node node;
                lock (dict)
                {
                    if (!dict.TryGetValue(name, out node))
                    {
                        return -1;
                    }
                }
                lock (node)
                {
                    var iBlk = (int)(offset / node.BlockSize);
                    var myBlk = node.Getblk(iBlk);
                    if (myBlk == null)
                    {
                        return -1;
                    }
                    var myPos = (int)(offset % node.BlockSize);
                    var myAvail = node.BlockSize - myPos;
                    var myLen = Math.Max(0, (int)Math.Min(Math.Min(myAvail, readBytes), node.maxSize - offset));
                    Buffer.BlockCopy(myBlk, myPos, buffer, buffoffset, myLen);
                    return myLen;
                }
            }

            public int BlockSize
            {
                get
                {
                    return 64 * 1024;
                }
            }
            public int NumBlocks
            {
                get
                {
                    return 64;
                }
            }
            public int RetainedBytes
            {
                get
                {
                    return BlockSize * NumBlocks;
                }
            }
            /// <summary>
            /// Returns one chunk covering the block-aligned range, at least 16 blocks long, or
            /// nothing when readBytes is 0 and offset is block-aligned, since then the start equals
            /// the aligned end.
            /// </summary>
            public ReadPlan[] GetPlan(int readBytes, long offset)
            {
                var iBlk = offset - (offset % BlockSize);
                var nBlk = offset + readBytes + BlockSize - 1;
                nBlk = nBlk - (nBlk % BlockSize);
                var pl = new List<ReadPlan>();
                while (iBlk < nBlk)
                {
                    var toRead = BlockSize;
                    while (toRead < 1024 * 64 * 16 || toRead < nBlk - iBlk)
                    {
                        toRead += BlockSize;
                    }
                    pl.Add(new ReadPlan()
                    {
                        offset = iBlk,
                        readBytes = toRead,
                        iBlk = (int)(iBlk / BlockSize),
                        nBlks = toRead / BlockSize
                    });
                    iBlk += toRead;
                }
                return pl.ToArray();
            }
            /// <summary>
            /// A non-EOF reply that is not a whole number of blocks is dropped, because its last
            /// block would be incomplete. With EOF, 100000 bytes at plan offset 65536 fill block 1
            /// fully and block 2 with 34464 bytes, and maxSize becomes 165536.
            /// </summary>
            public void Store(string name, ReadPlan plan, byte[] bin, int actualBytes, bool isEOFTrimming)
            {
                if (bin == null || bin.Length == 0)
                {
                    return;
                }
                Node node;
                lock (dict)
                {
                    if (!dict.TryGetValue(name, out node))
                    {
                        dict[name] = node = new Node(BlockSize, NumBlocks);
                    }
                }
                lock (node)
                {
                    if (isEOFTrimming || actualBytes % BlockSize == 0)
                    {
                        var remain = actualBytes;
                        for (int i = 0; 0 < remain && i < plan.nBlks; remain -= BlockSize, i++)
                        {
                            var x = node.Newblk(plan.iBlk + i);
                            Buffer.BlockCopy(bin, BlockSize * i, x, 0, Math.Min(BlockSize, remain));
                        }
                        node.TrySetMax(plan.offset + actualBytes, isEOFTrimming);
                    }
                }
            }
            /// <summary>
            /// A full-block piece gets a block even when uncached; a partial piece updates only a
            /// block already cached, since the rest of that block is unknown. 2000 bytes at offset
            /// 65000 become 536 bytes into block 0 and 1464 into block 1.
            /// </summary>
            public void WriteData(string name, byte[] buffer, int writeBytes, long offset, int buffoffset)
            {
                Node node;
                lock (dict)
                {
                    if (!dict.TryGetValue(name, out node))
                    {
                        dict[name] = node = new Node(BlockSize, NumBlocks);
                    }
                }
                lock (node)
                {
                    var newMax = offset + writeBytes;
                    while (0 < writeBytes)
                    {
                        var iBlk = (int)(offset / node.BlockSize);
                        var myPos = (int)(offset % node.BlockSize);
                        var myLen = Math.Min(node.BlockSize - myPos, writeBytes);
                        var myBlk = myLen == node.BlockSize ? node.Newblk(iBlk) : node.Getblk(iBlk);
                        if (myBlk != null)
                        {
                            Buffer.BlockCopy(buffer, buffoffset, myBlk, myPos, myLen);
                        }
                        buffoffset += myLen;
                        offset += myLen;
                        writeBytes -= myLen;
                    }
                    node.TrySetMax(newMax, false);

                }
            }
            public void Clear()
            {
                lock (dict)
                {
                    dict.Clear();
                }
            }
            /// <summary>
            /// Keeps the ten files used most recently and drops the rest.
            /// </summary>
            public void Optimize()
            {
                var del = new List<string>();
                lock (dict)
                {
                    foreach (var x in dict.OrderByDescending((q) => q.Value.LastUsed).Skip(10))
                    {
                        del.Add(x.Key);
                    }
                    foreach (var x in del)
                    {
                        dict.Remove(x);
                    }
                }
            }

            /// <summary>
            /// Sets maxSize exactly and drops blocks beyond it; a file without a cache entry is
            /// left alone.
            /// </summary>
            public void SetLength(string name, long maxBytes)
            {
                Node node;
                lock (dict)
                {
                    if (!dict.TryGetValue(name, out node))
                    {
                        return;
                    }
                }
                lock (node)
                {
                    node.TrySetMax(maxBytes, true);
                }
            }

            public object GetSync(string name)
            {
                lock (dict)
                {
                    Node node;
                    if (dict.TryGetValue(name, out node))
                    {
                        return node.Sync;
                    }
                }
                return unk;
            }

            /// <summary>
            /// Returns the node's maxSize (-1 if never set), or 0 when the file is not cached.
            /// </summary>
            public long GetLen(string name)
            {
                lock (dict)
                {
                    Node node;
                    if (dict.TryGetValue(name, out node))
                    {
                        return node.maxSize;
                    }
                }
                return 0;
            }

            SortedDictionary<string, Node> dict = new SortedDictionary<string, Node>();
            object unk = new object();
            /// <summary>
            /// Ring of NumBlocks slots: posBlks holds each slot's block index or -1, binBlks its
            /// data, and iPos the next slot to overwrite, which is the oldest one.
            /// </summary>
            class Node
            {
                public int BlockSize;
                public int NumBlocks;
                public DateTime LastUsed;
                int iPos;
                int[] posBlks;
                byte[][] binBlks;
                public long maxSize = -1;
                private object _Sync = new object();
                public Node(int BlockSize, int NumBlocks)
                {
                    this.BlockSize = BlockSize;
                    this.NumBlocks = NumBlocks;
                    posBlks = new int[NumBlocks];
                    binBlks = new byte[NumBlocks][];
                    for (int i = 0; i < NumBlocks; i++)
                    {
                        posBlks[i] = -1;
                    }
                }
                /// <summary>
                /// An already cached block is returned with its contents; otherwise the slot at
                /// iPos is reused and iPos advances.
                /// </summary>
                public byte[] Newblk(int iBlk)
                {
                    LastUsed = DateTime.Now;
                    var ret = this.Getblk(iBlk);
                    if (ret == null)
                    {
                        this.posBlks[iPos] = iBlk;
                        this.binBlks[iPos] = new byte[BlockSize];
                        ret = binBlks[iPos];
                        iPos = (iPos + 1) % NumBlocks;
                    }
                    return ret;
                }
                /// <summary>
                /// On a hit the found slot is swapped into the slot just before iPos, the newest
                /// position, so blocks that are read again are overwritten last. With iPos 0 that
                /// is slot 63.
                /// </summary>
                public byte[] Getblk(int iBlk)
                {
                    LastUsed = DateTime.Now;
                    for (int i = 0; i < NumBlocks; i++)
                    {
                        if (posBlks[i] == iBlk)
                        {
                            var ret = binBlks[i];
                            var newpos = (iPos - 1 + NumBlocks) % NumBlocks;
                            if (i != newpos)
                            {
                                {
                                    var t = posBlks[i];
                                    posBlks[i] = posBlks[newpos];
                                    posBlks[newpos] = t;

                                }
                                {
                                    var t = binBlks[i];
                                    binBlks[i] = binBlks[newpos];
                                    binBlks[newpos] = t;
                                }
                            }
                            return ret;
                        }
                    }
                    return null;
                }
                /// <summary>
                /// With EOF the size is set exactly and blocks from index ceil(newMax / BlockSize)
                /// on are dropped: newMax 100000 gives 2, so block 1 is kept and blocks 2 and up
                /// go. Otherwise the size can only grow.
                /// </summary>
                public void TrySetMax(long newMax, bool isEOFTrimming)
                {
                    if (isEOFTrimming)
                    {
                        this.maxSize = newMax;
                        var tmp = (int)((newMax + BlockSize - 1) / BlockSize);
                        for (int i = 0; i < this.NumBlocks; i++)
                        {
                            if (this.posBlks[i] >= tmp)
                            {
                                posBlks[i] = -1;
                                binBlks[i] = null;
                            }
                        }
                    }
                    else
                    {
                        this.maxSize = Math.Max(newMax, this.maxSize);
                    }
                }
                public object Sync
                {
                    get
                    {
                        return this._Sync;
                    }
                }
                /// <summary>
                /// Sums the lengths of the allocated blocks.
                /// </summary>
                public long GetUsingBytes()
                {
                    long used = 0;
                    foreach (var x in this.binBlks)
                    {
                        if (x != null)
                        {
                            used += x.Length;
                        }
                    }
                    return used;
                }
            }
        }
        /// <summary>
        /// offset is block-aligned and readBytes a multiple of the block size; iBlk and nBlks give
        /// the same range as block index and block count.
        /// </summary>
        public class ReadPlan
        {
            public int readBytes;
            public long offset;
            public int iBlk;
            public int nBlks;
        }
        /// <summary>
        /// Releases readers that wait in IWantToReadAt one at a time, lowest offset first, after a
        /// quiet period with no new request. Each released holder must dispose the returned object
        /// to lower the worker count.
        /// </summary>
        class RequestReorder : IDisposable
        {
            int workerCount;
            const int MAX_WORKERS = 5;
            const int TIMEOUT_NO_QUEUE = 1000;
            const int TIMEOUT_SHORT_WAIT_MORE_INCOMING_REQUEST = 100;
            const int TIMEOUT_LONG_WAIT_MORE_INCOMING_REQUEST = 250;
            List<Tuple<long, EventWaitHandle>> waits = new List<Tuple<long, EventWaitHandle>>();
            Thread thread;
            ManualResetEvent evExit = new ManualResetEvent(false);
            AutoResetEvent evNext = new AutoResetEvent(false);
            public RequestReorder()
            {
                this.thread = new Thread(this.ThreadProc);
                this.thread.Start();
            }
            /// <summary>
            /// Registers the offset, wakes the ordering thread, and blocks until this request is
            /// released or the reorderer shuts down.
            /// </summary>
            public IDisposable IWantToReadAt(long offset)
            {
                var ev = new ManualResetEvent(false);
                lock (waits)
                {
                    waits.Add(new Tuple<long, EventWaitHandle>(offset, ev));
                }
                evNext.Set();
                ev.WaitOne();
                return new NotifyDone() { reorder = this };
            }
            internal void Done()
            {
                lock (waits)
                {
                    workerCount--;
                }
            }
            /// <summary>
            /// A new request only resets the wait (250 ms when the queue has entries, 100 ms when
            /// empty); releases happen on timeout. A release is allowed while workerCount is 5 or
            /// less, so up to six holders can run. Exit releases every waiter and resets the count.
            /// </summary>
            void ThreadProc()
            {
                var evs = new WaitHandle[] { evExit, evNext };
                var to = TIMEOUT_NO_QUEUE;
                while (true)
                {
                    var i = WaitHandle.WaitAny(evs, to);
                    if (i == 0)
                    {
                        lock (waits)
                        {
                            foreach (var x in this.waits)
                            {
                                x.Item2.Set();
                            }
                            this.waits.Clear();
                            this.workerCount = 0;
                        }
                        break;
                    }
                    else if (i == 1)
                    {
                        lock (waits)
                        {
                            to = this.waits.Count == 0 ? TIMEOUT_SHORT_WAIT_MORE_INCOMING_REQUEST : TIMEOUT_LONG_WAIT_MORE_INCOMING_REQUEST;
                            continue;
                        }
                    }
                    else
                    {
                        lock (waits)
                        {
                            if (this.workerCount <= MAX_WORKERS)
                            {
                                // タイミングずれて割り込まれても居ないことにする
                                if (this.waits.Count != 0)
                                {
                                    this.waits.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                                    this.waits[0].Item2.Set();
                                    this.waits.RemoveAt(0);
                                    this.workerCount++;
                                    to = TIMEOUT_LONG_WAIT_MORE_INCOMING_REQUEST;
                                    continue;
                                }
                                else
                                {
                                    to = TIMEOUT_NO_QUEUE;
                                    continue;
                                }
                            }
                            else
                            {
                                to = TIMEOUT_LONG_WAIT_MORE_INCOMING_REQUEST;
                                continue;
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Signals exit and waits for the thread, which first releases any still-blocked
            /// callers.
            /// </summary>
            public void Dispose()
            {
                this.evExit.Set();
                this.thread.Join();
            }
            class NotifyDone : IDisposable
            {
                internal RequestReorder reorder;
                public void Dispose()
                {
                    this.reorder.Done();
                }
            }
        }

        /// <summary>
        /// Resolves a path inside a volume to a parent directory ID and last name, creating
        /// intermediate directories that do not exist. IDs it obtains are cached per instance by
        /// the '\0'-joined prefix and closed on Dispose, where DSIException failures are reported
        /// and skipped.
        /// </summary>
        class DirectoryCacheUtil : IDisposable
        {
            MyDSI3 comm;
            AfpPathType pathType;
            private readonly Sharpbrake.Client.AirbrakeNotifier airbrake;
            SortedDictionary<string, Dir> dirs = new SortedDictionary<string, Dir>();

            public DirectoryCacheUtil(MyDSI3 comm, AfpPathType pathType, Sharpbrake.Client.AirbrakeNotifier airbrake)
            {
                this.comm = comm;
                this.pathType = pathType;
                this.airbrake = airbrake;
            }
            public DCR ResolveFile(OpenedVol lvol, MPUt mfp)
            {
                return this.ResolveFile2(lvol, mfp, false);
            }
            /// <summary>
            /// For "a\0b\0f": key "a" is not cached, so "a" is created in root 2 as ID A and the
            /// key becomes "a\0b"; then "b" is created inside A as ID B. The result is DirectoryID
            /// B and LastName "f". parseParent does not change the walk.
            /// </summary>
            public DCR ResolveFile2(OpenedVol lvol, MPUt mfp, bool parseParent)
            {
                var pp = mfp.MacLocalPath.Split('\0');
                var m = new DCR();

                m.VolumeID = lvol.VolID;
                m.DirectoryID = 2;
                m.LastName = mfp.MacLocalPath;
                m.PathType = pathType;
                if (0 < pp.Length)
                {
                    string key = pp[0];
                    m.LastName = pp[pp.Length - 1];
                    for (int i = 0; i < pp.Length - 1; i++)
                    {
                        var p = pp[i];
                        // An empty component moves the key up one level by cutting it at its last
                        // separator.
                        if (p == "")
                        {
                            var j = key.LastIndexOf('\0');
                            key = (j < 0) ? string.Empty : key.Substring(0, j);
                        }

                        if (key == "")
                        {
                            m.DirectoryID = 2;
                        }
                        else if (dirs.TryGetValue(key, out var ent))
                        {
                            m.DirectoryID = ent.dirId;
                        }
                        else if (p != "")
                        {
                            // Creating the directory doubles as the existence check; -5031 becomes
                            // NotWritableException and any code other than 0 or -5017 is thrown as
                            // DSIException.
                            var r2 = comm.Transmit(new DSICommand().WithRequestPayload(new FPCreateDir().WithVolumeID(m.VolumeID).WithDirectoryID(m.DirectoryID).WithPathType(this.pathType).WithPath(MacStr.FrmWin(p)))
							);
                            if (r2.pack.ErrorCode == -5031)
                            {
                                throw new NotWritableException();
                            }
                            else if (r2.pack.ErrorCode != 0)
                            {
                                if (r2.pack.ErrorCode != -5017)
                                {
                                    throw new DSIException(r2.pack.ErrorCode, r2.pack);
                                }
                                else
                                {
                                    // -5017 means it already exists, so it is opened by name to
                                    // get its ID.
                                    var r3 = comm.Transmit(new DSICommand().WithRequestPayload(new FPOpenDir().WithVolumeID(m.VolumeID).WithDirectoryID(m.DirectoryID).WithPathType(this.pathType).WithPath(MacStr.FrmWin(p))));
                                    if (r3.pack.ErrorCode != 0)
                                    {
                                        throw new DSIException(r3.pack.ErrorCode, r3.pack);
                                    }
                                    var p3 = new OpenDirPack(r3.br);
                                    dirs[key] = new Dir(lvol.VolID, m.DirectoryID = p3.DirectoryID);
                                }
                            }
                            else
                            {
                                var p2 = new CreateDirPack(r2.br);
                                dirs[key] = new Dir(lvol.VolID, m.DirectoryID = p2.DirectoryID);
                            }
                        }
                        // Extends the key with the next intermediate component; the last component
                        // is never added because it is the target itself.
                        if (((i + 1) < (pp.Length - 1)) && pp[i + 1] != "")
                        {
                            if (key != "")
                            {
                                key += "\0";
                            }
                            key += pp[i + 1];
                        }
                    }
                }
                return m;
            }
            public void Dispose()
            {
                foreach (var x in dirs.Values)
                {
                    try
                    {
                        comm.Transmit(new DSICommand().WithRequestPayload(new FPCloseDir().WithVolumeID(x.volId).WithDirectoryID(x.dirId)));
                    }
                    catch (DSIException e)
                    {
                        this.airbrake.Notify(e);
                    }
                }
            }
            struct Dir
            {
                public ushort volId;
                public uint dirId;
                public Dir(ushort volId, uint dirId)
                {
                    this.volId = volId;
                    this.dirId = dirId;
                }
            }
        }
        class DCR
        {
            public ushort VolumeID;
            public uint DirectoryID;
            public string LastName;
            public AfpPathType PathType;
        }
        /// <summary>
        /// Listing that expires 30 seconds after creation; ToString shows the entry count and the
        /// expiry time.
        /// </summary>
        public class DirectoryCache : List<Ent1>
        {
            const int TimeoutSeconds = 30;
            public DirectoryCache() : base()
            {
                this.Expiration = DateTime.Now.AddSeconds(TimeoutSeconds);
            }
            public DirectoryCache(IEnumerable<Ent1> collection) : base(collection)
            {
                this.Expiration = DateTime.Now.AddSeconds(TimeoutSeconds);
            }
            public DateTime Expiration
            {
                get;
                set;
            }
            public bool Expired
            {
                get
                {
                    return this.Expiration <= DateTime.Now;
                }
            }
            public override string ToString()
            {
                return string.Format("{0:#,##0} {1:yyyy/MM/dd HH:mm:ss}", this.Count, this.Expiration);
            }
        }
        /// <summary>
        /// Background thread that refetches queued directories through PrecacheDirectory. The
        /// newest request goes to the front and duplicates are removed, and each wake takes the
        /// front item.
        /// </summary>
        class CacheUpdater
        {
            AFPDriver afp;
            Thread t;
            private readonly Sharpbrake.Client.AirbrakeNotifier airbrake;
            List<MPUt> queue = new List<MPUt>();
            ManualResetEvent evExit = new ManualResetEvent(false);
            AutoResetEvent evQueued = new AutoResetEvent(false);
            private static Logger Logger = LogManager.GetCurrentClassLogger();

            public CacheUpdater(Sharpbrake.Client.AirbrakeNotifier airbrake)
            {
                this.airbrake = airbrake;
            }

            /// <summary>
            /// Joins the thread before clearing the driver reference and the queue. evExit stays
            /// set until Start or Restart resets it.
            /// </summary>
            internal void Stop()
            {
                evExit.Set();
                if (t != null)
                {
                    t.Join();
                }
                this.t = null;
                this.afp = null;
                this.queue.Clear();
            }
            /// <summary>
            /// Stops any running thread first, so at most one updater thread runs per instance.
            /// </summary>
            internal void Start(AFPDriver afp)
            {
                this.Stop();
                this.afp = afp;
                evExit.Reset();
                this.t = new Thread(ThreadProc);
                this.t.Start();
            }
            internal void Restart()
            {
                this.Stop();
                evExit.Reset();
                this.t = new Thread(ThreadProc);
                this.t.Start();
            }
            /// <summary>
            /// A failed refresh is reported and logged, and the loop continues with later requests.
            /// </summary>
            void ThreadProc()
            {
                var evs = new WaitHandle[] { evExit, evQueued };
                while (true)
                {
                    var fired = WaitHandle.WaitAny(evs);
                    if (fired == 0)
                    {
                        break;
                    }
                    else
                    {
                        MPUt newTarget = null;
                        lock (queue)
                        {
                            if (0 < queue.Count)
                            {
                                newTarget = queue[0];
                                queue.RemoveAt(0);
                            }
                        }
                        if (newTarget != null)
                        {
                            Logger.Debug("キャッシュ更新開始={0}", newTarget.Disp);
                            try
                            {
                                this.afp.PrecacheDirectory(newTarget);
                                Logger.Debug("キャッシュ更新成功。");
                            }
                            catch (Exception e)
                            {
                                this.airbrake.Notify(e);
                                Logger.Error("キャッシュ更新失敗。{0}", e, e);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Moves the path to the front of the queue, removing an earlier copy, and wakes the
            /// thread; a null path is ignored.
            /// </summary>
            internal void QueueUpdate(MPUt macfp)
            {
                if (macfp == null)
                {
                    return;
                }
                lock (queue)
                {
                    queue.RemoveAll((q) => macfp.Equals(q));
                    queue.Insert(0, macfp);
                    evQueued.Set();
                }
            }

        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Libafp2fuse
{
    /// <summary>
    /// One DSI session over TCP: TLS when secure, and httpsConnect, when given, may first tunnel the
    /// socket through a proxy. Each request gets the next request ID, and a reader thread hands every
    /// reply to the request that waits for its ID, so several requests can be on the wire at once.
    /// Requests from the server (tickles, attentions) are dropped; a tickle goes out every 30 s so
    /// the server keeps an idle link. TransmitForAuth serves the login steps. Transmit waits until
    /// SetNormalTransmitActive; when the link breaks and TryInternalReconnect is set, it opens a new
    /// link, runs ReconnectAction there (which logs in again and returns true when it took the old
    /// session over), calls SessionLost when it did not, and sends the request again.
    /// </summary>
    public class MyDSI3 : IDisposable
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();
        private const int ReplyTimeoutMs = 30000;
        private const int TickleMs = 30000;
        // One send, and one more after each reconnect.
        private const int MaxSends = 3;

        private readonly IPEndPoint addr;
        private readonly bool secure;
        private readonly Action<Socket> httpsConnect;
        private readonly AirbrakeNotifier airbrake;
        private readonly object sendLock = new object();
        private readonly object reconnectLock = new object();
        private readonly ManualResetEvent normalActive = new ManualResetEvent(false);
        private readonly Timer tickle;
        private volatile Link link;
        private volatile bool disposed;
        private ushort nextRequestID;

        public Action<AFPReconnectStatus> OnAFPReconnectStatusNotify;
        public Action SessionLost;
        /// <summary>
        /// When false, a reply that has not come within 30 s throws TimeoutException.
        /// </summary>
        public bool NoTimeout;
        public bool TryInternalReconnect;
        public Func<bool> ReconnectAction;

        public MyDSI3(IPEndPoint addr, bool secure, Action<Socket> httpsConnect, AirbrakeNotifier airbrake)
        {
            this.addr = addr;
            this.secure = secure;
            this.httpsConnect = httpsConnect;
            this.airbrake = airbrake;
            this.link = Open();
            this.tickle = new Timer(Tickle, null, TickleMs, TickleMs);
        }

        public bool Alive => !disposed && !link.Dead;

        public void SetNormalTransmitActive()
        {
            normalActive.Set();
        }

        public TransmitRes TransmitForAuth(IDSI dsi)
        {
            return Send(link, dsi, true);
        }

        public void SendNoResponse(IDSI dsi)
        {
            Send(link, dsi, false);
        }

        public TransmitRes Transmit(IDSI dsi)
        {
            for (int sends = 1; ; sends++)
            {
                // Waits while another request's reconnect is logging in again.
                if (!normalActive.WaitOne(NoTimeout ? Timeout.Infinite : ReplyTimeoutMs))
                {
                    throw new TimeoutException("DSI: " + dsi);
                }
                var l = link;
                try
                {
                    return Send(l, dsi, true);
                }
                catch (IOException e) when (TryInternalReconnect && !disposed && sends < MaxSends)
                {
                    Logger.Info(e, "DSI link lost; reconnecting");
                    Reconnect(l);
                }
            }
        }

        private TransmitRes Send(Link l, IDSI dsi, bool wait)
        {
            var p = wait ? new Pending() : null;
            lock (sendLock)
            {
                l.Send(dsi, nextRequestID++, p);
            }
            if (!wait)
            {
                return null;
            }
            if (!p.Done.WaitOne(NoTimeout ? Timeout.Infinite : ReplyTimeoutMs))
            {
                throw new TimeoutException("DSI: " + dsi);
            }
            if (p.Pack == null)
            {
                throw new IOException("DSI link lost: " + dsi);
            }
            return new TransmitRes(p.Pack);
        }

        /// <summary>
        /// Only the first request that finds this broken link reconnects; the others find a new link
        /// and send on it. SessionLost runs after the new link is open to every request, because its
        /// handler waits for threads that may be sending.
        /// </summary>
        private void Reconnect(Link broken)
        {
            bool recovered;
            lock (reconnectLock)
            {
                if (link != broken || disposed)
                {
                    return;
                }
                normalActive.Reset();
                try
                {
                    OnAFPReconnectStatusNotify?.Invoke(AFPReconnectStatus.Reconnecting);
                    broken.Close();
                    link = Open();
                    recovered = ReconnectAction != null && ReconnectAction();
                }
                catch
                {
                    // The next request tries again on a fresh link.
                    link.Close();
                    throw;
                }
                finally
                {
                    normalActive.Set();
                }
            }
            if (!recovered)
            {
                SessionLost?.Invoke();
            }
            OnAFPReconnectStatusNotify?.Invoke(recovered ? AFPReconnectStatus.ReconnectedAndRecovered : AFPReconnectStatus.ReconnectedAndLost);
        }

        private Link Open()
        {
            var sock = new Socket(addr.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                sock.Connect(addr);
                httpsConnect?.Invoke(sock);
                Stream stream = new NetworkStream(sock, true);
                if (secure)
                {
                    var ssl = new SslStream(stream, false, ValidateServerCertificate);
                    ssl.AuthenticateAsClient(addr.Address.ToString());
                    stream = ssl;
                }
                return new Link(sock, stream, airbrake);
            }
            catch (SocketException e)
            {
                sock.Close();
                throw new IOException("DSI connect failed: " + addr, e);
            }
            catch
            {
                sock.Close();
                throw;
            }
        }

        /// <summary>
        /// The program's ServicePointManager callback decides, as for its HTTPS requests (it gets the
        /// SslStream as sender); without one only a certificate without errors passes.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            var callback = ServicePointManager.ServerCertificateValidationCallback;
            return callback != null ? callback(sender, certificate, chain, errors) : errors == SslPolicyErrors.None;
        }

        private void Tickle(object state)
        {
            var l = link;
            if (disposed || l.Dead)
            {
                return;
            }
            try
            {
                Send(l, new DSITickle(), false);
            }
            catch (IOException)
            {
                // The next request finds the link dead and reconnects.
            }
        }

        /// <summary>
        /// Tells the server the session ends (DSI CloseSession), then closes the link. Requests still
        /// waiting fail with IOException.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            tickle.Dispose();
            var l = link;
            try
            {
                Send(l, new DSICloseSession(), false);
            }
            catch (IOException)
            {
            }
            l.Close();
            normalActive.Set();
        }

        private class Pending
        {
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal DSIPack Pack;
        }

        private class Link
        {
            private readonly Socket sock;
            private readonly Stream stream;
            private readonly AirbrakeNotifier airbrake;
            private readonly Dictionary<ushort, Pending> pending = new Dictionary<ushort, Pending>();
            internal volatile bool Dead;

            internal Link(Socket sock, Stream stream, AirbrakeNotifier airbrake)
            {
                this.sock = sock;
                this.stream = stream;
                this.airbrake = airbrake;
                new Thread(Receive) { IsBackground = true, Name = "DSI receive" }.Start();
            }

            internal void Send(IDSI dsi, ushort requestID, Pending p)
            {
                var agg = dsi as IDSIAgg;
                var segments = agg != null ? agg.ToArray(requestID) : new[] { new ArraySegment<byte>(dsi.ToArray(requestID)) };
                lock (pending)
                {
                    if (Dead)
                    {
                        throw new IOException("DSI link lost: " + dsi);
                    }
                    if (p != null)
                    {
                        pending[requestID] = p;
                    }
                }
                try
                {
                    foreach (var s in segments)
                    {
                        stream.Write(s.Array, s.Offset, s.Count);
                    }
                    stream.Flush();
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                    Close();
                    throw new IOException("DSI link lost: " + dsi, e);
                }
            }

            private void Receive()
            {
                try
                {
                    while (true)
                    {
                        var pack = new DSIPack(stream);
                        if (!pack.IsResponse)
                        {
                            if (pack.Command == (byte)DSICommandNumbers.CloseSession)
                            {
                                break;
                            }
                            continue;
                        }
                        Pending p;
                        lock (pending)
                        {
                            if (pending.TryGetValue(pack.RequestID, out p))
                            {
                                pending.Remove(pack.RequestID);
                            }
                        }
                        if (p != null)
                        {
                            p.Pack = pack;
                            p.Done.Set();
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                }
                catch (Exception e)
                {
                    airbrake?.Notify(e, null, Severity.Warning);
                    Logger.Error(e, "DSI receive failed");
                }
                Close();
            }

            /// <summary>
            /// Marks the link dead and wakes every waiting request with no reply.
            /// </summary>
            internal void Close()
            {
                List<Pending> lost;
                bool wasDead;
                lock (pending)
                {
                    wasDead = Dead;
                    Dead = true;
                    lost = pending.Values.ToList();
                    pending.Clear();
                }
                foreach (var p in lost)
                {
                    p.Done.Set();
                }
                if (!wasDead)
                {
                    stream.Dispose();
                    sock.Close();
                }
            }
        }
    }
}

/*
 * Runs the relay executable as a child process and drives it over loopback TCP, with a test
 * listener as the destination. The tests check three things: a CONNECT header reaches the
 * destination, the destination's response header comes back byte for byte, and raw bytes then pass
 * both ways unchanged. A destination reset must end the client's connection, and too few arguments
 * must print the usage and exit with code 1. Start launches the process and Connect waits for it
 * to listen. Each test kills the process in finally, so a failed assertion leaves no relay
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ConnectRelay.Tests
{
    public class RelayTests
    {
        /// <summary>
        /// Under Mono the quoted executable path is passed to mono as its first argument; elsewhere
        /// the executable is started directly. Output is redirected so a test can read standard
        /// error, which needs UseShellExecute false.
        /// </summary>
        static Process Start(string args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnectRelay.exe");
            var onMono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? $"\"{exe}\" {args}" : args)
            {
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            return Process.Start(psi);
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free port, which is read back and released so the
        /// relay can bind it.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The relay's port, once it listens.</summary>
        static async Task<TcpClient> Connect(int port)
        {
            // Retries every 100 ms while the relay process starts up. Once i reaches 100 the
            // filter no longer catches the SocketException, so after about ten seconds of refused
            // connections the test fails with it.
            for (var i = 0; ; i++)
                try { return new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (i < 100) { await Task.Delay(100); }
        }

        /// <summary>
        /// ReadLine strips the CR LF, so lines are rejoined with CRLF and the header comes back
        /// without its closing blank line. Reading stops at that blank line or at end of stream.
        /// </summary>
        static string ReadHeader(StreamReader r)
        {
            var sb = new StringBuilder();
            string line;
            while ((line = r.ReadLine()) != null && line.Length != 0) sb.Append(line).Append("\r\n");
            return sb.ToString();
        }

        [Fact]
        public async Task RelaysHeadersThenRawBytesBothWays()
        {
            // The listener plays the destination on a port chosen by the OS.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var dstPort = ((IPEndPoint)server.LocalEndpoint).Port;
            var relayPort = FreePort();
            // Arguments are bind ip, bind port, destination ip and destination port, in that
            // order.
            var relay = Start($"127.0.0.1 {relayPort} 127.0.0.1 {dstPort}");
            try
            {
                var serverSide = Task.Run(async () =>
                {
                    using (var c = await server.AcceptTcpClientAsync())
                    {
                        var s = c.GetStream();
                        var r = new StreamReader(s, Encoding.ASCII);
                        // The StreamReader buffers, but the client sends its raw bytes only after
                        // it has read this response. So the direct s.Read below still sees them.
                        var header = ReadHeader(r);
                        var w = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\nX-Relay: yes\r\n\r\n");
                        s.Write(w, 0, w.Length);
                        var buf = new byte[3];
                        var n = 0;
                        while (n < 3) n += s.Read(buf, n, 3 - n);
                        s.Write(new byte[] { 9, 8, 7, 0 }, 0, 4);
                        // The header and the bytes are returned and only asserted after the client
                        // side has finished.
                        return header + "|" + BitConverter.ToString(buf);
                    }
                });

                using (var client = await Connect(relayPort))
                {
                    var s = client.GetStream();
                    var req = Encoding.ASCII.GetBytes("CONNECT host:1 HTTP/1.0\r\nX-A: 1\r\n\r\n");
                    s.Write(req, 0, req.Length);
                    // 53 is the exact length of the expected response: 37 bytes of status line, 14
                    // of X-Relay line and 2 for the blank line. Reading exactly that many leaves
                    // the following raw bytes unread.
                    var head = new byte[53];
                    var n = 0;
                    while (n < head.Length) n += s.Read(head, n, head.Length - n);
                    Assert.Equal("HTTP/1.0 200 Connection established\r\nX-Relay: yes\r\n\r\n", Encoding.ASCII.GetString(head));
                    // Zero and 255 show that the bytes after the header pass without any text
                    // decoding.
                    s.Write(new byte[] { 0, 1, 255 }, 0, 3);
                    var back = new byte[4];
                    n = 0;
                    while (n < 4) n += s.Read(back, n, 4 - n);
                    Assert.Equal(new byte[] { 9, 8, 7, 0 }, back);
                }
                // The expected header has no trailing blank line because ReadHeader drops it, and
                // BitConverter prints the three bytes as 00-01-FF.
                Assert.Equal("CONNECT host:1 HTTP/1.0\r\nX-A: 1\r\n|00-01-FF", await serverSide);
            }
            finally
            {
                relay.Kill();
                server.Stop();
            }
        }

        [Fact]
        public async Task ADestinationThatResetsTheConnectionEndsTheClientsToo()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var relayPort = FreePort();
            var relay = Start($"127.0.0.1 {relayPort} 127.0.0.1 {((IPEndPoint)server.LocalEndpoint).Port}");
            // The destination resets only after the client has read its response, so the reset
            // happens in the raw phase, not during the header exchange.
            var answered = new TaskCompletionSource<bool>();
            try
            {
                var serverSide = Task.Run(async () =>
                {
                    var c = await server.AcceptSocketAsync();
                    ReadHeader(new StreamReader(new NetworkStream(c), Encoding.ASCII));
                    c.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n"));
                    await answered.Task;
                    // Linger on with a zero timeout makes Close send a reset instead of a normal
                    // close.
                    c.LingerState = new LingerOption(true, 0);
                    c.Close();
                });

                using (var client = await Connect(relayPort))
                {
                    var s = client.GetStream();
                    // A relay that keeps the client open fails the test after ten seconds instead
                    // of hanging it.
                    s.ReadTimeout = 10000;
                    var req = Encoding.ASCII.GetBytes("CONNECT host:1 HTTP/1.0\r\n\r\n");
                    s.Write(req, 0, req.Length);
                    Assert.Equal("HTTP/1.0 200 OK", ReadHeader(new StreamReader(s, Encoding.ASCII)).Trim());
                    answered.SetResult(true);
                    // Awaiting the server task makes sure the reset has been sent before the
                    // client reads.
                    await serverSide;
                    // Read returning 0 means end of stream: the relay closed the client's side.
                    Assert.Equal(0, s.Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                relay.Kill();
                server.Stop();
            }
        }

        [Fact]
        public void FewerThanFourArgumentsPrintsUsageAndExitsOne()
        {
            var p = Start("127.0.0.1 1 127.0.0.1");
            // Standard error is read to its end before waiting. Otherwise a child blocked on a
            // full pipe could never exit.
            var err = p.StandardError.ReadToEnd();
            Assert.True(p.WaitForExit(30000));
            Assert.Equal(1, p.ExitCode);
            Assert.StartsWith("ConnectRelay <bind ip>", err);
        }
    }
}

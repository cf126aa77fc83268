/*
 * Accepts TCP connections on a bound address and port and relays each one to a single destination
 * endpoint, with one thread per connection. For each connection, header lines are first copied one
 * byte at a time from client to destination until a blank line, then from destination back to
 * client until a blank line. After that, two threads pump raw blocks in each direction until one
 * side ends. Every block is formatted as a hex and character dump and written to the shared writer
 * under one lock. Run replaces that writer with Nullw, whose string overrides are empty.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace ConnectRelay
{
    class Program
    {
        private TextWriter to = Console.Out;
        private TextWriter te = Console.Error;
        /// <summary>
        /// The destination endpoint is set once in Run before listening starts, then read by every
        /// connection thread.
        /// </summary>
        IPEndPoint ep;

        static void Main(string[] args)
        {

            // Four arguments are required, and any extra ones are ignored.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("ConnectRelay <bind ip> <bind port> <dst ip> <dst port> ");
                Environment.ExitCode = 1;
                return;
            }

            new Program().Run(args);
        }



        private void Run(string[] args)
        {
            to = new Nullw();
            te = new Nullw();

            IPAddress bindip = IPAddress.Parse(args[0]);
            // Parsing through ushort throws for ports outside 0–65535 before any socket is
            // created.
            int bind_port = ushort.Parse(args[1]);

            // The destination may be a host name. Only the first resolved address is used, because
            // the body ends with break and Run(Socket) never returns normally. If no addresses
            // resolve, nothing listens and Run returns.
            foreach (var dst in Dns.GetHostAddresses(args[2]))
            {
                IPAddress dst_ip = dst;
                int dst_port = ushort.Parse(args[3]);

               
                ep = new IPEndPoint(dst_ip, dst_port);

                Socket sockbind = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                sockbind.Bind(new IPEndPoint(bindip, bind_port));
                sockbind.Listen(1);
                this.Run(sockbind);
                break;
            }
        }



        /// <summary>
        /// Accept loop that hands each accepted socket to its own thread. It only leaves the loop
        /// if Accept throws.
        /// </summary>
        private void Run(Socket sockbind)
        {

            lock (lck)
                to.WriteLine("TCP listen {0}", sockbind.LocalEndPoint);

            while (true)
            {
                Socket sock;

                sock = sockbind.Accept();

                Thread thread = new Thread(new ParameterizedThreadStart(ThreadProc));
                thread.Start(sock);

            }



        }

        /// <summary>
        /// Serializes writes to to and te across the accept thread and all relay threads.
        /// </summary>
        object lck = new object();
        class Nullw : TextWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.ASCII; }
            }


            public override void Write(string value)
            {
            }

            public override void WriteLine(string value)
            {
            }

        }


        /// <summary>
        /// Holds a connection's client socket (via), destination socket (path) and number, so ToR
        /// and ToL can share them. ToString gives the log prefix, e.g. "[#2]".
        /// </summary>
        class Pair
        {
            public Socket via { get; set; }
            public Socket path { get; set; }
            public long seq { get; set; }
            public override string ToString()
            {
                return string.Format("[#{0}]", seq); ;
            }
        }

        /// <summary>
        /// Interlocked.Increment returns the new value, so the first connection is numbered 2.
        /// </summary>
        long seq = 1;

        private void ThreadProc(object user)
        {

            var pref = new Pair { seq = Interlocked.Increment(ref seq) };
            var sock_l = (Socket)user;

            lock (lck)
                to.WriteLine("{0} Accepted {1} → {2}", pref, sock_l.RemoteEndPoint, sock_l.LocalEndPoint);

            Socket sock_r = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);

            lock (lck)
                to.WriteLine("{0} 接続中 {1}", pref, ep);

            try
            {
                try
                {
                    // クライアントに接続
                    try
                    {
                        sock_r.Connect(ep);

                        lock (lck)
                            to.WriteLine("{0} 接続Ok {1} → {2} : {3} ⇒ {4}", pref, sock_l.RemoteEndPoint, sock_l.LocalEndPoint, sock_r.LocalEndPoint, sock_r.RemoteEndPoint);

                        // 一発目の取引を速送りする
                        string l;
                        // Each line keeps its trailing newline. Trimming "\r\n" gives an empty
                        // string, so the blank separator line is forwarded before the loop stops.
                        // Example: "Host: x\r\n" is sent, then "\r\n" is sent and the loop exits.
                        do
                        {
                            l = SUt.Readln(sock_l);
                            SUt.Write(sock_r, l);
                        }
                        while (l.Trim().Length != 0);

                        string r;
                        // The destination's reply lines are forwarded the same way, after the
                        // whole client header is sent.
                        do
                        {
                            r = SUt.Readln(sock_r);
                            SUt.Write(sock_l, r);
                        }
                        while (r.Trim().Length != 0);



                        pref.via = sock_l;
                        pref.path = sock_r;
                        var tor = new Thread(new ParameterizedThreadStart(ToR));
                        tor.Start(pref);
                        var tol = new Thread(new ParameterizedThreadStart(ToL));
                        tol.Start(pref);

                        // Waiting for both pumps keeps both sockets open until each direction has
                        // finished. The finally blocks below then close them.
                        tor.Join();
                        tol.Join();

                        lock (lck)
                            to.WriteLine("{0} 終了 {1} → {2} : {3} ⇒ {4}", pref, sock_l.RemoteEndPoint, sock_l.LocalEndPoint, sock_r.LocalEndPoint, sock_r.RemoteEndPoint);


                    }
                    finally
                    {
                        if (sock_r != null) sock_r.Close();
                    }
                }
                finally
                {
                    if (sock_l != null) sock_l.Close();
                }

            }
            catch (Exception e)
            {
                lock (lck)
                    te.WriteLine("{0} エラー {1}", pref, e.Message);
            }

        }


        /// <summary>
        /// When the client-to-destination direction ends, the destination socket is closed. This
        /// ends the Receive in ToL's pump.
        /// </summary>
        private void ToR(object state)
        {
            var p = (Pair)state;
            try
            {
                Stream(p.via, p.path, p, true);
            }
            catch (Exception e)
            {
                lock (lck)
                    te.WriteLine("{0} ERROR {1}", p, e.Message);
            }
            finally
            {
                p.path.Close();
            }

        }

        /// <summary>
        /// Mirror of ToR: closing the client socket ends the Receive in ToR's pump.
        /// </summary>
        private void ToL(object state)
        {
            var p = (Pair)state;
            try
            {
                Stream(p.path, p.via, p, false);
            }
            catch (Exception e)
            {
                lock (lck)
                    te.WriteLine("{0} ERROR {1}", p, e.Message);
            }
            finally
            {
                p.via.Close();
            }

        }

        private void Stream(Socket s1, Socket s2, Pair pref, bool tor)
        {
            byte[] buf = new byte[60000];
            while (true)
            {
                int e = s1.Receive(buf);
                // Receive returns 0 once the peer stops sending, which ends this direction.
                if (e < 1) return;


                var sw = new StringWriter();
                // Each dump row shows 16 bytes after a 4-digit hex offset. A 20-byte block gives
                // rows 0000 and 0010, and the second row is padded with 12 blank columns so its
                // characters line up.
                for (int p = 0; p < e; p += 16)
                {
                    sw.Write("  {0:X4}: ", p);
                    int f;
                    for (f = 0; f < 16 && p + f < e; f++)
                        sw.Write("{0:X2} ", buf[p + f]);
                    for (; f < 16; f++)
                        sw.Write("   ");

                    for (f = 0; f < 16 && p + f < e; f++)
                    { 
                        char c = (char)buf[p + f];
                        // Bytes outside printable ASCII are shown as spaces.
                        c = (' ' <= c && c <= '~') ? c : ' ';

                        sw.Write(c);
                    }

                    sw.WriteLine();
                }

                lock (lck)
                    to.WriteLine("{0} {1}\r\n{2}", pref, tor?"→":"←", sw);

                int g = s2.Send(buf, e, SocketFlags.None);
                // A partial send is treated as end of stream.
                if (e != g) throw new EndOfStreamException();
            }
        }

        class SUt
        {
            /// <summary>
            /// Reads a single byte per call, so nothing past the newline is taken from the socket
            /// and later data is left for Stream. Each byte becomes the char with the same code.
            /// </summary>
            public static string Readln(Socket sock)
            {
                string ret = "";

                var buf = new byte[1];

                do
                {
                    int l = sock.Receive(buf);
                    // A connection that closes mid-line throws here, and ThreadProc's catch logs
                    // it.
                    if (l < 1)
                        throw new EndOfStreamException();

                    ret += (char)buf[0];

                } while (buf[0] != '\n');
                return ret;
            }

            public static void Write(Socket sock, string row)
            {
                // Maps each char back to its byte, reversing Readln, so header bytes pass through
                // unchanged.
                byte[] buf = new byte[row.Length];
                for (int i = 0, e = row.Length; i < e; i++)
                    buf[i] = (byte)row[i];

                int s = sock.Send(buf);
                if (s != buf.Length)
                    throw new EndOfStreamException();
            }
        }

    }
}

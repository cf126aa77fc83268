using Libafp2fuse.Util;
using NLog;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Libafp2fuse.Errors;

namespace Libafp2fuse
{
    public class TryHTTPSConnect
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public TryHTTPSConnect(string targetHostPort)
        {
            TargetHostPort = targetHostPort;

            var target = new Uri("https://" + TargetHostPort);
            var p = System.Net.WebRequest.DefaultWebProxy.GetProxy(target);

            if (p != null && p!=target)
            {
                this.Proxy = p;
            }
        }

        public Uri Proxy { get; protected set; }
        public string TargetHostPort { get; protected set; }


        /// <summary>
        /// 接続。Proxyが設定されていれば、CONNECTを流す。
        /// </summary>
        /// <param name="sock"></param>
        public void HTTPSConnect(Socket sock)
        {
            if (Proxy != null)
            {
                LUt.Write(sock, $"CONNECT {this.TargetHostPort} HTTP/1.0\r\n\r\n");

                string ln;
                // Readln returns an empty string at end of stream, so this loop stops at either a
                // blank line or a closed connection.
                do
                {
                    ln = LUt.Readln(sock);
                } while (ln != null && ln.Trim().Length != 0);
            }
        }

        /// <summary>
        /// 接続。Proxyが設定されていれば、CONNECTを流す。
        /// </summary>
        /// <param name="sock"></param>
        public void HTTPSConnect2(Socket sock)
        {
            if (Proxy != null)
            {
                LUt.Write(sock, $"CONNECT {this.TargetHostPort} HTTP/1.0\r\n\r\n");

                // 最初の受信内容によって処理する必要がある。
                var statusLine = LUt.Readln(sock).Trim();
                // Splitting into at most 3 parts keeps the reason phrase whole: "HTTP/1.0 200
                // Connection established" gives ["HTTP/1.0", "200", "Connection established"]; a
                // line with fewer than three parts counts as failure.
                var st = statusLine.Split( new[] {' '}, 3, StringSplitOptions.RemoveEmptyEntries);
                if (st.Length < 3 || st[1]!="200")
                {
                    // The rest of the stream is read until the peer closes, through a
                    // NetworkStream that does not own the socket; latin1 maps each byte to one
                    // char.
                    throw new HTTPSConnectionFailureException
                    {
                        statusLine= statusLine,
                        statusComponents= st,
                        headerAndBody= new StreamReader(new NetworkStream(sock, false), Encoding.GetEncoding("latin1")).ReadToEnd(),
                    };
                }

                // ヘッダを読み捨て
                string ln;
                do
                {
                    ln = LUt.Readln(sock).Trim();
                } while (ln != null && ln.Trim().Length != 0);
            }
        }

        private class LUt
        {
            /// <summary>
            /// A Send that accepts fewer bytes than requested throws EndOfStreamException, and
            /// logging happens only after a full send.
            /// </summary>
            internal static void Write(Socket sock, string s)
            {
                var b = Encoding.ASCII.GetBytes(s);
                if (sock.Send(b) != b.Length)
                {
                    throw new EndOfStreamException();
                }
                Logger.Debug($"送信={s}");
            }
            /// <summary>
            /// Reads one byte per Receive so that no byte past the line end is consumed, leaving
            /// tunnel data in the socket. The returned line keeps its CR/LF terminator and ends at
            /// CRLF, at a bare LF, or at end of stream.
            /// </summary>
            internal static string Readln(Socket sock)
            {
                var b = new byte[1];
                string s = "";

                for (; ; )
                {
                    if (sock.Receive(b) != 1)
                    {
                        break;
                    }
                    s += (char)b[0];

                    // After a CR, one more byte is read: "\r\n" ends the line, while "\rX" keeps
                    // both bytes and continues the loop.
                    if (b[0] == '\r')
                    {
                        if (sock.Receive(b) != 1)
                        {
                            break;
                        }
                        s += (char)b[0];
                        if (b[0] == '\n')
                        {
                            break;
                        }
                    }
                    else if (b[0] == '\n')
                    {
                        break;
                    }
                }
                Logger.Debug($"受信={s}");
                return s;
            }
        }

    }
}

/*
 * Listens on a loopback TCP port chosen by the OS and passes each text line received on any
 * accepted connection to a callback, through the SynchronizationContext captured in Start. An
 * accept thread records each connection in a shared list and starts a reader thread for it; Stop
 * closes the listener and every recorded connection, ending those threads through exceptions that
 * go to Airbrake. EndPoint works only after Start has bound the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Mivoto.Util {
    public class MivotoEndPointServer {

        Logger Logger = LogManager.GetLogger("MivotoEndPointServer");

        AirbrakeNotifier airbrake;

        Socket sockl = null;
        List<Socket> socks = new List<Socket>();
        Thread t = null;

        public MivotoEndPointServer(AirbrakeNotifier airbrake) {
            this.airbrake = airbrake;
        }

        /// <summary>
        /// エンドポイント
        /// </summary>
        public string EndPoint {
            get {
                var ep = (IPEndPoint)sockl.LocalEndPoint;
                return "tcp://"+ep.Address?.ToString()+":"+ep.Port;
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop() {
            if (sockl != null)
                sockl.Close();
            lock (socks) {
                foreach (var sock in socks) {
                    sock.Close();
                }
                socks.Clear();
            }
            if (t != null) {
                // Only the reference is dropped; the accept thread ends when Accept throws on the
                // closed listener.
                t = null;
            }
        }

        Action<string> fn;
        SynchronizationContext sync;

        private void ThreadProc2(object state) {
            try {
                using (var sock = (Socket)state) {
                    var r = new StreamReader(new NetworkStream(sock), Encoding.UTF8);
                    string l;
                    while ((l = r.ReadLine()) != null) {
                        // Send blocks this reader until the callback has run on the captured
                        // context, so one connection's lines arrive in order.
                        sync.Send((a) => { if (fn != null) fn(a as string); }, l);
                    }
                }
            }
            catch (Exception ex) {
                airbrake.NotifyAsync(ex, null, Severity.Warning);
            }
        }

        private void ThreadProc1() {
            try {
                for (; ;) {
                    var a = sockl.Accept();
                    lock (socks) {
                        socks.Add(a);
                    }
                    var tt = new Thread(new ParameterizedThreadStart(ThreadProc2));
                    tt.Start(a);
                }
            }
            catch (Exception ex) {
                airbrake.NotifyAsync(ex, null, Severity.Warning);
            }
        }

        /// <summary>
        /// エンドポイント処理スレッド起動
        /// </summary>
        /// <param name="fn">非同期メッセージを受信したときに実行される関数(受信メッセージを受け取る)</param>
        public void Start(Action<string> fn) {
            // Closes any earlier listener and connections first, so a restart leaves one listener
            // per instance.
            Stop();
            this.fn = fn;
            sync = SynchronizationContext.Current;
            var BIND_ADDR = IPAddress.Loopback;
            sockl = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            sockl.Bind(new IPEndPoint(BIND_ADDR, 0));
            sockl.Listen(1);
            t = new Thread(new ThreadStart(ThreadProc1));
            t.Start();
        }


    }
}

/*
 * Starts a second copy of Mivoto.exe from the application folder with the /helper argument and
 * controls it by writing one text command per line to its standard input, for example "stoneon 3"
 * or "drvon E". Two threads read the child's standard output into the debug log and its standard
 * error into the error log until those streams end. Start must run before any command method,
 * because each command writes to the process that Start created. A nested Dummy implements the
 * interface with methods that do nothing.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;
using Mivoto.Interfaces;
using NLog;

namespace Mivoto
{
    /// <summary>
    /// 補助プロセスとの仲介。
    /// 
    /// Jector自身の EXEを /helper 引数で起動し、
    /// 標準入出力を介して、文字列によるコマンドを送る。
    /// 補助プロセスの標準出力はデバッグログへ、標準エラーはエラーログへ書き出す。
    /// </summary>
    public class Helper4MacServer2 : IHelper4MacServer2
    {
        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        Process p;
        private static string fpexe
        {
            get
            {
                return Path.Combine(Application.StartupPath, "Mivoto.exe");
            }
        }

        public void Start()
        {
            ProcessStartInfo si = new ProcessStartInfo(fpexe, " /helper");
            // Redirecting the standard streams requires UseShellExecute to be false, and
            // CreateNoWindow together with Hidden keeps the helper out of sight.
            si.UseShellExecute = false;
            si.CreateNoWindow = true;
            si.WindowStyle = ProcessWindowStyle.Hidden;
            si.RedirectStandardInput = true;
            si.RedirectStandardError = true;
            si.RedirectStandardOutput = true;
            p = Process.Start(si);

            // Each stream is read on its own thread, so the helper is not blocked on one full pipe
            // while the other is being read. Both threads end when ReadLine returns null at end of
            // stream.
            var capt1 = new Thread(new ParameterizedThreadStart(Capture1));
            capt1.Start(p.StandardOutput);
            var capt2 = new Thread(new ParameterizedThreadStart(Capture2));
            capt2.Start(p.StandardError);
        }
        public void Stop()
        {
            if (p != null)
            {
                try
                {
                    // Closing standard input sends the helper end-of-input, the only stop signal
                    // it gets. The process is neither waited for nor killed, and any exception
                    // from a stream that is already closed is ignored.
                    p.StandardInput.Close();
                }
                catch (Exception)
                {
                }
            }

        }
        private void Capture1(object state)
        {
            StreamReader sr = (StreamReader)state;
            string buf;
            while ((buf = sr.ReadLine()) != null)
            {
                Logger.Debug("{0}", buf);
            }
        }
        private void Capture2(object state)
        {
            StreamReader sr = (StreamReader)state;
            string buf;
            while ((buf = sr.ReadLine()) != null)
            {
                Logger.Error("{0}", buf);
            }
        }

        public void StoneOn(int v)
        {
            p.StandardInput.WriteLine("stoneon " + v);
        }
        public void StoneOff(int v)
        {
            p.StandardInput.WriteLine("stoneoff " + v);
        }

        public void DokanOn(char v)
        {
            p.StandardInput.WriteLine("dokanon " + v);
        }
        /// <summary>
        /// Only the first character is used, and only if it is a letter: the mount point "E:\"
        /// sends "dokanon E", while null, empty or non-letter input sends nothing.
        /// </summary>
        public void DokanOn(string v)
        {
            if (v != null && v.Length > 0 && char.IsLetter(v[0]))
            {
                DokanOn(v[0]);
            }
        }
        public void DokanOff(char v)
        {
            p.StandardInput.WriteLine("dokanoff " + v);
        }
        /// <summary>
        /// Follows the same rule as the string overload of DokanOn: null, empty or non-letter input
        /// is ignored.
        /// </summary>
        public void DokanOff(string v)
        {
            if (v != null && v.Length > 0 && char.IsLetter(v[0]))
            {
                DokanOff(v[0]);
            }
        }

        /// <summary>
        /// The drive is upper-cased with invariant culture, so "e:" is sent as "drvon E:". A null
        /// drive throws NullReferenceException.
        /// </summary>
        public void AttachDrive(string k)
        {
            p.StandardInput.WriteLine("drvon " + k.ToUpperInvariant());
        }
        public void AttachMap(string v)
        {
            p.StandardInput.WriteLine("mapon " + v);
        }
        public void DetachDrive(string k)
        {
            p.StandardInput.WriteLine("drvoff " + k.ToUpperInvariant());
        }
        public void DetachMap(string v)
        {
            p.StandardInput.WriteLine("mapoff " + v);
        }

        /// <summary>
        /// 何もしない実装
        /// </summary>
        internal sealed class Dummy : IHelper4MacServer2
        {
            /// <summary>
            /// A single shared instance, used where a helper is required but no helper process
            /// should run.
            /// </summary>
            internal static readonly Dummy instance = new Dummy();
            public void AttachDrive(string drive)
            {
            }

            public void AttachMap(string path)
            {
            }

            public void DetachDrive(string drive)
            {
            }

            public void DetachMap(string path)
            {
            }

            public void DokanOff(string mountPoint)
            {
            }

            public void DokanOn(string mountPoint)
            {
            }

            public void Start()
            {
            }

            public void Stop()
            {
            }
        }
    }
}

using LibMisc;
using Sharpbrake.Client;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Autofac;
using Libms2.Models;

namespace Mivoto
{
    public partial class DiagNetworkForm : Form
    {
        HostEnvironment env;
        readonly IComponentContext container;
        readonly MivotoClient client;
        readonly AirbrakeNotifier airbrake;

        public DiagNetworkForm(IComponentContext container, MivotoClient client, AirbrakeNotifier airbrake)
        {
            InitializeComponent();
            this.container = container;
            this.client = client;
            this.airbrake = airbrake;
        }

        /// <summary>
        /// This may be called from the worker thread. Invoke is synchronous, so lines still appear
        /// in the order they were logged.
        /// </summary>
        void log(string message, Color textColor)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, Color>(log), message, textColor);
                return;
            }

            message = message ?? "";

            var dot = richTextBox1.TextLength;
            richTextBox1.Select(dot, 0);
            richTextBox1.AppendText(message);
            // カラーを設定せずに文字を挿入するときに色が入らなくするために選択して色を変更する？
            richTextBox1.Select(dot, message.Length);
            richTextBox1.SelectionColor = textColor;

            // Collapse the selection to the end, so the next append lands after this text. Then
            // scroll the newest line into view.
            richTextBox1.Select(richTextBox1.TextLength, 0);
            richTextBox1.ScrollToCaret();
        }

        /// <summary>
        /// This runs on the worker thread. Each host check catches its own errors, so a failed
        /// sign-in check still lets the API check run.
        /// </summary>
        private void bwDiag_DoWork(object sender, DoWorkEventArgs e)
        {
            var auth = this.env.request_host_auth ?? "";
            var api = this.env.request_host_api ?? "";
            var port = this.env.stone_host_port;

            // 認証

            try
            {
                // For example, 3 March 09:05 is shown as "3/3 09:5".
                var time = DateTime.Now.ToString("M/d HH:m");
                log($"--- {auth} への接続を検証中 {time} ---\n", Color.Black);
                // GetResponse throws WebException for error status codes, so reaching the next log
                // line means any success response. The response is disposed at once.
                var req = (HttpWebRequest) WebRequest.Create($"https://{auth}/");
                req.Headers["X-NBS-Client"] = "win";
                using (req.GetResponse())
                {
                }

                log("問題ありません。\n", Color.Black);
            }
            catch (WebException ex)
            {
                log($"エラー {ex.Message}\n", Color.Red);
                reportWebException(ex);
            }
            catch (Exception ex)
            {
                log($"エラー {ex.Message}\n", Color.Red);
            }

            // A blank line separates each host's section in the saved text.
            log("\n", Color.Black);

            // API
            {
                try
                {
                    var time = DateTime.Now.ToString("M/d HH:m");
                    log($"--- {api} への接続を検証中 {time} ---\n", Color.Black);
                    // This endpoint needs sign-in. A 401 still proves the server answered. Any
                    // other status, or no response at all, is rethrown to the outer handler below.
                    var req = (HttpWebRequest) WebRequest.Create($"https://{api}/users/me");
                    req.Headers["X-NBS-Client"] = "win";
                    try
                    {
                        using (req.GetResponse())
                        {
                        }
                    }
                    catch (WebException ex)
                    {
                        // 認証が必要な API なので、もし認証されていたら未ログイン時に 401 が返る
                        var res = ex.Response as HttpWebResponse;
                        if (res != null)
                        {
                            if (res.StatusCode != HttpStatusCode.Unauthorized)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            throw ex;
                        }
                    }

                    log("問題ありません。\n", Color.Black);
                }
                catch (WebException ex)
                {
                    log($"エラー {ex.Message}\n", Color.Red);
                    reportWebException(ex);
                }
                catch (Exception ex)
                {
                    log($"エラー {ex.Message}\n", Color.Red);
                }
            }

            log("\n", Color.Black);
        }

        /// <summary>
        /// This only prints when the server actually replied. It disposes the response. The raw
        /// header block already ends with a blank line, so no newline is added after it.
        /// </summary>
        void reportWebException(WebException err)
        {
            var res = err.Response as HttpWebResponse;
            if (res != null)
            {
                using (res)
                {
                    log("HTTP レスポンス ヘッダー\n", Color.Black);
                    log($"HTTP/{res.ProtocolVersion} {(int) res.StatusCode} {res.StatusDescription}\n", Color.Gray);
                    log(Encoding.UTF8.GetString(res.Headers.ToByteArray()), Color.Gray);
                    log("HTTP レスポンス ボディー\n", Color.Black);
                    // The body is decoded as UTF-8 whatever charset the response declares.
                    log(new StreamReader(res.GetResponseStream(), Encoding.UTF8).ReadToEnd(), Color.Gray);
                }
            }
        }

        IPAddress GetIP(string host)
        {
            var ips = Dns.GetHostAddresses(host);
            if (ips == null || ips.Length == 0)
            {
                throw new ApplicationException($"ホスト名 {host} の解決に失敗");
            }

            log($"ホスト名の解決：{host} → {String.Join(", ", (object[]) ips)}\n", Color.Black);
            return ips[0];
        }

        /// <summary>
        /// This runs on the UI thread. e.Error is set only for exceptions that escaped DoWork's own
        /// handlers. The closing line is always written.
        /// </summary>
        private void bwDiag_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                log("エラー " + e.Error.Message + "\n", Color.Red);
            }

            log("診断が完了しました。ファイルを保存して、Mivoto サポートまで送信お願いいたします。\n",
                Color.Blue);
        }

        private void DiagNetworkForm_Load(object sender, EventArgs e)
        {
            Mivoto.Util.AnalyticsShim.TrackEvent("Open network diag");
            // env must be set before the worker starts, because DoWork reads it.
            this.env = this.client.GetDesignatedHostEnv();
            bwDiag.RunWorkerAsync();
        }

        private void buttonSaveToFile_Click(object sender, EventArgs e)
        {
            saveFileDialogRtf.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ネットワークの診断.txt");
            if (saveFileDialogRtf.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // Collapse CRLF to LF first, so existing CRLF pairs are not doubled. Example:
            // "a\r\nb\nc" becomes "a\r\nb\r\nc".
            File.WriteAllText(saveFileDialogRtf.FileName, richTextBox1.Text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            MessageBox.Show(this, "保存しました。", this.Text,  MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

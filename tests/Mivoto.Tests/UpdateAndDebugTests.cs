/*
 * Drives the client's maintenance windows on a UI thread and checks what they do: an update check
 * against an appcast served by TestServer, the debug form's logging switches, clearing stored
 * digests, the network diagnosis report, and the log collector's zip and encrypted archive. The
 * helpers answer dialogs with a WinForms timer that keeps ticking while a click or a pump is
 * blocked, so each test gives the user's answers up front. Tests that change Properties.Settings
 * values or environment variables set them back in finally blocks. The Settings collection keeps
 * xunit from running this class in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Libms2;
using Libms2.Utils;
using Mivoto.Extensions;
using Mivoto.Forms.Sparkle;
using Mivoto.Usecases;
using Mivoto.Util;
using Mivoto.Util.Sparkle;
using NLog;
using NLog.Targets;
using UIParts.SparklePages;
using Xunit;
using static Mivoto.Tests.TestServer;

namespace Mivoto.Tests
{
    /// <summary>The update check, the debug options, the network diagnosis and the log collector.</summary>
    [Collection("Settings")]
    public class UpdateAndDebugTests
    {
        /// <summary>
        /// Clicks the button and answers each window that opens meanwhile with the next of the
        /// answers, the text of the button to click (Mono's save dialog: "Save"; a message box: "Yes",
        /// "No", "OK"), or closes it when there is none; returns the texts each window showed.
        /// </summary>
        static List<string> Click(Form owner, string buttonName, params string[] answers)
        {
            // Window texts in the order the windows were first seen; its count also picks which
            // answer the next window gets.
            var shown = new List<string>();
            // Snapshot of the forms already open, so only windows opened by the click are
            // answered; each new dialog is added in the tick so it is answered only once.
            var before = Application.OpenForms.Cast<Form>().ToList();
            // A modal dialog runs its own message loop, so this timer still ticks while
            // PerformClick is blocked inside it; that is how windows the click opens get reached.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Except(before).ToArray())
                    {
                        before.Add(dialog);
                        // Holds the title followed by the text of every nested control, such as a
                        // message box's label and button captions, so tests can count or inspect
                        // what appeared.
                        shown.Add(dialog.Text + " " + string.Join(" ", All(dialog).Select(c => c.Text)));
                        // shown.Count - 1 is this dialog's index, so the first new window takes
                        // answers[0]; past the end ElementAtOrDefault gives null, no button
                        // matches and the window is closed.
                        var answer = All(dialog).OfType<Button>().FirstOrDefault(b => b.Text == answers.ElementAtOrDefault(shown.Count - 1));
                        if (answer != null)
                            answer.PerformClick();
                        else
                            dialog.Close();
                    }
                };
                // Started before the click because the click does not return until the dialogs it
                // opens are closed.
                timer.Start();
                ((Button)owner.Controls.Find(buttonName, true).Single()).PerformClick();
            }
            return shown;
        }

        /// <summary>
        /// Depth-first walk in which each child comes before its own descendants; the root control
        /// itself is left out.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        /// <summary>Runs body with the environment variable set to value, then sets it back.</summary>
        static void With(string variable, string value, Action body)
        {
            // Null when the variable is unset; setting null back in finally removes the variable
            // again.
            var old = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, value);
            try { body(); }
            finally { Environment.SetEnvironmentVariable(variable, old); }
        }

        /// <summary>Runs body with a temporary folder as the local application data (Mono reads XDG_DATA_HOME).</summary>
        static void InNewDataHome(Action body)
        {
            // A random name under the temp folder, so runs never share a data home; the folder is
            // deleted recursively even when body throws.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try { With("XDG_DATA_HOME", dir, body); }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// Turns a zip into sorted "name:content" strings, so archives compare equal whatever their
        /// entry order; ZipArchive throws InvalidDataException for bytes that are not a zip, which
        /// the log collector test relies on.
        /// </summary>
        static string[] Entries(Stream zip)
        {
            using (var archive = new ZipArchive(zip))
                return archive.Entries.Select(e => e.Name + ":" + new StreamReader(e.Open()).ReadToEnd()).OrderBy(n => n).ToArray();
        }

        /// <summary>The update check as the module makes it.</summary>
        static CheckUpdateUsecase NewCheck()
        {
            // One instance is handed to every form constructor below that takes one, so they all
            // share it.
            var once = new AcceptOnceUsecase();
            var onItsThread = FormsAndResourcesTests.RunOnItsThread;
            return new CheckUpdateUsecase(new UserInterfaceFactory(() => new CheckingForUpdateForm(once), () => new UpdateErrorForm(),
                    () => new DownloadingUpdateForm(onItsThread, once), items => new NewVersionIsAvailableForm(items, onItsThread, once),
                    () => new VersionIsUpToDateForm(), () => new VersionIsSkippedByUserRequestForm()),
                new CheckUpdateUsecase.AssemblyReflectionAccessorWithAssemblyFileVersion(), new CheckUpdateUsecase.SparkleLogger());
        }

        /// <summary>Runs the check until it has shown its result; returns the dialogs it showed, each closed by the user.</summary>
        static List<string> Check(CheckUpdateUsecase check)
        {
            // Names of the modal forms, in the order they were closed.
            var shown = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Only modal forms are closed. The new-version offer is not modal, so it stays
                    // open and tests reach it through Offer() after Check returns.
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        shown.Add(dialog.GetType().Name);
                        dialog.Close();
                    }
                };
                timer.Start();
                // PumpUntil keeps processing messages while the task runs, so the timer can close
                // the dialogs the check shows.
                var task = check.Invoke();
                PumpUntil(() => task.IsCompleted, "the update check");
            }
            return shown;
        }

        [Fact]
        public void TheUpdateCheckOffersANewerVersionOfTheAppcastAndASkippedVersionStaysSkipped()
        {
            using (var server = new TestServer())
            {
                // Files written to DataDir/.updates are what the test server returns for the
                // appcast URL and for the enclosure URLs below.
                var url = "http://127.0.0.1:" + server.Web.Port;
                var updates = Directory.CreateDirectory(Path.Combine(server.DataDir, ".updates")).FullName;
                // 100000 bytes whose values run 0..255 over and over, because the cast keeps the
                // low 8 bits; this length goes into every enclosure's length attribute.
                var update = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(Path.Combine(updates, "Mivoto-1.2.0.exe"), update);
                // Rewrites the feed with one item per version. Only Mivoto-1.2.0.exe exists on
                // disk, so that is the only version the test downloads.
                void Appcast(params string[] versions) => File.WriteAllText(Path.Combine(updates, "appcast.xml"),
                    "<rss version='2.0' xmlns:sparkle='http://www.andymatuschak.org/xml-namespaces/sparkle'><channel>" + string.Concat(versions.Select(v =>
                        $"<item><enclosure url='{url}/updates/Mivoto-{v}.exe' sparkle:version='{v}' length='{update.Length}' /></item>")) + "</channel></rss>");
                NewVersionIsAvailableForm Offer() => Application.OpenForms.OfType<NewVersionIsAvailableForm>().Single();
                // The check reads AppcastUrl, so it is pointed at the test server here and set
                // back in finally.
                var appcastUrl = Properties.Settings.Default.AppcastUrl;
                Properties.Settings.Default["AppcastUrl"] = url + "/appcast.xml";
                try
                {
                    // Whatever the check stores under local application data starts empty here and
                    // is thrown away afterwards.
                    InNewDataHome(() => OnUiThread(() =>
                    {
                        // The same check serves all four steps, so the skip made in the second
                        // step is seen by the later ones.
                        var check = NewCheck();
                        // The installed version is the file version, 1.0.0.0.
                        Appcast("0.9", "1.0.0");
                        Assert.Equal(new[] { nameof(VersionIsUpToDateForm) }, Check(check));

                        Appcast("1.0.0", "1.1.0");
                        // A newer item opens the non-modal offer instead, so no modal dialog is
                        // recorded.
                        Assert.Empty(Check(check));
                        Assert.Equal("1.1.0", Offer().CurrentItem.Version);
                        // Skipping 1.1.0 closes the offer; the pump waits until it has gone before
                        // the next check.
                        All(Offer()).OfType<Button>().Single(b => b.Text == "スキップ").PerformClick();
                        PumpUntil(() => !Application.OpenForms.OfType<NewVersionIsAvailableForm>().Any(), "the offer to close");
                        // Same feed again: its highest version is the skipped one, so the check
                        // reports the skip instead of offering it.
                        Assert.Equal(new[] { nameof(VersionIsSkippedByUserRequestForm) }, Check(check));

                        // A version newer than the skipped one is offered, and its file downloads.
                        Appcast("1.1.0", "1.2.0");
                        Assert.Empty(Check(check));
                        Assert.Equal("1.2.0", Offer().CurrentItem.Version);
                        All(Offer()).OfType<Button>().Single(b => b.Text == "インストール").PerformClick();
                        // The download is done once the downloading form shows its
                        // ready-to-install page; SingleOrDefault keeps the condition false until
                        // that form exists.
                        PumpUntil(() => Application.OpenForms.OfType<DownloadingUpdateForm>().SingleOrDefault()?.GetActivePage() is ReadyToInstallPage, "the download");
                        // The file lands in the temp folder under the enclosure's file name; it is
                        // deleted so later runs start without it.
                        var downloaded = Path.Combine(Path.GetTempPath(), "Mivoto-1.2.0.exe");
                        Assert.Equal(update, File.ReadAllBytes(downloaded));
                        File.Delete(downloaded);
                        // Closing the window installs nothing.
                        Application.OpenForms.OfType<DownloadingUpdateForm>().Single().Close();
                    }));
                }
                finally
                {
                    Properties.Settings.Default["AppcastUrl"] = appcastUrl;
                }
            }
        }

        [Fact]
        public void TheDebugSwitchesChangeTheSettingsAndWhatTheLogRecords()
        {
            using (var server = new TestServer())
            {
                // The log folder lies inside the server's data folder, so Log() reads only what
                // this run writes.
                var logDir = Path.Combine(server.DataDir, "Logs");
                var settings = Properties.Settings.Default;
                var logDirPath = settings.LogDirPath;
                settings["LogDirPath"] = logDir;
                // NewClient passes its MacCli out through the callback, and LoggingSetup.Start
                // needs it.
                MacCli macCli = null;
                var client = server.NewClient(withMacCli: m => macCli = m);
                Connect(client, new ConnInfo { Host = "localhost", U = "alice", P = "s3cret" });
                LoggingSetup.Start(macCli);
                // A rule another part adds, as OnDemandConnector does for the status window (CloudSync*).
                var synced = new List<string>();
                // The configuration is read, given a rule and assigned back; assigning it to
                // LogManager.Configuration is what makes NLog apply the new rule.
                var config = LogManager.Configuration;
                config.AddRule(LogLevel.Info, LogLevel.Fatal, new MethodCallTarget("synced", (e, _) => synced.Add(e.FormattedMessage)), "CloudSync*");
                LogManager.Configuration = config;
                // The whole text of every file in the log folder, concatenated; it is empty when
                // there are no files or they are all empty.
                string Log() => string.Concat(Directory.GetFiles(logDir).Select(File.ReadAllText));
                var usersMe = $"GET http://127.0.0.1:{server.Web.Port}/users/me";
                try
                {
                    OnUiThread(() =>
                    {
                        // Runs one API call to completion while pumping messages, so the log
                        // already holds its lines at the next assertion.
                        void CallApi() { var task = client.GetUsersMeAsync(); PumpUntil(() => task.IsCompleted, "users/me"); }
                        using (var form = new DEBUGForm(client, null))
                        {
                            form.Show();
                            Assert.True(Find<RadioButton>(form, "rbNo").Checked);
                            // The REST log is hidden until Ctrl+click; on its own it records nothing.
                            Find<CheckBox>(form, "recordRestAPIAccessCheck").Checked = true;
                            Assert.True(settings.RecordRestAPIAccess);
                            CallApi();
                            // With RecordLog off, turning on the REST option alone writes nothing
                            // at all to the folder.
                            Assert.Equal("", Log());

                            // Turning the file log on is what lets the REST option take effect.
                            Find<RadioButton>(form, "rbYes").PerformClick();
                            Assert.True(settings.RecordLog);
                            CallApi();
                            Assert.Contains(usersMe, Log());

                            Find<CheckBox>(form, "recordRestAPIAccessCheck").Checked = false;
                            Assert.False(settings.RecordRestAPIAccess);
                            // Counts the matches before and after the call, because lines from
                            // earlier calls stay in the file.
                            var before = Regex.Matches(Log(), Regex.Escape(usersMe)).Count;
                            CallApi();
                            Assert.Equal(before, Regex.Matches(Log(), Regex.Escape(usersMe)).Count);

                            Find<RadioButton>(form, "rbNo").PerformClick();
                            Assert.False(settings.RecordLog);
                            // With the file log off, nothing more is written even though the REST
                            // option is back on.
                            var log = Log();
                            Find<CheckBox>(form, "recordRestAPIAccessCheck").Checked = true;
                            CallApi();
                            Assert.Equal(log, Log());

                            // The switch changed the file log only: the other rule still gets its messages.
                            LogManager.GetLogger("CloudSync").Info("a pass");
                            Assert.Equal(new[] { "a pass" }, synced);
                        }
                    });
                }
                finally
                {
                    // Both switches are turned off and saved so they don't carry into other tests;
                    // the extra target is removed and the log folder setting is restored.
                    settings.RecordLog = settings.RecordRestAPIAccess = false;
                    settings.Save();
                    LogManager.Configuration.RemoveTarget("synced");
                    settings["LogDirPath"] = logDirPath;
                }
            }
        }

        [Fact]
        public void ClearingTheDigestsEmptiesTheDigestStoreOnceConfirmed()
        {
            InNewDataHome(() =>
            {
                var alice = new DigestRegistry.OnlyAccountNotEmail("alice");
                DigestRegistry.Put(alice, "wonder", "localhost", "digest-1");
                using (var form = new DEBUGForm(null, null))
                {
                    form.Show();
                    // Answering No leaves the confirmation as the only window, and the stored
                    // digest survives.
                    Assert.Single(Click(form, "bClearDigests", "No"));
                    Assert.Equal("digest-1", DigestRegistry.Get(alice, "wonder", "localhost"));
                    // Yes on the confirmation, then OK on a second message, makes two windows;
                    // afterwards the store no longer has the digest.
                    Assert.Equal(2, Click(form, "bClearDigests", "Yes", "OK").Count);
                    Assert.Null(DigestRegistry.Get(alice, "wonder", "localhost"));
                }
            });
        }

        /// <summary>Opens the network diagnosis and waits for its report to end.</summary>
        internal static DiagNetworkForm Diagnose(MivotoClient client)
        {
            // Airbrake comes from TestServer through the static import; the caller owns the
            // returned form and disposes it.
            var form = new DiagNetworkForm(null, client, Airbrake);
            form.Show();
            PumpUntil(() => Find<RichTextBox>(form, "richTextBox1").Text.Contains("診断が完了しました"), "the diagnosis");
            return form;
        }

        [Fact]
        public void TheNetworkDiagnosisChecksTheHostsOfTheHostsDataAndSavesItsReport()
        {
            // The report and the edited hosts file are written here; the folder is deleted once
            // the server is disposed.
            var desktop = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            using (var server = new TestServer())
            {
                var at = "127.0.0.1:" + server.Web.Port;
                // Mono takes the desktop folder from this variable.
                With("XDG_DESKTOP_DIR", desktop, () => OnUiThread(() =>
                {
                    using (var form = Diagnose(server.NewClient()))
                    {
                        var report = Find<RichTextBox>(form, "richTextBox1").Text;
                        // The sign-in host answers its front page, the API host 401 without a token.
                        Assert.Equal(2, Regex.Matches(report, $"--- {Regex.Escape(at)} への接続を検証中.*\n問題ありません。\n").Count);
                        Assert.DoesNotContain("エラー", report);
                        // The save dialog, then the message that the report is saved.
                        Assert.Equal(2, Click(form, "buttonSaveToFile", "Save", "OK").Count);
                        // The saved file has CRLF line endings while the RichTextBox text uses LF,
                        // hence the Replace.
                        Assert.Equal(report.Replace("\n", "\r\n"), File.ReadAllText(Path.Combine(desktop, "ネットワークの診断.txt")));
                    }

                    // A host that does not answer: its check reports the error, the other one still runs.
                    var closed = new TcpListener(IPAddress.Loopback, 0);
                    // Listening on port 0 takes a free port, and stopping the listener straight
                    // away leaves that port refusing connections.
                    closed.Start();
                    var closedAt = "127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port;
                    closed.Stop();
                    var hostsDir = Directory.CreateDirectory(Path.Combine(desktop, "hosts")).FullName;
                    var hosts = Path.Combine(server.HostsDir, Repositories.ProvideHostDataRepository.FileName);
                    // A copy of the hosts data with only the sign-in host moved to the closed
                    // port, so one check fails while the other still reaches the server.
                    File.WriteAllText(Path.Combine(hostsDir, Path.GetFileName(hosts)), File.ReadAllText(hosts).Replace("request_host_auth: " + at, "request_host_auth: " + closedAt));
                    using (var form = Diagnose(ClientOn(hostsDir)))
                    {
                        var report = Find<RichTextBox>(form, "richTextBox1").Text;
                        Assert.Matches($"--- {Regex.Escape(closedAt)} への接続を検証中.*\nエラー .+\n", report);
                        Assert.Matches($"--- {Regex.Escape(at)} への接続を検証中.*\n問題ありません。\n", report);
                    }
                }));
            }
            Directory.Delete(desktop, true);
        }

        [Fact]
        public void TheLogCollectorZipsTheLogFolderAndItsEncryptedArchiveIsNoPlainZipAndTellsWhenNoMailerStarts()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var logDir = Directory.CreateDirectory(Path.Combine(root, "Logs")).FullName;
            var desktop = Directory.CreateDirectory(Path.Combine(root, "Desktop")).FullName;
            // One old log and one dated today; the test expects only today's to be checked at the
            // start.
            File.WriteAllText(Path.Combine(logDir, "Mivoto 2020-01-01.log"), "old");
            File.WriteAllText(Path.Combine(logDir, $"Mivoto {DateTime.Today:yyyy-MM-dd}.log"), "today");
            // The collector reads LogDirPath, so it is pointed at the temporary log folder and
            // restored in finally.
            var settingsDir = Properties.Settings.Default.LogDirPath;
            Properties.Settings.Default["LogDirPath"] = logDir;
            try
            {
                // Mono takes the desktop folder from this variable.
                With("XDG_DESKTOP_DIR", desktop, () =>
                {
                    using (var form = new LogCollectorForm())
                    {
                        form.Show();
                        var logs = (ListView)form.Controls.Find("logs", true).Single();
                        // Today's log is chosen at the start, with the Windows event logs, which wevtutil
                        // can't export here: they are left out of the zip.
                        Assert.Equal(new[] { "アプリケーション ログ", "システム ログ", $"Mivoto {DateTime.Today:yyyy-MM-dd}.log" },
                            logs.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i => i.Text));
                        // Also checks the old log, so both .log files go into the zip.
                        foreach (ListViewItem item in logs.Items)
                            item.Checked |= item.Text.EndsWith(".log");

                        // Only the save dialog opens: no error message.
                        Assert.Single(Click(form, "makeZip", "Save"));
                        // Exactly one zip must land on the desktop folder.
                        var zip = File.ReadAllBytes(Directory.GetFiles(desktop, "*.zip").Single());
                        Assert.Equal(new[] { "Mivoto 2020-01-01.log:old", $"Mivoto {DateTime.Today:yyyy-MM-dd}.log:today" }, Entries(new MemoryStream(zip)));

                        Assert.Single(Click(form, "makeAes", "Save"));
                        // The staging folder and the plain zip are gone: only the encrypted archive stays.
                        Assert.Equal(new[] { ".aes" }, Directory.GetFileSystemEntries(desktop).Select(Path.GetExtension));
                        var aes = File.ReadAllBytes(Directory.GetFiles(desktop, "*.zip.aes").Single());
                        // The encrypted bytes no longer read as a zip.
                        Assert.Throws<InvalidDataException>(() => Entries(new MemoryStream(aes)));
                        // Decrypting with the encoder's own codec gives back exactly the entries
                        // of the plain zip.
                        using (var decrypted = new CryptoStream(new MemoryStream(aes), MailAttachmentEncoder.Codec().CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            var plain = new MemoryStream();
                            decrypted.CopyTo(plain);
                            plain.Position = 0;
                            Assert.Equal(Entries(new MemoryStream(zip)), Entries(plain));
                        }

                        // No mailer here (no MAPI32.DLL): the mail button says so once the zip is made.
                        Assert.Equal(new[] { "MessageBoxForm:" + strings.MailerLaunchFailed },
                            MountTests.Dialogs(form, () => ((Button)form.Controls.Find("mailZip", true).Single()).PerformClick()));
                    }
                });
            }
            finally
            {
                // Restored before the temporary folders are deleted.
                Properties.Settings.Default["LogDirPath"] = settingsDir;
                Directory.Delete(root, true);
            }
        }
    }
}

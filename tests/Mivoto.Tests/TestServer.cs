using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Libms2;
using Mivoto.Repositories;
using Mivoto.Usecases;
using Mivoto.Util;
using MivotoServer;
using Newtonsoft.Json.Linq;
using Sharpbrake.Client;
using Xunit;

// The forms of these tests share one X display and the PSt values: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mivoto.Tests
{
    /// <summary>
    /// The service's stand-in (web API, and AFP when asked) over a data folder of its own in a
    /// temporary folder, with the hosts data that names it "localhost"; and the helpers the tests
    /// of every area share: a MivotoClient on it, signing in, the UI thread.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        /// <summary>
        /// alice signs in with a password, bob also with a one-time code sent by mail; their team
        /// and its projects (each a folder of the data folder).
        /// </summary>
        public const string Data = @"{
  'users': [
    {'id': 'u1', 'login': 'alice', 'password': 's3cret', 'name': 'Alice Liddell', 'email': 'alice@example.com', 'role': 'member'},
    {'id': 'u2', 'login': 'bob', 'password': 'b0b', 'name': 'Bob', 'email': 'bob@example.com', 'role': 'member', 'onetime': 'hotp'}],
  'projects': [
    {'name': 'Alpha', 'members': [{'login': 'alice', 'role': 'manager'}, {'login': 'bob', 'role': 'readwrite'}]},
    {'name': 'Beta', 'members': [{'login': 'alice', 'role': 'readonly_download'}]},
    {'name': 'Old', 'archive': true, 'members': [{'login': 'alice', 'role': 'manager'}]}],
  'enterprise': {'id': '1', 'name': 'Wonderland', 'domain': 'localhost', 'account': 'wonder', 'plan': '2021', 'mivoto_type': 0,
    'storage_type': 'BLOCK STORAGE', 'settings': {'item_mails': {'default_limit': 3, 'max_limit': 10}, 'entire': {'with_sama': true},
      'templates': {'item_mail_title': 'Files', 'item_mail_message': 'Hello\nHere they are.'},
      'share_link': {'enabled': true, 'create_share_link': true}}}
}";

        public static readonly AirbrakeNotifier Airbrake = new AirbrakeNotifier(new AirbrakeConfig());

        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "mivoto-" + Guid.NewGuid().ToString("N"));
        public readonly WebApi Web;
        public readonly AfpServer Afp;

        /// <summary>
        /// The shell entries of the drives its clients mount (cleared at the end), and the shell
        /// endpoint they name.
        /// </summary>
        public readonly Dokannp3Remote Drives = new Dokannp3Remote(Airbrake);
        public readonly MivotoEndPointServer EndPoint = new MivotoEndPointServer(Airbrake);

        /// <summary>
        /// The data is Data as edit leaves it; afp also starts the AFP part (and the shell
        /// endpoint that its drives name).
        /// </summary>
        public TestServer(Action<JObject> edit = null, bool afp = false)
        {
            Directory.CreateDirectory(HostsDir);
            var data = JObject.Parse(Data);
            edit?.Invoke(data);
            foreach (var project in data["projects"] ?? new JArray())
                Directory.CreateDirectory(Path.Combine(DataDir, (string)project["name"]));
            File.WriteAllText(Path.Combine(DataDir, "server.json"), data.ToString());
            if (afp)
            {
                Afp = new AfpServer(DataDir, 0);
                Afp.Start();
                EndPoint.Start(_ => { });
            }
            Web = new WebApi(DataDir, 0, Afp?.Port ?? -1);
            Web.Start();
            var at = "127.0.0.1:" + Web.Port;
            File.WriteAllText(Path.Combine(HostsDir, ProvideHostDataRepository.FileName),
                $"aliasnames: {{}}\nlocalhost:\n  request_protocol: http\n  request_host_base: {at}\n  request_host_auth: {at}\n" +
                $"  request_host_api: {at}\n  request_client_id: test\n  request_client_secret: test\n");
        }

        /// <summary>
        /// Where the client finds the hosts data (beside Mivoto.exe in the program).
        /// </summary>
        public string HostsDir => Path.Combine(DataDir, ".client");

        public MivotoClient NewClient(CliTok tok = null, Action<MacCli> withMacCli = null) => ClientOn(HostsDir, tok, withMacCli, this);

        /// <summary>
        /// A client made the way the module makes it; withMacCli gets its MacCli.
        /// </summary>
        public static MivotoClient ClientOn(string hostsDir, CliTok tok = null, Action<MacCli> withMacCli = null, TestServer server = null)
        {
            var cnf = new CliCnf();
            tok = tok ?? new CliTok();
            var macCli = new MacCli(cnf, tok, Airbrake);
            withMacCli?.Invoke(macCli);
            return new MivotoClient(macCli, cnf, tok, new CliTokUtil(tok),
                new ProvideHostDataRepository(() => YCodec.Codec().CreateDecryptor(), () => hostsDir),
                new VerifyEnterpriseFeatureUsecase(), Airbrake,
                server?.Drives ?? new Dokannp3Remote(Airbrake), server?.EndPoint ?? new MivotoEndPointServer(Airbrake));
        }

        /// <summary>
        /// Connects and waits for the end: MivotoLoginDone, or the connection's error thrown.
        /// </summary>
        public static void Connect(MivotoClient client, ConnInfo connInfo)
        {
            using (var end = new ManualResetEventSlim())
            {
                EventHandler done = (s, e) => end.Set();
                EventHandler progress = (s, e) => { if (client.ConnProgress == -100) end.Set(); };
                client.MivotoLoginDone += done;
                client.ConnProgressChanged += progress;
                client.Conn2Mivoto(connInfo);
                Assert.True(end.Wait(TimeSpan.FromSeconds(30)), "The connection did not end");
                client.MivotoLoginDone -= done;
                client.ConnProgressChanged -= progress;
            }
            if (client.ConnProgress == -100) throw client.LastConnError;
        }

        public MivotoClient LogIn(string login, string password, CliTok tok = null)
        {
            var client = NewClient(tok);
            Connect(client, new ConnInfo { Host = "localhost", U = login, P = password });
            return client;
        }

        /// <summary>
        /// What is posted to the UI thread runs there when PumpUntil pumps; what is sent from
        /// another thread too, the sender waiting for it. (Mono's WinForms context posts to the
        /// first thread that made one, so each test's thread has this one and the controls do not
        /// install theirs.)
        /// </summary>
        private sealed class UiContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
            private readonly Thread ui = Thread.CurrentThread;

            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == ui)
                {
                    d(state);
                    return;
                }
                Exception error = null;
                using (var done = new ManualResetEventSlim())
                {
                    Posted.Enqueue(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    if (!done.Wait(TimeSpan.FromSeconds(60)))
                        throw new TimeoutException("The UI thread did not run what was sent to it");
                }
                if (error != null) throw error;
            }
        }

        /// <summary>
        /// Runs body on a UI thread of its own, where what is posted to its synchronization
        /// context runs as PumpUntil pumps, and throws what body threw.
        /// </summary>
        public static void OnUiThread(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(120)), "The UI thread did not end");
            if (error != null) throw new Exception("On the UI thread", error);
        }

        /// <summary>
        /// Pumps the UI thread's messages until done says so.
        /// </summary>
        public static void PumpUntil(Func<bool> done, string what, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "Timed out waiting: " + what);
                Application.DoEvents();
                RunPosted();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs what was posted to the UI thread (a modal dialog's loop does not).
        /// </summary>
        public static void RunPosted()
        {
            if (SynchronizationContext.Current is UiContext ui)
                while (ui.Posted.TryDequeue(out var posted))
                    posted();
        }

        /// <summary>
        /// The control of that name under root.
        /// </summary>
        public static T Find<T>(Control root, string name) where T : Control =>
            root.Controls.Find(name, true).OfType<T>().Single();

        public void Dispose()
        {
            Web.Stop();
            Afp?.Stop();
            EndPoint.Stop();
            Drives.Clear();
            Directory.Delete(DataDir, true);
        }
    }
}

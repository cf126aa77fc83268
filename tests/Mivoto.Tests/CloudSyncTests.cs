using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using LibSync;
using LibSync.Helpers;
using LiteDB;
using Microsoft.Win32;
using Mivoto.Forms;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume2;
using Mivoto.Properties;
using Mivoto.Usecases;
using Mivoto.Usecases.CloudSync;
using Mivoto.Util;
using Mivoto.Util.CloudSync;
using Mivoto.Util.CloudSync.Helpers;
using Mivoto.Util.CloudSync3;
using Mivoto.Util.CloudSyncStatus;
using Mivoto.Util.MivotoSync;
using Mivoto.Util.Resume2;
using Mivoto.Util.ShellSpec;
using LibRegistryShared.Helpers;
using UIParts;
using Vanara.PInvoke;
using Xunit;
using static Mivoto.Tests.TestServer;

namespace Mivoto.Tests
{
    /// <summary>
    /// Cloud sync (MivotoSync) jobs on a temporary sync root, on the Cloud Files stand-in and the
    /// service's stand-in.
    /// </summary>
    [Collection("Settings")]
    public class CloudSyncTests : IDisposable
    {
        /// <summary>
        /// Key of the single config row inserted here and in the unlink test. The tests log in as
        /// alice on localhost.
        /// </summary>
        private const string Tenant = "localhost:alice";
        /// <summary>
        /// A fresh folder per test instance, so no two tests ever share a sync root.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mivoto-sync-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _balloons = new List<string>();
        /// <summary>
        /// Incremented from status callbacks that may run off the test thread; Interlocked keeps
        /// concurrent increments from being lost.
        /// </summary>
        private int _passes;
        /// <summary>
        /// Time of the latest status change. One test waits until no change has come for six
        /// seconds.
        /// </summary>
        private DateTime _statusAt;

        public CloudSyncTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Resetting the root to a plain directory clears flags such as ReadOnly that sync
            // setup may leave on it, which could make the recursive delete fail.
            if (Directory.Exists(Root))
                File.SetAttributes(Root, FileAttributes.Directory);
            Directory.Delete(_dir, true);
            // These settings are shared by every test in the "Settings" collection and saved to
            // disk, so each test restores the values any test may change.
            Settings.Default.UseMivotoSync = false;
            Settings.Default.LastSyncUserHash = "";
            Settings.Default.ConfirmToUseMivotoSync = 0;
            Settings.Default.DoNotAskAgainSuggestPlanUpgrade = false;
            Settings.Default.Save();
        }

        private string Root => Path.Combine(_dir, "MivotoSync");

        /// <summary>
        /// Joins segments below the root: Local("Alpha", "a.txt") gives &lt;root&gt;\Alpha\a.txt.
        /// </summary>
        private string Local(params string[] names) => Path.Combine(new[] { Root }.Concat(names).ToArray());

        private class Balloons : INotificationWindow
        {
            internal Action<string> Shown;
            /// <summary>
            /// Only the title is recorded; tests compare titles against Strings2 values.
            /// </summary>
            public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon) => Shown(tipTitle);
        }

        /// <summary>
        /// The sync pieces as the module joins them to the signed-in client, with the sync root's
        /// config in the test's folder.
        /// </summary>
        private Autofac.IContainer Join(MivotoClient client, Action<ContainerBuilder> more = null)
        {
            // In-memory database, so the config collection lasts only as long as this container.
            var db = new LiteDatabase(new MemoryStream());
            db.Mapper.Entity<MivotoSyncConfig>().Id(x => x.Tenant, false);
            var configs = db.GetCollection<MivotoSyncConfig>();
            configs.Insert(new MivotoSyncConfig { Tenant = Tenant, SyncRootDir = _dir, RelativeRootDir = "MivotoSync", NamespaceCLSID = Guid.NewGuid() });
            // Starts as in progress, so every Successful seen is one the engine published. The
            // first one marks the end of the first pass.
            var primary = new BehaviorSubject<IPrimaryCloudSyncStatus>(new InProgress(0, null, true));
            primary.OfType<Successful>().Subscribe(_ => Interlocked.Increment(ref _passes));
            primary.Subscribe(_ => _statusAt = DateTime.Now);
            // Captured once. Off a UI thread there is no current context, and a plain one posts
            // work to the thread pool.
            var ui = SynchronizationContext.Current ?? new SynchronizationContext();

            var b = new ContainerBuilder();
            b.RegisterInstance(client).AsSelf().AsImplementedInterfaces();
            b.RegisterInstance(configs);
            b.RegisterInstance(primary);
            b.RegisterInstance(new BehaviorSubject<ISecondaryCloudSyncStatus>(null));
            // Registered under both interfaces, so writers and readers resolve the same subject.
            b.RegisterInstance(new Subject<SynchronizeLog>()).As<ISubject<SynchronizeLog>, IObservable<SynchronizeLog>>();
            b.RegisterInstance(new Subject<OpenSyncRoot>()).AsImplementedInterfaces();
            b.RegisterInstance(new Subject<OpenCloudSyncStatus>()).AsImplementedInterfaces();
            b.RegisterInstance(new GetUIThreadSynchronizationContextUsecase(() => ui));
            b.RegisterInstance(new GetAppVersionUsecase(() => "1.0"));
            b.RegisterInstance(new Balloons { Shown = _balloons.Add }).As<INotificationWindow>();
            // Upload state is kept in its own in-memory database, apart from the configs.
            b.RegisterInstance(new SaveToDb(new LiteDatabase(new MemoryStream()))).As<Uploader.ISave>();
            b.RegisterInstance(Airbrake);
            // Created lazily, so it captures the context current on the thread that first resolves
            // it. SingleInstance then keeps that one.
            b.Register(_ => new RunOnUIThread(SynchronizationContext.Current)).SingleInstance();
            b.RegisterType<PenaltyTimer>().As<IPenaltyTimer>();
            // SingleInstance: every consumer shares one engine, uploader and helper. This lets a
            // test resolve SyncEngine3 and get the instance the others use.
            b.RegisterTypes(typeof(SyncEngine3), typeof(CloudEngine1), typeof(ManageMivotoSyncConfigUsecase), typeof(ManualUnregister),
                typeof(ManageMivotoSyncRootFolderUsecase), typeof(RemoveTenantContentsUsecase), typeof(DummyDeleteTenantSyncData),
                typeof(ComparePathUsecase), typeof(FileIdentityConverterUsecase), typeof(Uploader), typeof(TaskObserver), typeof(ParaWork),
                typeof(GetSha1Usecase), typeof(RecoverMyfolderUsecase), typeof(FileModifier), typeof(DriveHelper), typeof(QualificationTestUsecase),
                typeof(ConfirmToUseMivotoSyncUsecase), typeof(GetLoggedInUserHashUsecase), typeof(Sha256Usecase), typeof(GetCsvWriterUsecase),
                typeof(NavigateFileWithExplorerUsecase), typeof(SuggestPlanUpgrade)).AsSelf().AsImplementedInterfaces().SingleInstance();
            // Forms have the default lifetime, so each resolve makes a new window.
            b.RegisterTypes(typeof(ConfirmToUseMivotoSyncForm), typeof(CloudSyncForm), typeof(ErrorDetailsForm), typeof(SuggestPlanUpgradeForm));
            // Lets a test add registrations; in Autofac a later registration of a service wins.
            more?.Invoke(b);
            return b.Build();
        }

        /// <summary>
        /// An IOException counts as "not yet", because files under sync can be briefly locked. Any
        /// other exception fails the wait at once. The default limit is 40 seconds.
        /// </summary>
        private static void Until(Func<bool> done, string what, int seconds = 40) =>
            Assert.True(SpinWait.SpinUntil(() => { try { return done(); } catch (IOException) { return false; } }, TimeSpan.FromSeconds(seconds)), "Timed out waiting: " + what);

        /// <summary>
        /// The engine's lookup of a local item; null until the item is there.
        /// </summary>
        private static MivotoObjectInfo InfoOf(SyncEngine3 engine, string path) =>
            File.Exists(path) || Directory.Exists(path) ? engine.GetMivotoObjectInfo(path) : null;

        private static string ServerText(TestServer server, string rel)
        {
            var file = Path.Combine(server.DataDir, rel);
            // Null when the service has no such file, e.g. after a delete or before an upload
            // finishes.
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>
        /// What the program does when the session ends (MivotoClient's MivotoDisconn).
        /// </summary>
        private static void Disconnect(MivotoClient client) =>
            ((EventHandler)typeof(MivotoClient).GetField(nameof(MivotoClient.MivotoDisconn), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client))(client, EventArgs.Empty);

        /// <summary>
        /// Raises the link click through the protected OnLinkClicked. Single throws unless the
        /// control holds exactly one LinkLabel.
        /// </summary>
        private static void Click(Control control) =>
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control.Controls.OfType<LinkLabel>().Single(), new object[] { new LinkLabelLinkClickedEventArgs(null) });

        /// <summary>
        /// Keeps pumping messages for the whole period instead of sleeping, so work posted to the
        /// UI thread still runs.
        /// </summary>
        private static void PumpFor(int milliseconds)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            PumpUntil(() => DateTime.Now > until, "time");
        }

        [Fact]
        public void TurningSyncOnAsksOnceAndTheFirstPassMakesMyFolderAndTheProjects()
        {
            using (var server = new TestServer())
                OnUiThread(() =>
                {
                    var client = server.NewClient();
                    using (var c = Join(client, b => b.RegisterType<OnDemandConnector>().AsImplementedInterfaces().SingleInstance()))
                    {
                        client.Conn2Mivoto(new ConnInfo { Host = "localhost", U = "alice", P = "s3cret" });
                        PumpUntil(() => Application.OpenForms.OfType<ConfirmToUseMivotoSyncForm>().Any(), "the question");
                        var ask = Application.OpenForms.OfType<ConfirmToUseMivotoSyncForm>().Single();
                        // Remember is checked before Yes so the answer is stored. The test then
                        // expects 6 in ConfirmToUseMivotoSync.
                        ask._remember.Checked = true;
                        ask._yes.PerformClick();
                        var names = new[] { "Alpha", "Beta", "Old", Strings2.マイフォルダ };
                        PumpUntil(() => _passes > 0, "the first pass");
                        Assert.Equal(names.OrderBy(n => n), Directory.GetFileSystemEntries(Root).Select(Path.GetFileName).OrderBy(n => n));
                        var engine = c.Resolve<SyncEngine3>();
                        Assert.True(InfoOf(engine, Local(Strings2.マイフォルダ)).IsHome);
                        Assert.Equal(server.Web.IdOf("Beta"), InfoOf(engine, Local("Beta")).Id);
                        Assert.True(Settings.Default.UseMivotoSync);
                        Assert.Equal(6, Settings.Default.ConfirmToUseMivotoSync);
                        // The stored hash identifies the user who agreed, which is what lets the
                        // same user's next session skip the question.
                        Assert.Equal(c.Resolve<GetLoggedInUserHashUsecase>().GetLoggedInUserHash(), Settings.Default.LastSyncUserHash);

                        // The next session of the same user syncs without asking.
                        Disconnect(client);
                        // Gives the disconnect time to finish before logging in again.
                        PumpFor(1000);
                        // Snapshot, so the wait below needs a new pass rather than one already
                        // counted.
                        var passes = _passes;
                        client.Conn2Mivoto(new ConnInfo { Host = "localhost", U = "alice", P = "s3cret" });
                        PumpUntil(() => _passes > passes, "the next session's pass");
                        Assert.Empty(Application.OpenForms.OfType<ConfirmToUseMivotoSyncForm>());
                        Disconnect(client);
                        PumpFor(1000);
                    }
                });
        }

        /// <summary>
        /// alice's engine on the test's root, after its first pass and a full one that made these
        /// files (path, content) of the service placeholders.
        /// </summary>
        private async Task<(Autofac.IContainer, SyncEngine3, CancellationTokenSource)> StartAsync(TestServer server, params (string, string)[] files)
        {
            // Written on the service before login, so the full pass makes placeholders for them.
            foreach (var (rel, text) in files)
                File.WriteAllText(Path.Combine(server.DataDir, rel), text);
            var c = Join(server.LogIn("alice", "s3cret"));
            var session = new CancellationTokenSource();
            var engine = c.Resolve<SyncEngine3>();
            await engine.ActivateAsync(session.Token);
            // The first pass must end before the full sync is triggered.
            Until(() => _passes > 0, "the first pass");
            engine.TriggerFullSync();
            // Tuple paths use '/' and are split into segments for Local.
            Until(() => files.All(file => InfoOf(engine, Local(file.Item1.Split('/'))) != null), "the placeholders");
            return (c, engine, session);
        }

        [Fact]
        public async Task OpeningAPlaceholderFillsItWithTheServersLatestAndNewAndChangedFilesGoToTheServerOnce()
        {
            using (var server = new TestServer())
            {
                var (c, engine, session) = await StartAsync(server, ("Alpha/a.txt", "hello"));
                using (c)
                {
                    // Opening the placeholder hydrates it from the service.
                    CloudFilter.Open(Local("Alpha", "a.txt"));
                    Assert.Equal("hello", File.ReadAllText(Local("Alpha", "a.txt")));
                    // Changed on the service: a full pass drops the old data, and the next open fetches the new.
                    File.WriteAllText(Path.Combine(server.DataDir, "Alpha", "a.txt"), "hello again");
                    engine.TriggerFullSync();
                    // Keeps reopening until the new content arrives, because the full pass runs in
                    // the background.
                    Until(() =>
                    {
                        CloudFilter.Open(Local("Alpha", "a.txt"));
                        return File.ReadAllText(Local("Alpha", "a.txt")) == "hello again";
                    }, "the service's change");

                    // Each new file is uploaded once: the placeholder made of one cancels no upload that follows.
                    var uploads = new List<string>();
                    var config = NLog.LogManager.Configuration ?? new NLog.Config.LoggingConfiguration();
                    // Only messages from the CloudSyncEngine.Upload logger are captured, so
                    // uploads can be counted.
                    config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, new NLog.Targets.MethodCallTarget("uploads", (e, _) => uploads.Add(e.FormattedMessage)), "CloudSyncEngine.Upload");
                    NLog.LogManager.Configuration = config;
                    File.WriteAllText(Local("Alpha", "new.txt"), "new");
                    File.WriteAllText(Local(Strings2.マイフォルダ, "memo.txt"), "mine");
                    foreach (var name in new[] { "x1.bin", "x2.bin" })
                        File.WriteAllBytes(Local("Alpha", name), new byte[8 << 20]);
                    CloudFilter.Write(Local("Alpha", "a.txt"), Encoding.UTF8.GetBytes("changed"));
                    Until(() => InfoOf(engine, Local("Alpha", "new.txt"))?.Id == server.Web.IdOf("Alpha/new.txt"), "the upload");
                    Assert.Equal("new", ServerText(server, "Alpha/new.txt"));
                    // My folder is stored on the service under .home/alice.
                    Until(() => ServerText(server, ".home/alice/memo.txt") == "mine", "the upload into My folder");
                    Until(() => InfoOf(engine, Local("Alpha", "x1.bin"))?.Id != null && InfoOf(engine, Local("Alpha", "x2.bin"))?.Id != null, "the larger uploads");
                    NLog.LogManager.Configuration.RemoveTarget("uploads");
                    // Four new files were written (new.txt, memo.txt, x1.bin, x2.bin). A repeated
                    // upload would push this prefix count above four.
                    Assert.Equal(4, uploads.Count(m => m.StartsWith("新規ファイル")));
                    Until(() => ServerText(server, "Alpha/a.txt") == "changed", "the change");
                    Assert.Contains(server.Web.Events(), e => (string)e["action"] == "modify");
                    session.Cancel();
                }
            }
        }

        [Fact]
        public async Task RenamesAndDeletesGoToTheServerUnlessTheRoleForbidsThemAndRemoteFilesComeAfterThePass()
        {
            using (var server = new TestServer())
            {
                var (c, engine, session) = await StartAsync(server, ("Alpha/old.txt", "o"), ("Alpha/gone.txt", "g"), ("Beta/keep.txt", "k"));
                using (c)
                {
                    // Checked right after the call with no wait, so the rename must reach the
                    // service within the call.
                    CloudFilter.Rename(Local("Alpha", "old.txt"), Local("Alpha", "new name.txt"));
                    Assert.Equal("o", ServerText(server, "Alpha/new name.txt"));
                    Assert.Null(ServerText(server, "Alpha/old.txt"));
                    CloudFilter.Delete(Local("Alpha", "gone.txt"));
                    Assert.Null(ServerText(server, "Alpha/gone.txt"));

                    // Beta is read only for alice: the delete is refused and she is told why.
                    Assert.Throws<IOException>(() => CloudFilter.Delete(Local("Beta", "keep.txt")));
                    Assert.True(File.Exists(Local("Beta", "keep.txt")));
                    Assert.Equal("k", ServerText(server, "Beta/keep.txt"));
                    Assert.Equal(new[] { Strings2.このファイルは削除できません }, _balloons);

                    // A file added on the service (here by alice elsewhere) comes with the event log,
                    // once the local changes have been synced.
                    Until(() => c.Resolve<BehaviorSubject<IPrimaryCloudSyncStatus>>().Value is Successful && DateTime.Now - _statusAt > TimeSpan.FromSeconds(6), "the local changes' passes");
                    var elsewhere = Path.Combine(_dir, "remote.txt");
                    File.WriteAllText(elsewhere, "r");
                    // Uploads straight to the service into My folder, as from another device. The
                    // new RootId makes it a new file.
                    await c.Resolve<IUploader2>().StartAsync(new UpRoot { RootId = Guid.NewGuid(), RootParentId = MivotoClient.MyFolderIdForStorm, RootFilePath = elsewhere },
                        new ProgressReporter());
                    // Arrives through the event log as a placeholder under マイフォルダ.
                    Until(() => InfoOf(engine, Local(Strings2.マイフォルダ, "remote.txt")) != null, "the remote file's placeholder");
                    session.Cancel();
                }
            }
        }

        [Fact]
        public void TheStatusWindowSyncsNowAndItsFailureIsListedAndSavedAsCsv()
        {
            using (var server = new TestServer())
                OnUiThread(() =>
                {
                    var client = server.NewClient();
                    client.Conn2Mivoto(new ConnInfo { Host = "localhost", U = "alice", P = "s3cret" });
                    PumpUntil(() => client.Ready, "login");
                    using (var c = Join(client))
                    using (var form = c.Resolve<CloudSyncForm>())
                    {
                        var session = new CancellationTokenSource();
                        // Not awaited: the form drives the test while activation runs.
                        _ = c.Resolve<SyncEngine3>().ActivateAsync(session.Token);
                        form.Show();
                        var successful = Find<SyncSuccessfulControl>(form, "_syncSuccessful");
                        PumpUntil(() => _passes > 0 && successful.Visible, "the first pass");

                        File.WriteAllText(Path.Combine(server.DataDir, "Alpha", "x.txt"), "x");
                        var passes = _passes;
                        // The link on the successful control is the "Sync now" action.
                        Click(successful);
                        PumpUntil(() => _passes > passes && successful.Visible && File.Exists(Local("Alpha", "x.txt")), "the pass of Sync now");

                        // With the web service stopped, the next pass fails.
                        server.Web.Stop();
                        Click(successful);
                        var failure = Find<SyncFailureControl>(form, "_syncFailure");
                        PumpUntil(() => failure.Visible, "the failure");
                        Assert.Equal(1, failure.ErrorCount);
                        Click(failure);
                        var details = Application.OpenForms.OfType<ErrorDetailsForm>().Single();
                        Assert.Equal(new[] { Strings2.内部エラー }, Find<ListView>(details, "_report").Items.Cast<ListViewItem>().Select(i => i.Text));

                        // The user picks the test's folder in the save dialog (Mono's own) and saves.
                        T Field<T>(string name) => (T)typeof(ErrorDetailsForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(details);
                        Field<SaveFileDialog>("_saveCsvTo").InitialDirectory = _dir;
                        // The save dialog is modal and blocks this call. The timer keeps ticking
                        // inside its message loop and presses Save. Disposing the timer stops it
                        // afterwards.
                        using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                        {
                            timer.Tick += (s, e) =>
                            {
                                // ToArray snapshots the open forms, because pressing Save closes
                                // the dialog and changes the collection.
                                foreach (var save in Application.OpenForms.Cast<Form>().ToArray().SelectMany(All).OfType<Button>().Where(button => button.Text == "Save"))
                                    save.PerformClick();
                            };
                            timer.Start();
                            // The saved file is then shown in Explorer, which is not here: that is logged.
                            Field<ToolStripMenuItem>("_saveToCsv").PerformClick();
                        }
                        // The file name the form proposes, saved in _dir through InitialDirectory.
                        var csv = Path.Combine(_dir, "同期エラーリスト.csv");
                        var lines = File.ReadAllLines(csv);
                        // Header row with every field quoted.
                        Assert.Equal("\"FileName\",\"Action\",\"ErrorSummary\",\"Resolution\",\"Exception\"", lines[0]);
                        Assert.StartsWith($"\"{Strings2.内部エラー}\",\"{Strings2.同期}\",\"", lines[1]);
                        details.Close();
                        session.Cancel();
                        // Lets the cancelled session wind down before the container and form are
                        // disposed.
                        PumpFor(1000);
                    }
                });
        }

        /// <summary>
        /// Every descendant of c, depth first, not including c itself.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        [Fact]
        public void APlanWithoutSyncSuggestsTheUpgradeUntilToldNotToAskAgain()
        {
            // The service's enterprise data is changed so the plan offers no sync.
            using (var server = new TestServer(data => data["enterprise"]["mivoto_type"] = 1))
                OnUiThread(() =>
                {
                    var client = server.NewClient();
                    using (var c = Join(client, b => b.RegisterType<OnDemandConnector>().AsImplementedInterfaces().SingleInstance()))
                    {
                        client.Conn2Mivoto(new ConnInfo { Host = "localhost", U = "alice", P = "s3cret" });
                        PumpUntil(() => client.Ready, "login");
                        var suggestion = c.Resolve<IObjectStorageExtendedUsecase>();
                        suggestion.InitializeObjectStorageAsync();
                        PumpUntil(() => Application.OpenForms.OfType<SuggestPlanUpgradeForm>().Any(), "the suggestion");
                        // The plan has no sync, so sync is not offered.
                        Assert.Empty(Application.OpenForms.OfType<ConfirmToUseMivotoSyncForm>());
                        var form = Application.OpenForms.OfType<SuggestPlanUpgradeForm>().Single();
                        form._neverAsk.Checked = true;
                        form._close.PerformClick();
                        Assert.True(Settings.Default.DoNotAskAgainSuggestPlanUpgrade);

                        // Asked again after the choice is saved: no form may appear.
                        suggestion.InitializeObjectStorageAsync();
                        PumpFor(1000);
                        Assert.Empty(Application.OpenForms.OfType<SuggestPlanUpgradeForm>());
                    }
                });
        }

        [Fact]
        public async Task UnlinkingRemovesTheRootsPlaceholdersAndRegistrationAndClearsTheSettings()
        {
            // A tenant's sync root as SyncEngine3 activates it: its config, its Explorer folder and
            // its registration, with a folder and a file placeholder, and a file of the user's own.
            var db = new LiteDatabase(new MemoryStream());
            db.Mapper.Entity<MivotoSyncConfig>().Id(x => x.Tenant, false);
            var configs = db.GetCollection<MivotoSyncConfig>();
            var clsid = Guid.NewGuid();
            configs.Insert(new MivotoSyncConfig { Tenant = Tenant, SyncRootDir = _dir, RelativeRootDir = "MivotoSync", NamespaceCLSID = clsid });
            var root = Path.Combine(_dir, "MivotoSync");
            Directory.CreateDirectory(root);
            // Disposed at once. The test later checks that Unlink removed its CLSID key.
            new CloudShellIntegration(clsid, "Mivoto", root, "Mivoto.exe", true, 66U, FileAttributes.ReadOnly | FileAttributes.Directory, 40U, 0xF080004D, 1U, true, false).Dispose();
            var identity = new FileIdentityConverterUsecase();
            // Kept so that, after unlinking, a second unregister can prove the registration is
            // gone.
            var engine2 = await new CloudEngine1().RegisterAsync(Guid.NewGuid(), root, "MivotoSync_3_2", "1.0", false, true, false);
            // Placeholders are made while connected, and the connection is closed before
            // unlinking.
            using (var engine3 = await engine2.ConnectAsync(new CloudCallback()))
            {
                engine3.CreateNotInSyncFolderPlaceholder(Path.Combine(root, "docs"),
                    identity.Serialize(new FileIdentity { Id = "f1", IsFolder = true, Constraint = FileConstraint.EditorOrGreater }), DateTime.UtcNow, true);
                engine3.CreateInSyncFilePlaceholder(Path.Combine(root, "docs", "a.txt"),
                    identity.Serialize(new FileIdentity { Id = "a1", Size = 3, Constraint = FileConstraint.CanAll }), 3, DateTime.UtcNow);
            }
            Directory.CreateDirectory(Path.Combine(root, "mine"));
            // A plain local file, not a placeholder; unlinking must keep it.
            File.WriteAllText(Path.Combine(root, "mine", "keep.txt"), "local");
            Settings.Default.UseMivotoSync = true;
            Settings.Default.LastSyncUserHash = "hash";

            // Built by hand without the container, using the dummy tenant-data delete.
            new UnlinkMivotoSyncUsecase(
                new ManageMivotoSyncConfigUsecase(configs, new ManualUnregister(), new ManageMivotoSyncRootFolderUsecase()),
                new RemoveTenantContentsUsecase(new Lazy<IDeleteTenantSyncData>(() => new DummyDeleteTenantSyncData()), new ComparePathUsecase()))
                .Unlink();

            Assert.Equal(0, configs.Count());
            // Placeholders go with the folders they empty; what the user has locally stays.
            Assert.False(Directory.Exists(Path.Combine(root, "docs")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(root, "mine", "keep.txt")));
            // Throws because Unlink already removed this registration.
            await Assert.ThrowsAsync<Win32Exception>(() => engine2.UnregisterAsync());
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\CLSID\" + clsid.ToString("B")))
                Assert.Null(key);
            Assert.False(Settings.Default.UseMivotoSync);
            // Cleared to null, not to an empty string.
            Assert.Null(Settings.Default.LastSyncUserHash);
        }
    }
}

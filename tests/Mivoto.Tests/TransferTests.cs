using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using Autofac.Features.AttributeFilters;
using LiteDB;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume2;
using Mivoto.Interfaces.Resume2.DL;
using Mivoto.Storm;
using Mivoto.Util;
using Mivoto.Util.Resume;
using Mivoto.Util.Resume2;
using Mivoto.Util.Resume2.DL;
using Mivoto.WCF;
using Xunit;
using static Mivoto.Tests.TestServer;

namespace Mivoto.Tests
{
    /// <summary>
    /// Resumable uploads and downloads started by STORM links, through StormUiAction, the upload
    /// and download windows and their engines, against the stand-in.
    /// </summary>
    public class TransferTests
    {
        /// <summary>
        /// The area's parts, registered as MivotoModule registers them, with the jobs database at
        /// db. Made on the UI thread.
        /// </summary>
        private static IContainer Storm(MivotoClient client, string db)
        {
            var b = new ContainerBuilder();
            b.RegisterInstance(client).AsImplementedInterfaces().As<MivotoClient>();
            // RunOnUIThread takes the context current at build time, which inside OnUiThread is
            // the test UiContext. Work it hands over therefore runs only when PumpUntil or
            // RunPosted drains the queue, so Storm must be called on that thread.
            b.RegisterInstance(new RunOnUIThread(SynchronizationContext.Current));
            // The notification window keyed "STORM" gets a callback that ignores its arguments, so
            // notifications show nothing during the tests.
            b.RegisterInstance<INotificationWindow>(new NotificationWindowImpl((timeout, title, text, icon) => { })).Keyed<INotificationWindow>("STORM");
            b.RegisterInstance(Airbrake);
            b.RegisterType<OnBeforeUnload>().SingleInstance().Keyed<OnBeforeUnload>("onBeforeDisconnect");
            b.RegisterType<FileThumbnailOf>().SingleInstance();
            b.RegisterType<UpJobManager>().SingleInstance();
            b.RegisterType<UpJob>();
            b.RegisterType<ResumeUploadJob>();
            b.RegisterType<DownloadJobManager>().SingleInstance();
            b.RegisterType<DownloadJob>();
            b.RegisterType<ResumeDownloadJob>();
            // Both grounds start as null; each test pushes a loaded or empty ground before
            // following a link, and Follow counts a null ground as zero roots.
            b.RegisterInstance(new BehaviorSubject<UpGround>(null));
            b.RegisterInstance(new BehaviorSubject<DownGround>(null));
            b.RegisterType<Uploader>().SingleInstance().As<IUploader2>();
            b.RegisterType<Downloader>().SingleInstance().As<IDownloader2>();
            b.RegisterType<TaskObserver>().SingleInstance();
            b.RegisterType<ParaWork>().SingleInstance();
            // PenaltyTimer is made anew for each dependency and is externally owned, so disposing
            // the container does not dispose it.
            b.RegisterType<PenaltyTimer>().ExternallyOwned().As<IPenaltyTimer>().As<IImmuablePenaltyTimer>();
            // One LiteDatabase per container on the file db. The container made it from a lambda
            // and owns it, so disposing the container closes the file, which lets a later start or
            // a direct LiteDatabase reopen it.
            b.Register<ILiteDatabase>(_ => new LiteDatabase(db)).SingleInstance();
            // The same SaveToDb serves both save interfaces, and the tests resolve it as itself to
            // load the saved grounds.
            b.RegisterType<SaveToDb>().SingleInstance().AsSelf().As<Uploader.ISave>().As<Downloader.ISave>();
            b.RegisterType<StormUiAction>().SingleInstance();
            b.RegisterType<LocalService>().SingleInstance();
            b.RegisterType<FileDeleter>();
            // Attribute filtering lets the forms' constructor parameters marked with a key receive
            // the keyed registrations above.
            b.RegisterType<UploaderForm>().WithAttributeFiltering();
            b.RegisterType<DownloaderForm>().WithAttributeFiltering();
            b.RegisterType<FolderForm>();
            b.RegisterType<DownFolderForm>();
            return b.Build();
        }

        /// <summary>
        /// A STORM link as the local service takes it (LocalService.StormAction); a download or an
        /// upload is waited for until it is queued.
        /// </summary>
        private static void Follow(IContainer storm, string link)
        {
            // Sums the roots of both grounds; for example, an upload ground with one root and a
            // download ground with two give 3.
            Func<int> queued = () => (storm.Resolve<BehaviorSubject<UpGround>>().Value?.Roots.Length ?? 0) + (storm.Resolve<BehaviorSubject<DownGround>>().Value?.Roots.Length ?? 0);
            var before = queued();
            // The link goes through the same entry the local service uses, after the count is
            // taken, so a root queued at once still raises it.
            storm.Resolve<LocalService>().StormAction(new Uri(link));
            var url = new StormUrl { Uri = new Uri(link) };
            // Only resumable download and upload links are waited for, until the count rises above
            // its earlier value. Any other link returns at once, which the unknown-action test
            // relies on.
            if (url.ResumeDownloadAction || url.ResumeUploadAction)
                PumpUntil(() => queued() > before, "the link followed");
        }

        /// <summary>
        /// Pumps until every root is done; a failed one throws its error.
        /// </summary>
        private static void PumpUntilDone(Func<IEnumerable<(bool done, ITaskState state)>> roots, int seconds = 60)
        {
            PumpUntil(() =>
            {
                // Every pump reads all roots afresh, so roots added while waiting are included.
                var all = roots().ToArray();
                // The first root in TFailure ends the wait by throwing, with the transfer's
                // exception as the inner one.
                if (all.Select(r => r.state).OfType<TaskStates.TFailure>().FirstOrDefault() is TaskStates.TFailure failed)
                    throw new Exception("The transfer failed", failed.Exception);
                // An empty list is never done, so the wait cannot end before a root is queued.
                return all.Length > 0 && all.All(r => r.done);
            }, "the transfers done", seconds);
        }

        /// <summary>
        /// Base64 of the file's SHA-1, used only to compare two files' bytes.
        /// </summary>
        private static string Sha1(string file)
        {
            using (var stream = File.OpenRead(file))
                return Convert.ToBase64String(SHA1.Create().ComputeHash(stream));
        }

        /// <summary>
        /// Blocks on the listing task; Single throws when no node, or more than one, has that name.
        /// </summary>
        private static string IdOf(MivotoClient client, string parentId, string name) =>
            client.GetFolderNodesById(parentId).Result.Single(node => node.name == name).id;

        /// <summary>
        /// A new folder of that name in a temporary folder, with those files of random bytes.
        /// </summary>
        private static string Local(string name, params string[] files)
        {
            // The extra random folder level means deleting the returned folder's parent removes
            // everything the test made locally.
            var dir = Path.Combine(Path.GetTempPath(), "mivoto-local-" + Guid.NewGuid().ToString("N"), name);
            Fill(dir, files);
            return dir;
        }

        private static void Fill(string dir, params string[] files)
        {
            // Seed 7 on every call gives the same sequence each time, so the first file of any
            // Fill call has the same size and bytes.
            var random = new Random(7);
            foreach (var file in files.Select(f => Path.Combine(dir, f)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Sizes run from 2000 to 4999 bytes, since Next(3000) yields 0 to 2999.
                var bytes = new byte[2000 + random.Next(3000)];
                random.NextBytes(bytes);
                File.WriteAllBytes(file, bytes);
            }
        }

        [Fact]
        public void UploadsAFolderWithAFileLargerThanAPart()
        {
            using (var server = new TestServer())
            {
                var client = server.LogIn("alice", "s3cret");
                var folder = Local("Reports", "small.txt");
                // Parts are 300 MiB: a sparse file one part and 4 KiB long, with bytes of its own
                // at its start, across the parts' border and at its end.
                var big = Path.Combine(folder, "big.bin");
                using (var file = File.Create(big))
                {
                    file.SetLength((300L << 20) + 4096);
                    var marks = new byte[4096];
                    new Random(3).NextBytes(marks);
                    // 300 << 20 is 314572800, so the 4096-byte marks go at 0, at 314570752
                    // (straddling the border by 2048 bytes each side) and at 314574848.
                    foreach (var at in new[] { 0, (300L << 20) - 2048, (300L << 20) + 2048 })
                    {
                        file.Position = at;
                        file.Write(marks, 0, marks.Length);
                    }
                }
                // Project ids are found among the children of the project list node.
                var alpha = IdOf(client, MivotoClient.ProjectListId, "Alpha");
                try
                {
                    OnUiThread(() =>
                    {
                        using (var storm = Storm(client, Path.Combine(server.DataDir, "jobs.db")))
                        {
                            var grounds = storm.Resolve<BehaviorSubject<UpGround>>();
                            // Resolving StormUiAction creates the singleton before any link is
                            // followed.
                            storm.Resolve<StormUiAction>();
                            grounds.OnNext(storm.Resolve<SaveToDb>().LoadUpGround());
                            Follow(storm, $"http://alice@localhost/folder/{alpha}?action=resumable_upload&fileList={Uri.EscapeDataString(folder)}");
                            // 100 seconds instead of 60 allows for the file of more than 300 MiB.
                            PumpUntilDone(() => grounds.Value.Roots.Select(r => (r.Done, r.TaskState.Value)), 100);
                            // Single also asserts that the whole folder went through exactly one
                            // upload window.
                            Application.OpenForms.OfType<UploaderForm>().Single().Close();
                        }
                    });
                    // A folder uploaded into a project lands at that project's folder in the data
                    // folder, keeping its own name.
                    foreach (var name in new[] { "small.txt", "big.bin" })
                        Assert.Equal(Sha1(Path.Combine(folder, name)), Sha1(Path.Combine(server.DataDir, "Alpha", "Reports", name)));
                }
                finally
                {
                    Directory.Delete(Path.GetDirectoryName(folder), true);
                }
            }
        }

        /// <summary>
        /// The program ends once a file of the folder is up; on the next start the saved queue
        /// goes on from there: the file that was up is not sent again.
        /// </summary>
        [Fact]
        public void AnUploadStoppedByTheProgramsEndGoesOnFromTheSavedQueue()
        {
            using (var server = new TestServer())
            {
                var client = server.LogIn("alice", "s3cret");
                var folder = Local("Batch", "a.txt", "b.txt", "c.txt");
                // Both starts share this database so the second can load what the first saved.
                var db = Path.Combine(server.DataDir, "jobs.db");
                try
                {
                    OnUiThread(() =>
                    {
                        using (var storm = Storm(client, db))
                        {
                            var grounds = storm.Resolve<BehaviorSubject<UpGround>>();
                            grounds.OnNext(storm.Resolve<SaveToDb>().LoadUpGround());
                            // Folder id 0 sends the upload to alice's home, checked below under
                            // .home/alice.
                            Follow(storm, $"http://alice@localhost/folder/0?action=resumable_upload&fileList={Uri.EscapeDataString(folder)}");
                            var root = grounds.Value.Roots.Single();
                            // The program's end: its windows close, then its container (the jobs database).
                            root.FileChanged.Where(f => !f.IsDir && f.TaskState.Value is TaskStates.TSuccess).Take(1).Subscribe(_ =>
                            {
                                Application.Exit();
                                storm.Dispose();
                            });
                            // Disposing mid-transfer leaves the root in TFailure, which is what
                            // this wait expects instead of PumpUntilDone, which would throw.
                            PumpUntil(() => root.TaskState.Value is TaskStates.TFailure, "the upload stopped");
                        }
                    });
                    // Read after the UI thread ends: the saved root is unfinished and exactly one
                    // file in it is done.
                    using (var saved = new LiteDatabase(db))
                    {
                        var root = new SaveToDb(saved).LoadUpGround().Roots.Single();
                        Assert.False(root.Done);
                        Assert.Single(root.Files, f => !f.IsDir && f.Done);
                    }
                    // No link is followed on this start; loading the saved ground is expected to
                    // bring up the upload window and finish the remaining files.
                    OnUiThread(() =>
                    {
                        using (var storm = Storm(client, db))
                        {
                            var grounds = storm.Resolve<BehaviorSubject<UpGround>>();
                            storm.Resolve<StormUiAction>();
                            grounds.OnNext(storm.Resolve<SaveToDb>().LoadUpGround());
                            PumpUntil(() => Application.OpenForms.OfType<UploaderForm>().Any(), "the upload window");
                            PumpUntilDone(() => grounds.Value.Roots.Select(r => (r.Done, r.TaskState.Value)));
                            Application.OpenForms.OfType<UploaderForm>().Single().Close();
                        }
                    });
                    foreach (var name in new[] { "a.txt", "b.txt", "c.txt" })
                        Assert.Equal(Sha1(Path.Combine(folder, name)), Sha1(Path.Combine(server.DataDir, ".home", "alice", "Batch", name)));
                    Assert.Equal(new[] { "create", "create", "create", "create" }, server.Web.Events().Select(e => (string)e["action"]));
                }
                finally
                {
                    Directory.Delete(Path.GetDirectoryName(folder), true);
                }
            }
        }

        /// <summary>
        /// The jobs database as MivotoModule opens it takes a long upload's saves (a page each, past
        /// LiteDB's checkpoint size) over three starts.
        /// </summary>
        [Fact]
        public void TheJobsDatabaseTakesALongUploadsSavesOverRestarts()
        {
            // XDG_DATA_HOME points at a fresh folder for the three starts and is restored
            // afterwards so later tests see the old value.
            var data = Path.Combine(Path.GetTempPath(), "mivoto-data-" + Guid.NewGuid().ToString("N"));
            var before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                for (var start = 0; start < 3; start++)
                {
                    var builder = new ContainerBuilder();
                    builder.RegisterModule(new Modules.MivotoModule(false));
                    // Startable components are not started, so only the parts resolved here come
                    // into being.
                    using (var container = builder.Build(Autofac.Builder.ContainerBuildOptions.IgnoreStartableComponents))
                    {
                        // The cast holds only while the module registers SaveToDb for
                        // Uploader.ISave.
                        var save = (SaveToDb)container.Resolve<Uploader.ISave>();
                        // 700 saves per start, 2100 over the three starts, on the same database
                        // file.
                        for (var tick = 0; tick < 700; tick++)
                            save.SaveGround(new UpGround());
                        // The Id stays 1 after every start, so each save replaces the one saved
                        // ground and never adds another.
                        Assert.Equal(1, save.LoadUpGround().Id);
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", before);
                Directory.Delete(data, true);
            }
        }

        /// <summary>
        /// A folder (with a subfolder and an empty file) and a file come down whole, their SHA-1
        /// checked, under names of their own beside the folder and file of those names already
        /// there, which stay as they were.
        /// </summary>
        [Fact]
        public void DownloadsAFolderAndAFileBesideThoseOfTheirNames()
        {
            using (var server = new TestServer())
            {
                var docs = Path.Combine(server.DataDir, "Alpha", "Docs");
                // Fill restarts its seed, so a.txt has the same bytes as in other tests, and
                // solo.txt below is a copy of it.
                Fill(docs, "a.txt", Path.Combine("sub", "b.bin"));
                File.WriteAllBytes(Path.Combine(docs, "empty.txt"), new byte[0]);
                File.Copy(Path.Combine(docs, "a.txt"), Path.Combine(server.DataDir, "Alpha", "solo.txt"));
                var client = server.LogIn("alice", "s3cret");
                var alpha = IdOf(client, MivotoClient.ProjectListId, "Alpha");
                var (docsId, soloId) = (IdOf(client, alpha, "Docs"), IdOf(client, alpha, "solo.txt"));
                // Fill with no files creates no folder; the next line makes target along with its
                // Docs folder.
                var target = Local("to");
                Directory.CreateDirectory(Path.Combine(target, "Docs"));
                // A local file already named solo.txt, whose content must survive the download.
                File.WriteAllText(Path.Combine(target, "solo.txt"), "mine");
                try
                {
                    OnUiThread(() =>
                    {
                        using (var storm = Storm(client, Path.Combine(server.DataDir, "jobs.db")))
                        {
                            var grounds = storm.Resolve<BehaviorSubject<DownGround>>();
                            storm.Resolve<StormUiAction>();
                            grounds.OnNext(storm.Resolve<SaveToDb>().LoadDownGround());
                            var to = Uri.EscapeDataString(target);
                            Follow(storm, $"http://alice@localhost/folder/{docsId}?action=resumable_download&downloadTo={to}&displayName=Docs");
                            // The second link adds a root to the same DownGround; Follow waits for
                            // each one in turn.
                            Follow(storm, $"http://alice@localhost/file/{soloId}?action=resumable_download&downloadTo={to}&displayName=solo.txt");
                            PumpUntilDone(() => grounds.Value.Roots.Select(r => (r.Done, r.TaskState.Value)));
                            // Single asserts that both downloads share one download window.
                            Application.OpenForms.OfType<DownloaderForm>().Single().Close();
                        }
                    });
                    // The existing Docs and solo.txt are untouched; the copies go to names
                    // starting "Docs " and matching "solo *.txt".
                    Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(target, "Docs")));
                    Assert.Equal("mine", File.ReadAllText(Path.Combine(target, "solo.txt")));
                    var docsCopy = Directory.GetDirectories(target, "Docs *").Single();
                    foreach (var name in new[] { "a.txt", Path.Combine("sub", "b.bin"), "empty.txt" })
                        Assert.Equal(Sha1(Path.Combine(docs, name)), Sha1(Path.Combine(docsCopy, name)));
                    // solo.txt on the server is a copy of a.txt, so its hash is compared with that
                    // of a.txt.
                    Assert.Equal(Sha1(Path.Combine(docs, "a.txt")), Sha1(Directory.GetFiles(target, "solo *.txt").Single()));
                }
                finally
                {
                    Directory.Delete(Path.GetDirectoryName(target), true);
                }
            }
        }

        [Fact]
        public void AStormLinkWithAnUnknownActionIsDropped()
        {
            OnUiThread(() =>
            {
                // A client that is not signed in, with no hosts folder, and a database file under
                // a new name in the temporary folder.
                using (var storm = Storm(ClientOn(null), Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db")))
                {
                    // Empty grounds, so a queued root would make the count rise.
                    storm.Resolve<BehaviorSubject<UpGround>>().OnNext(new UpGround());
                    storm.Resolve<BehaviorSubject<DownGround>>().OnNext(new DownGround());
                    // Follow does not wait here unless StormUrl marks the link as a resumable
                    // download or upload.
                    Follow(storm, "http://alice@localhost/folder/0?action=resumable_sync&fileList=a.txt");
                    // One round of messages gives a window the chance to open before the check
                    // that none is open.
                    Application.DoEvents();
                    Assert.Empty(Application.OpenForms.OfType<Form>());
                }
            });
        }
    }
}

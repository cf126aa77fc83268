/*
 * Checks that each window of the program can be built, shown and closed on a test UI thread with
 * its resource texts filled in, an icon set and no two visible undocked siblings overlapping. It
 * also checks that every static resource property the code reads returns a value. NewForms
 * supplies one factory per window, fed with minimal arguments, in-memory stores and clients of the
 * test server. SignedIn gives the forms that need a session a server of their own, which is
 * disposed when the form closes. The resource test walks the generated resource classes by
 * reflection, tries each text as a composite format, checks every volume role name and parses both
 * YAML resources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using LiteDB;
using Mivoto.Forms;
using Mivoto.Forms.Sparkle;
using Mivoto.Models;
using Mivoto.ThumbnailUt;
using Mivoto.Usecases;
using Mivoto.Util.CloudSyncStatus;
using Mivoto.Util;
using NetSparkleUpdater;
using Xunit;
using YamlDotNet.Serialization;

namespace Mivoto.Tests
{
    /// <summary>
    /// Every form of 003 in the build opens with its resources, and every resource the code reads is there.
    /// </summary>
    [Collection("Settings")]
    public class FormsAndResourcesTests
    {
        /// <summary>The forms in the build, made with the arguments the program gives them.</summary>
        static IEnumerable<Func<Form>> NewForms() => new Func<Form>[]
        {
            () => new AboutForm(),
            () => new BetaFeatureOptinForm(),
            () => new FileLinkResultForm { Result = new Libms2.Model.ItemMail { destinations = new[] { new Libms2.Model.Destination { identifier = "URL 1", access_key = "k1" } } }, Password = "p" },
            () => new ConfirmToUseMivotoSyncForm(),
            () => new CloudSyncForm(new BehaviorSubject<IPrimaryCloudSyncStatus>(new Successful()), new BehaviorSubject<ISecondaryCloudSyncStatus>(null),
                null, new Subject<Util.CloudSync.SynchronizeLog>(), null, TestServer.ClientOn(null)),
            () => new ErrorDetailsForm(null, new GetCsvWriterUsecase(), new NavigateFileWithExplorerUsecase(),
                new BehaviorSubject<IPrimaryCloudSyncStatus>(new Successful()), TestServer.ClientOn(null)),
            () => new NoDirectFileBinForm(),
            () => new SuggestPlanUpgradeForm(),
            () => new MountWayForm(),
            () => new TrayForm(new MivotoProcessManager(null, TestServer.ClientOn(null), null, null, null, null),
                new Subject<Util.CloudSync.Helpers.OpenCloudSyncStatus>(), new Subject<Util.CloudSync.Helpers.OpenSyncRoot>()),
            () => new Util.Resume2.FolderForm(new Util.Resume2.FolderForm.Param { upFiles = new[] { new Util.Resume2.UpFile { FilePath = "a.txt", FileSize = 3 } } }, new Util.FileThumbnailOf()),
            () => new Util.Resume2.DL.DownFolderForm(new Util.Resume2.DL.DownFolderForm.Param { upFiles = new[] { new Util.Resume2.DL.DownFile { DownloadTo = "a.txt", FileSize = 3 } } }, new Util.FileThumbnailOf()),
            () => { Directory.CreateDirectory(Properties.Settings.Default.LogDirPath); return new LogCollectorForm(); },
            () => new CheckingForUpdateForm(new AcceptOnceUsecase()),
            () => new DownloadingUpdateForm(RunOnItsThread, new AcceptOnceUsecase()),
            () => new NewVersionIsAvailableForm(new[] { new AppCastItem { Version = "1.1.0", AppVersionInstalled = "1.0.0.0" } },
                RunOnItsThread, new AcceptOnceUsecase()),
            () => new UpdateErrorForm(),
            () => new VersionIsSkippedByUserRequestForm(),
            () => new VersionIsUpToDateForm(),
            () => new LoginForm(null, TestServer.Airbrake, TestServer.ClientOn(null)),
            () => new DEBUGForm(null, null),
            () => { using (var server = new TestServer()) return UpdateAndDebugTests.Diagnose(server.NewClient()); },
            () => new Util.Resume2.UploaderForm(TestServer.ClientOn(null), new Util.FileThumbnailOf(), new Util.OnBeforeUnload(),
                new BehaviorSubject<Util.Resume2.UpGround>(new Util.Resume2.UpGround()), null, new Util.Resume2.TaskObserver(), null,
                new Util.Resume2.SaveToDb(new LiteDatabase(new MemoryStream()))),
            () => new Util.Resume2.DL.DownloaderForm(TestServer.ClientOn(null), new Util.FileThumbnailOf(), new Util.OnBeforeUnload(),
                new BehaviorSubject<Util.Resume2.DL.DownGround>(new Util.Resume2.DL.DownGround()), null, new Util.Resume2.TaskObserver(), null,
                new Util.Resume2.DL.Downloader.DummySave()),
            () => new Storm.StormLocalUploaderForm(Thumbnails(), TestServer.ClientOn(null), new[] { "a.txt" }, TestServer.Airbrake, null),
            () => new Storm.StormMultiUploadForm(TestServer.ClientOn(null), null, new Util.Resume.UpJobManager(null, null), new Util.FileThumbnailOf(), null, new Util.OnBeforeUnload()),
            () => new Storm.StormMultiDownloadForm(TestServer.ClientOn(null), null, new Util.Resume.DownloadJobManager(null, null), new Util.FileThumbnailOf(), null, new Util.OnBeforeUnload()),
            () => SignedIn(client => new MountForm(new ContainerBuilder().Build(), TestServer.Airbrake, client, new AvatarResolver(), () => new AboutForm())),
            () => SignedIn(client => new FileSendForm(null, client, new ThumbnailResolver(), TestServer.Airbrake,
                new RunOnUIThread(SynchronizationContext.Current), client.GetEnterpriseAsync, null)),
            () => SignedIn(client => new AddrForm(null, client)),
            () => SignedIn(client => new FileLinkForm(null, client, TestServer.Airbrake, client.GetEnterpriseAsync, null) { Files = new[] { typeof(SendTests).Assembly.Location } }),
            () => SignedIn(client => new MetadataForm(TestServer.Airbrake, new InlineDateTimeUtils(), client, new ThumbnailResolver(), null, client)),
            () => SignedIn(client => new SearchForm(client, TestServer.Airbrake, new ThumbnailResolver(), null, null, null)),
            () => SignedIn(client => new RecentEventsForm(client, TestServer.Airbrake)),
        };

        /// <summary>A form of a signed-in session, on a stand-in of its own that ends with the form.</summary>
        static Form SignedIn(Func<MivotoClient, Form> newForm)
        {
            // Each signed-in form gets its own server, so closing one form tears down only that
            // session; the server is not disposed here because the form still uses it.
            var server = new TestServer();
            // Running the login through Task.Run keeps its awaits off the test UI thread's
            // synchronization context, which this thread then blocks on with Result.
            var form = newForm(Task.Run(() => server.LogIn("alice", "s3cret")).Result);
            // The server lives as long as the form: FormClosed, raised by the test's Close,
            // disposes it.
            form.FormClosed += (s, e) => server.Dispose();
            return form;
        }

        /// <summary>
        /// A container with only FileThumbnailOf registered, which is what the local uploader form
        /// is given.
        /// </summary>
        static IContainer Thumbnails()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<Util.FileThumbnailOf>();
            return builder.Build();
        }

        /// <summary>
        /// Marshals an action onto the form's own thread with Control.Invoke, so the caller blocks
        /// until the action has run.
        /// </summary>
        internal static readonly RunOnItsThreadUsecase RunOnItsThread = form => action => form.Invoke(action);

        /// <summary>
        /// Lists every descendant of c in pre-order, leaving out c itself: each child is followed
        /// by all of its own descendants, so a form holding a panel with two buttons yields panel,
        /// button, button.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        /// <summary>
        /// Each form is built, checked for texts before it is shown, shown with one pass of the
        /// message pump, checked for its icon and layout, then closed and disposed.
        /// </summary>
        [Fact]
        public void EveryFormOpensWithItsTextsAndNoControlCoversAnother()
        {
            // On a UI thread of the tests' own: what the forms' workers post back stays there.
            TestServer.OnUiThread(() =>
            {
                // A fresh form comes from each factory; using disposes it even when an assertion
                // fails, while the Close at the end runs only when every check passes.
                foreach (var newForm in NewForms())
                    using (var form = newForm())
                    {
                        // The texts as the resources give them, before the form's own code sets any
                        // (a bound control's text comes from its data).
                        Assert.False(string.IsNullOrEmpty(form.Text), form.Name);
                        // Only controls without data bindings are checked, and among them only
                        // buttons without an image and borderless labels; image buttons and
                        // bordered labels are not required to have text.
                        foreach (var c in new[] { form }.Concat(All(form)).Where(k => k.DataBindings.Count == 0))
                            if ((c is ButtonBase b && b.Image == null) || (c is Label l && l.BorderStyle == BorderStyle.None))
                                Assert.False(string.IsNullOrEmpty(c.Text), form.Name + "." + c.Name);
                        // Show plus one DoEvents pass lets Load and the first layout run, so an
                        // exception there surfaces before the checks below.
                        form.Show();
                        Application.DoEvents();
                        Assert.False(form.IsDisposed, form.Name + " closed as it opened (an error in its Load)");
                        Assert.NotNull(form.Icon);
                        // An auto-sized control's size comes from this machine's fonts (the layout is for Windows' own,
                        // a CJK fallback font makes a label taller): only its place counts.
                        Rectangle Place(Control k) => k.AutoSize ? new Rectangle(k.Location, new Size(1, 1)) : k.Bounds;
                        // Docked controls are placed by their parent's docking and hidden ones
                        // take no room, so only visible undocked siblings of the same parent are
                        // compared.
                        foreach (var c in new[] { form }.Concat(All(form)))
                        {
                            var shown = c.Controls.Cast<Control>().Where(k => k.Visible && k.Dock == DockStyle.None).ToArray();
                            // Every pair is tested in both orders. A label auto-sized at (10,10)
                            // becomes the box (10,10,1,1), so it fails against a text box at (0,0)
                            // that is 100 wide and 20 high, because its point lies inside that
                            // box.
                            foreach (var a in shown)
                                Assert.DoesNotContain(shown, o => o != a && Place(o).IntersectsWith(Place(a)));
                        }
                        // Close raises FormClosed before the using block disposes the form, which
                        // releases the signed-in forms' servers.
                        form.Close();
                    }
            });
        }

        [Fact]
        public void EveryResourceTheCodeReadsIsThere()
        {
            // The resource properties of generated resource classes are internal static, hence
            // NonPublic in the query; their ResourceManager and Culture properties are left out
            // because they hold no resource.
            var tables = new[] { typeof(Properties.Resources), typeof(strings), typeof(roleNames), typeof(Util.CloudSync3.Strings2),
                typeof(ErrorMessageStrings), typeof(DownloadLimitText), typeof(FileDeliveryLangs) };
            // Texts of every table but Properties.Resources, except #{name} ones, are run through
            // string.Format with three arguments, so a stray brace or an index above {2} throws
            // FormatException and fails the test.
            foreach (var p in tables.SelectMany(t => t.GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
                .Where(p => p.PropertyType != typeof(ResourceManager) && p.PropertyType != typeof(CultureInfo)))
            {
                // A property whose key has no entry reads as null here, which the assertion
                // reports by class and property name.
                var value = p.GetValue(null);
                Assert.True(value != null, p.DeclaringType.Name + "." + p.Name);
                // Texts the code formats take {n} placeholders (the STORM notices take #{name} ones).
                if (value is string format && p.DeclaringType != typeof(Properties.Resources) && !format.Contains("#{"))
                    string.Format(format, 1, 2, 3);
            }
            // Each VolRole member name is looked up as a key in roleNames, so a role added to the
            // enum without a text fails here.
            foreach (var role in Enum.GetNames(typeof(Libms2.Enums.VolRole)))
                Assert.NotNull(roleNames.ResourceManager.GetString(role));
            // The default deserializer throws on YAML keys that match no member, so each embedded
            // YAML resource must fit its model type.
            var yaml = new DeserializerBuilder().Build();
            Assert.NotNull(yaml.Deserialize<DokanEnv>(Properties.Resources.DokanEnv));
            Assert.NotNull(yaml.Deserialize<StormUpdateModel>(Properties.Resources.StormUpdate));
        }
    }
}

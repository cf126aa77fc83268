/*
 * Exercises the search and recent-events windows end to end against a seeded test server. Data
 * adds a third user to the first project plus a project only another user belongs to, and Server
 * writes keyword-bearing files into the server's data folder. Search opens the search window,
 * types the keywords, clicks search and waits until the button is enabled again. The tests then
 * read the result list row by row, press the window's buttons and check which child window opens
 * with which item, or which message an open of an unmounted project shows. Upload drives the
 * client's four-step multipart upload so that recent events have entries to list.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DokanNet;
using Mivoto.ThumbnailUt;
using Mivoto.Util;
using Newtonsoft.Json.Linq;
using Xunit;
using static Mivoto.Tests.TestServer;
using FileAccess = DokanNet.FileAccess;

namespace Mivoto.Tests
{
    /// <summary>
    /// The search window and the recent-events window, with MivotoClient on the stand-in.
    /// </summary>
    public class SearchTests
    {
        /// <summary>
        /// carol (readwrite in Alpha), and Gamma, bob's alone.
        /// </summary>
        static void Data(JObject data)
        {
            ((JArray)data["users"]).Add(JObject.Parse("{id: 'u3', login: 'carol', password: 'c4rol', name: 'Carol', email: 'carol@example.com', role: 'member'}"));
            ((JArray)data["projects"][0]["members"]).Add(JObject.Parse("{login: 'carol', role: 'readwrite'}"));
            ((JArray)data["projects"]).Add(JObject.Parse("{name: 'Gamma', members: [{login: 'bob', role: 'manager'}]}"));
        }

        /// <summary>
        /// "report" names a file of Alpha and a folder of Beta, and what alice may not see: a file
        /// of Gamma and one of bob's My folder.
        /// </summary>
        static TestServer Server(bool afp = false)
        {
            // Data is applied to the server's seed, and afp is passed through unchanged.
            var server = new TestServer(Data, afp);
            // Four files carry the keyword. The Gamma one and the one in another user's .home
            // folder lie outside the signed-in user's projects, so a search must not return them.
            // Each file holds "about " plus its path, which the mount test reads back.
            foreach (var file in new[] { "Alpha/docs/Report 2024.txt", "Alpha/notes.txt", "Gamma/report.txt", ".home/bob/report.txt" })
            {
                var full = Path.Combine(server.DataDir, file);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, "about " + file);
            }
            // An empty folder is made directly in the data folder, so its result comes from its
            // name alone.
            Directory.CreateDirectory(Path.Combine(server.DataDir, "Beta", "Reports"));
            return server;
        }

        /// <summary>
        /// The search window as the program makes it, shown with the results of the keywords.
        /// </summary>
        static SearchForm Search(MivotoClient client, string keywords)
        {
            // The three factories open the send, link and metadata windows on the same client; the
            // tests find those windows through Application.OpenForms after clicking.
            var form = new SearchForm(client, Airbrake, new ThumbnailResolver(),
                () => new FileSendForm(null, client, new ThumbnailResolver(), Airbrake, new RunOnUIThread(SynchronizationContext.Current), client.GetEnterpriseAsync, null),
                () => new FileLinkForm(null, client, Airbrake, client.GetEnterpriseAsync, null),
                () => new MetadataForm(Airbrake, new InlineDateTimeUtils(), client, new ThumbnailResolver(), null, client));
            form.Show();
            // The wait polls bSearch's Enabled state as the end of the search, so the results are
            // in place once Search returns.
            Find<TextBox>(form, "keywords").Text = keywords;
            Click(form, "bSearch");
            PumpUntil(() => Find<Button>(form, "bSearch").Enabled, "the search");
            return form;
        }

        static void Click(Form form, string button) => Find<Button>(form, button).PerformClick();

        /// <summary>
        /// Each row is joined with '|' from count sub-item texts starting at index from, where
        /// index 0 is the item's own text: a row A, B, C, D with from 1 and count 2 gives "B|C".
        /// </summary>
        static string[] Rows(ListView list, int from, int count) => list.Items.Cast<ListViewItem>()
            .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(from).Take(count).Select(s => s.Text))).ToArray();

        /// <summary>
        /// The one window of that type that is open, closed once looked at.
        /// </summary>
        static T Opened<T>() where T : Form
        {
            // Single fails the test unless exactly one window of that type is open; one DoEvents
            // pass lets it load before Close, and the closed form's properties stay readable
            // afterwards.
            var form = Application.OpenForms.OfType<T>().Single();
            Application.DoEvents();
            form.Close();
            return form;
        }

        static void Upload(MivotoClient client, string folderId, string name)
        {
            // The file's content is its own name, uploaded as a single part.
            var bytes = Encoding.UTF8.GetBytes(name);
            // The steps must run in this order: begin returns the s3key the later calls name, the
            // part is prepared as number 1, the bytes go to the part's URL with their base64 MD5,
            // and the returned ETag finishes the upload under the given name.
            var begin = client.BeginMultipartUpload(folderId, bytes.Length).Result;
            var part = client.PrepareOneOfMultipartUpload(folderId, begin.s3key, 1).Result;
            var etag = client.SendOneOfMultipartUpload(part.url, Convert.ToBase64String(MD5.Create().ComputeHash(bytes)), new MemoryStream(bytes), _ => { }).Result;
            client.FinishMultipartUpload(folderId, begin.s3key, new[] { etag }, name).Wait();
        }

        /// <summary>
        /// The uppercase keyword matches "Report 2024.txt" and "Reports" regardless of case, giving
        /// exactly two rows: the file in Alpha and the folder in Beta.
        /// </summary>
        [Fact]
        public void AKeywordFindsItsItemsInTheUsersProjectsOnlyAndTheSendLinkAndMetadataScreensOpenForAFoundFile()
        {
            using (var server = Server())
            {
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = Search(client, "REPORT"))
                    {
                        var results = Find<ListView>(form, "results");
                        Assert.Equal(new[] { "Report 2024.txt|ファイル|Alpha", "Reports|フォルダー|Beta" }, Rows(results, 0, 3));
                        Assert.Equal("2 件", Find<Label>(form, "lStatus").Text);

                        // A folder is neither mailed nor shared by link, as the shell's verbs do.
                        results.Items[1].Selected = true;
                        // With the folder selected, send and link stay disabled while metadata is
                        // enabled; the file selected next must enable all three, or the Opened
                        // lookups below find no window.
                        Assert.False(Find<Button>(form, "bSend").Enabled || Find<Button>(form, "bLink").Enabled);
                        Assert.True(Find<Button>(form, "bMetadata").Enabled);
                        results.Items[1].Selected = false;
                        results.Items[0].Selected = true;

                        // Each opened window must carry the server's id of the selected file.
                        var id = server.Web.IdOf("Alpha/docs/Report 2024.txt");
                        Click(form, "bSend");
                        Assert.Equal(new[] { id }, Opened<FileSendForm>().SearchResults.Select(r => r.id));
                        Click(form, "bLink");
                        Assert.Equal(new[] { id }, Opened<FileLinkForm>().SearchResults.Select(r => r.id));
                        Click(form, "bMetadata");
                        Assert.Equal(id, Opened<MetadataForm>().Result.id);
                    }
                });
            }
        }

        [Fact]
        public void OpeningAFoundFileMountsItsProjectThenOpensTheFileOnTheDrive()
        {
            using (var server = Server(afp: true))
            {
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = Search(client, "2024"))
                    {
                        Find<ListView>(form, "results").Items[0].Selected = true;
                        // Alpha is not mounted: the open mounts it and asks to open again.
                        Assert.Equal(new[] { "MessageBoxForm:" + string.Format(strings.RetrySearchOpenAfterMount, "Alpha") },
                            MountTests.Dialogs(form, () => Click(form, "bOpen")));
                        // Mounting continues in the background after the message, so the test
                        // waits up to 60 seconds for Alpha.
                        var alpha = client.GetMountList().Single(m => m.Project == "Alpha");
                        PumpUntil(() => alpha.IsMounted, "Alpha mounted", 60);

                        var drive = alpha.FindMountedMount();
                        // The drive's Dokan operations are called directly rather than through the
                        // file system, to read the file exactly as the drive serves it.
                        var ops = Dokan.GetMounted(drive.DokanDrv.MountPoint);
                        var file = new DokanFileInfo();
                        Assert.Equal(NtStatus.Success, ops.CreateFile(@"\docs\Report 2024.txt", FileAccess.ReadData, FileShare.ReadWrite, FileMode.Open, FileOptions.None, FileAttributes.Normal, file));
                        var buffer = new byte[100];
                        // The 100-byte buffer holds the 32-byte text, and read gives the count
                        // actually returned.
                        Assert.Equal(NtStatus.Success, ops.ReadFile(@"\docs\Report 2024.txt", buffer, out var read, 0, file));
                        Assert.Equal("about Alpha/docs/Report 2024.txt", Encoding.UTF8.GetString(buffer, 0, read));
                        ops.CloseFile(@"\docs\Report 2024.txt", file);

                        // Now the file is found on the drive and handed to the shell, which on this
                        // system has no application for a drive's file: its refusal is shown.
                        var shown = MountTests.Dialogs(form, () => Click(form, "bOpen"));
                        // Only the text before the message's first placeholder is compared,
                        // because the rest is filled in at run time.
                        Assert.StartsWith("MessageBoxForm:" + strings.FileOpenFailed.Split('{')[0], Assert.Single(shown));
                        // The drive is unmounted inside the test so the mount does not outlive the
                        // server's using block.
                        drive.Unmount();
                    }
                });
            }
        }

        [Fact]
        public void TheRecentEventsWindowListsAnUploadMadeAMomentBeforeFirstAndOpensItsItem()
        {
            // The events come from two separate users' uploads into Alpha, with the later one
            // listed first.
            using (var server = new TestServer(Data))
            {
                var alice = server.LogIn("alice", "s3cret");
                Upload(alice, server.Web.IdOf("Alpha"), "old.txt");
                Upload(server.LogIn("carol", "c4rol"), server.Web.IdOf("Alpha"), "new.txt");
                OnUiThread(() =>
                {
                    using (var form = new RecentEventsForm(alice, Airbrake))
                    {
                        form.Show();
                        var events = Find<ListView>(form, "events");
                        // Events load asynchronously, so the test waits until both uploads are
                        // listed.
                        PumpUntil(() => events.Items.Count == 2, "the events");
                        // Columns 1 to 4 are compared, skipping column 0, the time, which depends
                        // on when the test runs and is checked next against the pattern
                        // year/month/day hours:minutes.
                        Assert.Equal(new[] { "Carol|作成|Alpha/new.txt|Alpha", "Alice Liddell|作成|Alpha/old.txt|Alpha" }, Rows(events, 1, 4));
                        Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d$", events.Items[0].Text);

                        // Its item is in Alpha, not mounted: the open mounts Alpha and asks to open again.
                        events.Items[0].Selected = true;
                        Assert.Equal(new[] { "MessageBoxForm:" + string.Format(strings.RetrySearchOpenAfterMount, "Alpha") },
                            MountTests.Dialogs(form, () => Click(form, "bOpen")));
                    }
                });
            }
        }
    }
}

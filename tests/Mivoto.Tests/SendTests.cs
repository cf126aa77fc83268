/*
 * Drives the file-mailing, address-book, share-link and metadata forms on the UI thread against a
 * local test server and then checks what the server stored, mostly the mail records under the data
 * directory. Each test seeds the server through Data, creates project files with Files, logs a
 * user in, and opens a form. Answering runs the part of a test that opens modal dialogs: it
 * answers them from a timer while that part waits in PumpUntil. Mail then reads the stored record
 * back for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autofac;
using Libms2.Model;
using Libms2.Model.Search;
using Mivoto.Models;
using Mivoto.ThumbnailUt;
using Mivoto.Util;
using Newtonsoft.Json.Linq;
using Xunit;
using static Mivoto.Tests.TestServer;

namespace Mivoto.Tests
{
    /// <summary>
    /// Mail files, the address book, share links and metadata, through their forms and
    /// MivotoClient against the service's stand-in.
    /// </summary>
    public class SendTests
    {
        /// <summary>
        /// alice's address book, her group (with bob), and Alpha's properties.
        /// </summary>
        static void Data(JObject data)
        {
            // The first user's address book gets two entries with different companies, and the
            // first two users share one group, so each address-book category has known contents.
            data["users"][0]["addresses"] = JArray.Parse("[{email: 'carol@example.com', family_name: 'Carol', company: 'Acme'}, {email: 'dave@example.org', family_name: 'Dave', company: 'Globex'}]");
            data["users"][0]["group_id"] = data["users"][1]["group_id"] = "g1";
            data["groups"] = JArray.Parse("[{id: 'g1', name: 'sales', common_name: 'Sales'}]");
            // Property ids 1, 2 and 3 are a string, a date and a text property, in that order; the
            // metadata test relies on both the ids and the order.
            data["projects"][0]["properties"] = JArray.Parse("[{id: 1, type: 'string', name: 'Client'}, {id: 2, type: 'date', name: 'Due'}, {id: 3, type: 'text', name: 'Note'}]");
        }

        /// <summary>
        /// Files of Alpha, as a search hands them to the forms.
        /// </summary>
        static List<ResultEntry> Files(TestServer server, params string[] names) => names.Select(name =>
        {
            // Each file's content is its own name, and its id comes from the server's own id
            // lookup for the path under the Alpha project.
            File.WriteAllText(Path.Combine(server.DataDir, "Alpha", name), name);
            // One empty Volume is enough for the forms to accept the entry as a search result.
            return new ResultEntry { type = "file", id = server.Web.IdOf("Alpha/" + name), name = name, volumes = new List<Volume> { new Volume() } };
        }).ToList();

        /// <summary>
        /// The server keeps each sent mail or share link as a numbered JSON record, so the first
        /// one a test makes is read with id "1".
        /// </summary>
        static JObject Mail(TestServer server, string id) =>
            JObject.Parse(File.ReadAllText(Path.Combine(server.DataDir, ".mivoto", "item_mails", id + ".json")));

        /// <summary>
        /// Registers the logged-in client and the two dialog types the tests see opened from the
        /// send and link forms.
        /// </summary>
        static IComponentContext Container(MivotoClient client)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(client);
            builder.RegisterType<AddrForm>();
            builder.RegisterType<FileLinkResultForm>();
            return builder.Build();
        }

        /// <summary>
        /// The send form of files found (or of local files, through prepare), ready to send.
        /// </summary>
        static FileSendForm SendForm(MivotoClient client, List<ResultEntry> found, Action<FileSendForm> prepare = null)
        {
            var form = new FileSendForm(Container(client), client, new ThumbnailResolver(), Airbrake,
                new RunOnUIThread(SynchronizationContext.Current), client.GetEnterpriseAsync, null);
            // With null, nothing is loaded from a search, and prepare has to supply local files
            // instead.
            if (found != null) form.UpdateSearchResults(found);
            prepare?.Invoke(form);
            form.Show();
            // The input panel becomes visible only once the form has finished loading, so filling
            // it in any earlier could be lost.
            PumpUntil(() => Find<Panel>(form, "panelInput").Visible, "the send form ready");
            // Add waits for an address.
            Assert.False(Find<Button>(form, "addThisEmail").Enabled);
            return form;
        }

        static void AddAddress(Form form, string address)
        {
            Find<TextBox>(form, "newEmail").Text = address;
            Find<Button>(form, "addThisEmail").PerformClick();
        }

        /// <summary>
        /// Runs body; meanwhile each dialog that opens goes to answer until it says it is done,
        /// and a message box's text goes to messages (and the box is closed).
        /// </summary>
        static List<string> Answering(Func<Form, bool> answer, Action body)
        {
            var messages = new List<string>();
            var done = new HashSet<Form>();
            var busy = false;
            // A WinForms timer ticks on the UI thread, including inside a modal dialog's own
            // message loop, which is how dialogs get answered while body is blocked.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // answer can click buttons that run nested message loops, in which the timer
                    // ticks again; busy keeps those ticks from handling the same dialogs twice.
                    if (busy) return;
                    busy = true;
                    var open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && !done.Contains(f)).ToArray();
                    foreach (var dialog in open)
                    {
                        // A modal form that has this private field set is treated as a message
                        // box: its text is recorded and the box is closed without calling answer.
                        var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog);
                        if (text != null)
                        {
                            messages.Add((string)text);
                            dialog.Close();
                        }
                        // When answer returns false, the dialog stays out of done and is offered
                        // again on the next tick, which lets an answer wait for a dialog to finish
                        // loading.
                        if (text != null || answer(dialog))
                            done.Add(dialog);
                    }
                    busy = false;
                    // In a dialog's loop only the ticks run what is posted to the UI thread.
                    if (open.Length > 0) RunPosted();
                };
                timer.Start();
                body();
            }
            return messages;
        }

        static void Click(Control form, string button) => Find<Button>(form, button).PerformClick();

        [Fact]
        public void MailsTwoServerFilesToTwoRecipientsWithAPasswordAndAnExpiry()
        {
            // Mails two files, checks that removing a row from the grid removes only that row, and
            // checks that the generated password and the expiry reach the stored mail.
            using (var server = new TestServer(Data))
            {
                var files = Files(server, "a.txt", "b.txt");
                var client = server.LogIn("alice", "s3cret");
                string password = null;
                var expiry = DateTime.Today.AddDays(5);
                OnUiThread(() =>
                {
                    using (var form = SendForm(client, files))
                    {
                        AddAddress(form, "erin@example.net");
                        AddAddress(form, "carol@example.com");
                        AddAddress(form, "dave@example.org");
                        // A double click on erin's Delete button, as the grid raises it: a click,
                        // then the double click; only erin goes.
                        var grid = Find<DataGridView>(form, "destinations");
                        // Row 0 is the first address added, and the last column holds its delete
                        // button; raising both events checks that the double click does not delete
                        // a second row.
                        foreach (var raise in new[] { "OnCellClick", "OnCellDoubleClick" })
                            typeof(DataGridView).GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.ColumnCount - 1, 0) });
                        Find<CheckBox>(form, "cbSetPassword").Checked = true;
                        // Checking the box fills the password field, and that generated value is
                        // what the stored mail must carry.
                        password = Find<TextBox>(form, "tbPassword").Text;
                        Find<DateTimePicker>(form, "dtpLimit").Value = expiry;
                        Assert.Empty(Answering(_ => false, () =>
                        {
                            Click(form, "bSend");
                            PumpUntil(() => form.IsDisposed, "the mail sent");
                        }));
                    }
                });
                var mail = Mail(server, "1");
                // Only the two addresses added later remain, in the order they were added.
                Assert.Equal(new[] { "carol@example.com", "dave@example.org" }, mail["destinations"].Select(d => (string)d["email"]));
                Assert.Equal(files.Select(f => f.id), mail["item_ids"].Values<string>());
                Assert.Equal(16, password.Length);
                // The title and message are values the form supplies on its own, because the test
                // never edits them.
                Assert.Equal((password, expiry.ToString("yyyy-MM-dd"), "Files", "Hello\nHere they are."),
                    ((string)mail["password"], (string)mail["expires_at"], (string)mail["title"], (string)mail["message"]));
            }
        }

        [Fact]
        public void AnInvalidAddressIsRefusedWithTheCodesMessage()
        {
            // A malformed address must be refused with the message for the service's
            // invalid-destination error, leaving the form open.
            using (var server = new TestServer(Data))
            {
                var files = Files(server, "a.txt");
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = SendForm(client, files))
                    {
                        AddAddress(form, "carol@@example.com");
                        var messages = Answering(_ => false, () =>
                        {
                            Click(form, "bSend");
                            // The refusal shows up as the input panel visible again with Send
                            // enabled.
                            PumpUntil(() => Find<Panel>(form, "panelInput").Visible && Find<Button>(form, "bSend").Enabled, "the send refused");
                        });
                        Assert.Equal(new[] { ErrorMessageStrings.invalid_destinations_error }, messages);
                        Assert.False(form.IsDisposed);
                    }
                });
                // No mail record is written for a refused send.
                Assert.False(File.Exists(Path.Combine(server.DataDir, ".mivoto", "item_mails", "1.json")));
            }
        }

        [Fact]
        public void SendsALocalFileDirectlyWithProgressReaching100Percent()
        {
            using (var server = new TestServer(Data))
            {
                var local = Path.Combine(server.HostsDir, "report.bin");
                // 300000 seeded random bytes give the upload a reproducible body that spans many
                // progress updates.
                var bytes = new byte[300000];
                new Random(1).NextBytes(bytes);
                File.WriteAllBytes(local, bytes);
                var client = server.LogIn("alice", "s3cret");
                var top = 0;
                OnUiThread(() =>
                {
                    using (var form = SendForm(client, null, f =>
                    {
                        // A file and a directory are passed, and only the file is counted, so the
                        // count is 1.
                        Assert.Equal(1, f.SetLocalFiles(new[] { local, server.HostsDir }));
                        f.UpdateFiles(true);
                    }))
                    {
                        AddAddress(form, "carol@example.com");
                        var bar = Find<ProgressBar>(form, "pbWip");
                        // The largest bar value is sampled each time the percent label changes.
                        Find<Label>(form, "lPercent").TextChanged += (s, e) => top = Math.Max(top, bar.Value);
                        Assert.Empty(Answering(_ => false, () =>
                        {
                            Click(form, "bSend");
                            PumpUntil(() => form.IsDisposed, "the file sent");
                        }));
                    }
                });
                // 10000 is the value this test expects the bar to hold at 100 percent.
                Assert.Equal(10000, top);
                var mail = Mail(server, "1");
                Assert.Equal("carol@example.com", (string)mail["destinations"][0]["email"]);
                // A local file is uploaded into a folder named after the mail's id, and the mail
                // refers to it by that uploaded copy's id.
                Assert.Equal(server.Web.IdOf(".mivoto/item_mails/1/report.bin"), (string)mail["item_ids"].Single());
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(server.DataDir, ".mivoto", "item_mails", "1", "report.bin")));
            }
        }

        [Fact]
        public void TheAddressBookListsAddressesUsersAndGroupsFiltersAndHandsThePickedToTheSendForm()
        {
            using (var server = new TestServer(Data))
            {
                var files = Files(server, "a.txt");
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = SendForm(client, files))
                    {
                        var listed = new List<string>();
                        Answering(dialog =>
                        {
                            // The address book is answered only after its work-in-progress panel
                            // hides; until then false keeps it pending.
                            if (!(dialog is AddrForm book) || Find<TableLayoutPanel>(book, "panelWorkInProgress").Visible)
                                return false;
                            var categories = Find<DataGridView>(book, "gvCat");
                            var entries = Find<DataGridView>(book, "gvEnt");
                            void Show(int category)
                            {
                                categories.ClearSelection();
                                categories.Rows[category].Selected = true;
                                listed.Add(string.Join(",", entries.Rows.Cast<DataGridViewRow>().Select(row =>
                                    row.DataBoundItem is AddressEntry a ? a.メールアドレス + "/" + a.所属 : ((Models.AddressGroup)row.DataBoundItem).グループ名)));
                            }
                            // Category 1 lists the group's users with the group name, category 2
                            // lists the groups, and category 0 lists the address book with each
                            // company, as the assertion below spells out.
                            Show(1);
                            Show(2);
                            Show(0);
                            // The filter matches a company regardless of case, so "acme" leaves
                            // only the first address-book entry.
                            Find<TextBox>(book, "tbFilter").Text = "acme";
                            listed.Add(string.Join(",", entries.Rows.Cast<DataGridViewRow>().Select(row => ((AddressEntry)row.DataBoundItem).メールアドレス)));
                            entries.Rows[0].Selected = true;
                            Click(book, "bOk");
                            return true;
                        }, () => Click(form, "openAddressBook"));
                        Assert.Equal(new[] { "alice@example.com/Sales,bob@example.com/Sales", "Sales", "carol@example.com/Acme,dave@example.org/Globex", "carol@example.com" }, listed);
                        // The picked entry comes back to the send form as its single destination.
                        Assert.Equal(new[] { "Carol <carol@example.com>" },
                            Find<DataGridView>(form, "destinations").Rows.Cast<DataGridViewRow>().Select(row => ((AddressEntry)row.DataBoundItem).要約));
                    }
                });
            }
        }

        [Fact]
        public void MakesAShareLinkThenUpdatesItsLimit()
        {
            // Makes a share link, then changes its download limit through the same form, and
            // checks that the link keeps its id and access key.
            using (var server = new TestServer(Data))
            {
                var files = Files(server, "a.txt");
                var client = server.LogIn("alice", "s3cret");
                var shown = new List<string>();
                JObject made = null;
                OnUiThread(() =>
                {
                    using (var form = new FileLinkForm(Container(client), client, Airbrake, client.GetEnterpriseAsync, null) { SearchResults = files, ThumbnailCache = new ThumbnailResolver() })
                    {
                        form.Show();
                        var table = Find<TableLayoutPanel>(form, "table");
                        // The table's only text box holds the link's identifier.
                        table.Controls.OfType<TextBox>().Single().Text = "For Carol";
                        Assert.Empty(Answering(dialog =>
                        {
                            if (!(dialog is FileLinkResultForm result)) return false;
                            shown.Add(Find<TextBox>(result, "tbLinks").Text);
                            // The result dialog opens twice: the first time it asks to update, and
                            // the second time it closes, which ends the form.
                            Click(result, shown.Count == 1 ? "bUpdate" : "bClose");
                            return true;
                        }, () =>
                        {
                            Click(form, "actionButton");
                            // Once the link exists, the action button switches to its update
                            // title.
                            PumpUntil(() => shown.Count == 1 && Find<Button>(form, "actionButton").Text == strings.share_link_window_button_update_title, "the link made");
                            made = Mail(server, "1");
                            // Once is stored as download limit 1, which the assertion on the
                            // updated record checks.
                            table.Controls.OfType<ComboBox>().Single().SelectedValue = (int)DownloadLimit.Once;
                            Click(form, "actionButton");
                            PumpUntil(() => form.IsDisposed, "the link updated");
                        }));
                    }
                });
                var link = (JObject)made["destinations"].Single();
                Assert.Equal(("For Carol", null, true), ((string)link["identifier"], (int?)link["download_limit"], (bool)made["share_link"]));
                var updated = (JObject)Mail(server, "1")["destinations"].Single();
                Assert.Equal((link["id"], link["access_key"], 1), (updated["id"], updated["access_key"], (int)updated["download_limit"]));
                // Both result dialogs show the identifier followed by the same access key.
                Assert.Equal(Enumerable.Repeat("For Carol: " + link["access_key"], 2), shown);
            }
        }

        [Fact]
        public void AddsATagSetsTextAndDateAndDeletesAValue()
        {
            using (var server = new TestServer(Data))
            {
                var file = Files(server, "a.txt").Single();
                var client = server.LogIn("alice", "s3cret");
                // Sets the text property (id 3) before the form opens, so clearing it later
                // exercises deleting a value.
                client.AddProp(false, file.id, 3, new PropertyValue { text_value = "old note" });
                OnUiThread(() =>
                {
                    using (var form = new MetadataForm(Airbrake, new InlineDateTimeUtils(), client, new ThumbnailResolver(), null, client) { Result = file })
                    {
                        form.Show();
                        var editor = Find<Panel>(form, "pMetadata");
                        PumpUntil(() => editor.Visible, "the metadata");
                        Find<TextBox>(form, "tbNewTag").Text = "urgent";
                        // Sorted by vertical position, the boxes follow the property order set in
                        // Data: string, date, text.
                        var values = Find<Control>(form, "panelProps").Controls.OfType<TextBox>().OrderBy(box => box.Top).ToArray();
                        Assert.Equal("old note", values[2].Text);
                        values[0].Text = "Acme";
                        values[1].Text = "2030-01-02";
                        // An empty text box deletes that property's value, so only properties 1
                        // and 2 remain.
                        values[2].Text = "";
                        Assert.Empty(Answering(_ => false, () =>
                        {
                            Click(form, "bSave");
                            // The editor hides while saving and shows again after the values are
                            // read back.
                            PumpUntil(() => editor.Visible, "the metadata saved and read again");
                        }));
                    }
                });
                // Reads the file again through the client, so the checks see what the server
                // stored, not what the form displays.
                var item = client.GetFileInfo2(false, file.id);
                Assert.Equal(new[] { "urgent" }, item.tags.Select(tag => tag.word));
                Assert.Equal(new[] { "1 Acme", "2 2030-01-02" },
                    item.property_values.OrderBy(v => v.property_id).Select(v => v.property_id + " " + (v.string_value ?? v.date_value?.ToString("yyyy-MM-dd"))));
            }
        }
    }
}

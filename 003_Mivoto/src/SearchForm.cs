/*
 * Builds its controls in code and sends the keywords to client.SearchAsync. It adds one row per
 * ResultEntry and keeps that entry in the row's Tag. Selected reads those Tags back, so the button
 * states, opening, and the send, link and metadata forms all work from the same rows. Opening
 * turns the entry into an EventEntries.Item and hands it to the AutoMountAndOpenItem that is made
 * with this form. The handlers put on the client's disconnect and native-auth events are removed
 * again when the window is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Libms2.Model;
using Libms2.Model.Search;
using LibShellActionShared;
using Mivoto.EventArgClasses;
using Mivoto.ThumbnailUt;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Mivoto
{
    /// <summary>
    /// The search window (the project window's search button, the jump list's /search, WCF's
    /// SearchExecute): the keywords go to the service's search, and the items found are listed
    /// with their kind, project and time. A result opens through its project's drive, which is
    /// mounted first when it is not (AutoMountAndOpenItem); the send, share-link and metadata
    /// screens open for the selected results as the shell's verbs open them for files.
    /// </summary>
    public class SearchForm : Form
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MivotoClient client;
        private readonly AirbrakeNotifier airbrake;
        private readonly ThumbnailResolver thumbnailCache;
        private readonly Func<FileSendForm> newFileSendForm;
        private readonly Func<FileLinkForm> newFileLinkForm;
        private readonly Func<MetadataForm> newMetadataForm;
        private readonly AutoMountAndOpenItem opener;

        private readonly TextBox keywords;
        private readonly Button bSearch, bOpen, bSend, bLink, bMetadata;
        private readonly ListView results;
        private readonly Label lStatus;

        public SearchForm(MivotoClient client, AirbrakeNotifier airbrake, ThumbnailResolver thumbnailCache,
            Func<FileSendForm> newFileSendForm, Func<FileLinkForm> newFileLinkForm, Func<MetadataForm> newMetadataForm)
        {
            this.client = client;
            this.airbrake = airbrake;
            this.thumbnailCache = thumbnailCache;
            this.newFileSendForm = newFileSendForm;
            this.newFileLinkForm = newFileLinkForm;
            this.newMetadataForm = newMetadataForm;
            opener = new AutoMountAndOpenItem(client, this);

            ClientSize = new Size(640, 400);
            keywords = new TextBox { Name = "keywords", Bounds = new Rectangle(12, 13, 522, 23), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            bSearch = new Button { Name = "bSearch", Text = "検索", Bounds = new Rectangle(540, 12, 88, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            results = new ListView
            {
                Name = "results",
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false,
                Bounds = new Rectangle(12, 43, 616, 310),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            };
            // The column order matches the four strings each row gets in bSearch_Click: name,
            // kind, project, modified time.
            results.Columns.Add("名前", 240);
            results.Columns.Add("種類", 80);
            results.Columns.Add("プロジェクト", 140);
            results.Columns.Add("更新日時", 130);
            lStatus = new Label { Name = "lStatus", Text = "キーワードを入力してください。", AutoEllipsis = true, Bounds = new Rectangle(12, 367, 200, 20), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            bOpen = new Button { Name = "bOpen", Text = "開く", Bounds = new Rectangle(225, 363, 75, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            bSend = new Button { Name = "bSend", Text = MivotoFeatures.FileBin.GetDisplay(), Bounds = new Rectangle(306, 363, 100, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            bLink = new Button { Name = "bLink", Text = MivotoFeatures.FileLink.GetDisplay(), Bounds = new Rectangle(412, 363, 120, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            bMetadata = new Button { Name = "bMetadata", Text = MivotoFeatures.Metadata.GetDisplay(), Bounds = new Rectangle(538, 363, 90, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Controls.AddRange(new Control[] { keywords, bSearch, results, lStatus, bOpen, bSend, bLink, bMetadata });
            // Enter in the keywords box clicks bSearch, so it runs the same search as the button.
            AcceptButton = bSearch;
            MinimumSize = new Size(560, 240);
            StartPosition = FormStartPosition.CenterScreen;
            Text = strings.SearchMivoto;
            Icon = Properties.Resources.FormIco;

            bSearch.Click += bSearch_Click;
            // A double-click or Enter on a row (ItemActivate) and the open button both go through
            // OpenSelected.
            results.SelectedIndexChanged += (s, e) => UpdateButtons();
            results.ItemActivate += (s, e) => OpenSelected();
            bOpen.Click += (s, e) => OpenSelected();
            bSend.Click += bSend_Click;
            bLink.Click += bLink_Click;
            bMetadata.Click += bMetadata_Click;
            // There are no rows yet, so nothing is selected and this starts all four action
            // buttons disabled.
            UpdateButtons();

            // The window closes when the client disconnects or starts native-app authentication.
            EventHandler close = (s, e) => Close();
            // The handlers are kept in variables so the Disposed handler removes these same
            // delegates. A lambda written again there would be a new delegate and would remove
            // nothing.
            EventHandler<RunNativeAppAuthEventArgs> closeForAuth = (s, e) => Close();
            client.MivotoDisconn += close;
            client.RunNativeAppAuth += closeForAuth;
            Disposed += (s, e) =>
            {
                client.MivotoDisconn -= close;
                client.RunNativeAppAuth -= closeForAuth;
            };
        }

        /// <summary>
        /// Builds a new list on each read from the selected rows' Tags, which are ResultEntry
        /// objects. Callers read it once into a local.
        /// </summary>
        private List<ResultEntry> Selected => results.SelectedItems.Cast<ListViewItem>().Select(item => (ResultEntry)item.Tag).ToList();

        /// <summary>
        /// Open and metadata take one result; send and share links take files only, as their
        /// shell verbs do.
        /// </summary>
        private void UpdateButtons()
        {
            var selected = Selected;
            bOpen.Enabled = bMetadata.Enabled = selected.Count == 1;
            // Example: two selected files enable send and link but not open or metadata. One
            // selected folder enables open and metadata only.
            bSend.Enabled = bLink.Enabled = selected.Count > 0 && selected.All(entry => !entry.IsFolder);
        }

        private async void bSearch_Click(object sender, EventArgs e)
        {
            var request = new Request();
            // A null separator array splits on any whitespace and drops empty pieces, so "  a   b
            // " gives two keywords. Blank text gives none and returns before the list is touched,
            // so the last results stay.
            request.Keywords.AddRange(keywords.Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (request.Keywords.Count == 0)
                return;
            // The button stays disabled while the request is awaited, so neither a click nor Enter
            // starts a second search. The finally block enables it again.
            bSearch.Enabled = false;
            // The list is emptied before the request, so a failed search leaves it empty.
            results.Items.Clear();
            lStatus.Text = "検索しています...";
            try
            {
                var response = await client.SearchAsync(request);
                // A null entries list counts as empty. The project column prefers the first
                // volume's name_without_prefix and falls back to its name; entries outside a
                // project show the trimmed My folder label. A modified time that
                // DateTimeOffset.TryParse rejects leaves the cell empty; otherwise the time is
                // shown in local time.
                foreach (var entry in response.entries ?? new List<ResultEntry>())
                    results.Items.Add(new ListViewItem(new[]
                    {
                        entry.name,
                        entry.IsFolder ? "フォルダー" : "ファイル",
                        entry.IsBelongsToProjectFolder ? entry.volumes[0].name_without_prefix ?? entry.volumes[0].name : strings.MyFolder.Trim(),
                        DateTimeOffset.TryParse(entry.modified_at, out var modified) ? modified.LocalDateTime.ToString("yyyy/MM/dd HH:mm") : "",
                    }) { Tag = entry });
                // The count shown is the server's total_count, not the number of rows added.
                lStatus.Text = string.Format("{0} 件", response.total_count);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "検索に失敗しました。");
                airbrake.NotifyAsync(ex, null, Severity.Warning);
                lStatus.Text = "検索できませんでした: " + ex.Message;
            }
            finally
            {
                bSearch.Enabled = true;
                // This runs after success and failure alike. Clearing the list changed the
                // selection, so the buttons are recomputed.
                UpdateButtons();
            }
        }

        private void OpenSelected()
        {
            var selected = Selected;
            // Does nothing unless exactly one row is selected.
            if (selected.Count == 1)
                opener.openItem(ItemOf(selected[0]), false);
        }

        /// <summary>
        /// The result as an event names its item, for the mounts: a project item's path from its
        /// project's name on, a My folder item's from the My folder.
        /// </summary>
        private static EventEntries.Item ItemOf(ResultEntry entry)
        {
            // A missing path_collection or entries gives an empty sequence. The cast gives both
            // sides of ?? the same type.
            var folders = (IEnumerable<PathEntry>)entry.path_collection?.entries ?? new PathEntry[0];
            var inProject = entry.IsBelongsToProjectFolder;
            // Example: in a project, folders A, P (isVolume) and B with entry x.txt give
            // "P/B/x.txt", dropping the folders before the volume. Outside a project, folders R
            // and C with y.txt give "C/y.txt", dropping only the first folder. No folders give
            // just the entry's name. project_name takes volumes[0].name, not the
            // name_without_prefix the list shows.
            return new EventEntries.Item
            {
                id = entry.id,
                type = entry.type,
                scheme = inProject ? "project" : "home",
                project_name = inProject ? entry.volumes[0].name : null,
                path = string.Join("/", (inProject ? folders.SkipWhile(folder => !folder.isVolume) : folders.Skip(1))
                    .Select(folder => folder.name).Concat(new[] { entry.name })),
            };
        }

        private void bSend_Click(object sender, EventArgs e)
        {
            var form = newFileSendForm();
            // Each click gives the new form a fresh list from Selected, so later selection changes
            // in this window do not alter it.
            form.UpdateSearchResults(Selected);
            form.Show();
        }

        private void bLink_Click(object sender, EventArgs e)
        {
            var form = newFileLinkForm();
            form.SearchResults = Selected;
            form.ThumbnailCache = thumbnailCache;
            form.Show();
        }

        private void bMetadata_Click(object sender, EventArgs e)
        {
            var form = newMetadataForm();
            // The metadata button is enabled only when exactly one row is selected, so Selected[0]
            // is that row.
            form.Result = Selected[0];
            form.Show();
        }
    }
}

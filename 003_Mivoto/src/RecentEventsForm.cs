/*
 * Lists the user's recent events and opens the item of the chosen event. The constructor builds
 * the controls and ties the window to the client: a disconnect or a native-app authentication
 * closes it, and disposal removes those handlers. OnLoad then fetches the events asynchronously,
 * adds one row per event and keeps the event itself in the row's Tag. OpenSelected reads that Tag
 * back and passes the target item to the AutoMountAndOpenItem opener, from either the Open button
 * or an activated row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Libms2.Model;
using Mivoto.EventArgClasses;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Mivoto
{
    /// <summary>
    /// The recent-events window (the project window's recent-events button): the latest events
    /// of the user's projects and My folder, newest first, with who did what to which item and
    /// when. An event opens its item (where it is now) through its drive, as a search result does.
    /// </summary>
    public class RecentEventsForm : Form
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>How many of the latest events are listed.</summary>
        private const int Latest = 100;

        /// <summary>
        /// Maps the key from getAction to its Japanese label. An unknown key shows the entry's raw
        /// action field instead.
        /// </summary>
        private static readonly Dictionary<string, string> ActionNames = new Dictionary<string, string>
        {
            ["create"] = "作成", ["trash"] = "削除", ["rename"] = "名前の変更", ["move"] = "移動", ["copy"] = "コピー", ["modify"] = "更新",
        };

        private readonly MivotoClient client;
        private readonly AirbrakeNotifier airbrake;
        private readonly AutoMountAndOpenItem opener;

        /// <summary>
        /// Each row's Tag holds its EventEntries, and OpenSelected casts it back.
        /// </summary>
        private readonly ListView events;
        private readonly Button bOpen;
        private readonly Label lStatus;

        public RecentEventsForm(MivotoClient client, AirbrakeNotifier airbrake)
        {
            this.client = client;
            this.airbrake = airbrake;
            opener = new AutoMountAndOpenItem(client, this);

            ClientSize = new Size(640, 400);
            events = new ListView
            {
                Name = "events",
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false,
                MultiSelect = false,
                Bounds = new Rectangle(12, 12, 616, 341),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            };
            events.Columns.Add("日時", 120);
            events.Columns.Add("ユーザー", 110);
            events.Columns.Add("操作", 80);
            events.Columns.Add("アイテム", 200);
            events.Columns.Add("プロジェクト", 100);
            lStatus = new Label { Name = "lStatus", Text = "読み込んでいます...", AutoEllipsis = true, Bounds = new Rectangle(12, 367, 460, 20), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            bOpen = new Button { Name = "bOpen", Text = "開く", Bounds = new Rectangle(553, 363, 75, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Controls.AddRange(new Control[] { events, lStatus, bOpen });
            MinimumSize = new Size(480, 240);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "最近の更新";
            Icon = Properties.Resources.FormIco;

            // MultiSelect is off, so the count is 0 or 1, and the button is enabled only while a
            // row is selected.
            events.SelectedIndexChanged += (s, e) => bOpen.Enabled = events.SelectedItems.Count == 1;
            events.ItemActivate += (s, e) => OpenSelected();
            bOpen.Click += (s, e) => OpenSelected();
            bOpen.Enabled = false;

            // The window closes when the client disconnects or starts native-app authentication.
            EventHandler close = (s, e) => Close();
            // A second handler is needed because RunNativeAppAuth passes a different EventArgs
            // type than MivotoDisconn.
            EventHandler<RunNativeAppAuthEventArgs> closeForAuth = (s, e) => Close();
            client.MivotoDisconn += close;
            client.RunNativeAppAuth += closeForAuth;
            // Removing the handlers on Disposed stops the client's events from holding this form
            // or calling Close on it after disposal.
            Disposed += (s, e) =>
            {
                client.MivotoDisconn -= close;
                client.RunNativeAppAuth -= closeForAuth;
            };
        }

        /// <summary>
        /// The window shows with "loading" in the status line before the rows arrive. Every failure
        /// after the await is caught here, because an async void method has no caller to take an
        /// exception.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                var all = await client.GetEventsAfterAsync(null, CancellationToken.None);
                // Reverse then Take keeps the last 100 entries of the returned list, last first;
                // for example, 250 entries give rows for entries 249 down to 150.
                foreach (var entry in all.AsEnumerable().Reverse().Take(Latest))
                {
                    var item = entry.getItem();
                    var path = entry.target.item.path;
                    // A differing destination is appended, so "a/x" moved to "b/x" shows "a/x →
                    // b/x". With no source path only "b/x" shows, and an empty or equal
                    // destination leaves the path as it is.
                    if (!string.IsNullOrEmpty(entry.target.to_item.path) && entry.target.to_item.path != path)
                        path = string.IsNullOrEmpty(path) ? entry.target.to_item.path : path + " → " + entry.target.to_item.path;
                    // An unparsable time gives an empty cell, a null user name falls back to the
                    // login, and items outside a project are labelled My folder.
                    events.Items.Add(new ListViewItem(new[]
                    {
                        DateTimeOffset.TryParse(entry.performed_at, out var at) ? at.LocalDateTime.ToString("yyyy/MM/dd HH:mm") : "",
                        entry.account.user.name ?? entry.account.user.login,
                        ActionNames.TryGetValue(entry.getAction(), out var action) ? action : entry.action,
                        path,
                        new ItemScheme(item.scheme).IsProject ? item.project_name : strings.MyFolder.Trim(),
                    }) { Tag = entry });
                }
                // The count of rows added, for example "100 件".
                lStatus.Text = string.Format("{0} 件", events.Items.Count);
            }
            catch (Exception ex)
            {
                // The failure is logged, sent to Airbrake without being awaited and shown in the
                // status line. Rows added before the failure stay in the list.
                Logger.Warn(ex, "最近の更新を読み込めませんでした。");
                airbrake.NotifyAsync(ex, null, Severity.Warning);
                lStatus.Text = "読み込めませんでした: " + ex.Message;
            }
        }

        /// <summary>
        /// The item where the event left it: a rename's or a move's new place.
        /// </summary>
        private void OpenSelected()
        {
            // Nothing happens unless exactly one row is selected. Every row's Tag was set in
            // OnLoad, so the cast holds.
            if (events.SelectedItems.Count == 1)
                opener.openItem(((EventEntries)events.SelectedItems[0].Tag).getTargetItemFirst(), false);
        }
    }
}

/*
 * Runs a dialog that creates, then updates, share links for local files or search results. On load
 * it starts a background fetch of enterprise settings, which retries through a 5-second timer when
 * it fails. It also adds the first destination row and fills the item summary from SearchResults
 * if there are any, otherwise from Files. Each destination row in the table holds a download-limit
 * combo box, a name text box and a delete button. The action button checks settings, builds an
 * ItemMail request from the rows and option controls, fetches settings again, and sends with token
 * refresh suspended. It then shows a FileLinkResultForm, after which the dialog either closes or
 * switches to Update mode, where a later send reuses the returned item mail's id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using Autofac;
using Libms2;
using Libms2.Attributes;
using Libms2.Exceptions;
using Libms2.Model;
using Libms2.Model.Search;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Mivoto
{
    using EventArgClasses;
    using Extensions;
    using Mivoto.Usecases;
    using Properties;
    using Util;
    using Util.ShellSpec;
    using ResourceString = ErrorMessageStrings;

    public partial class FileLinkForm : Form
    {
        /// <summary>
        /// Item mail returned by the last successful send. In Update mode its id goes into the next
        /// request, and its destinations refill the rows in applyResult.
        /// </summary>
        public ItemMail Result;

        private static NLog.Logger Logger
            = NLog.LogManager.GetCurrentClassLogger();
        private static NLog.Logger CLogger
            = NLog.LogManager.GetLogger("FileLink");

        /// <summary>
        /// Backing store for the Files property; it holds the list after the setter has filtered
        /// it.
        /// </summary>
        private string[] files;

        private readonly MivotoClient client;

        /// <summary>
        /// Last state passed to changeState.
        /// </summary>
        private State state;

        /// <summary>
        /// Create until the first successful send; after that it stays Update unless the dialog
        /// closes.
        /// </summary>
        private Mode mode;

        private bool cancelPending = false;

        /// <summary>
        /// True only while the awaited settings fetch and ItemMailAsync run. FormClosing uses it to
        /// intercept user closes, and actionButton_Click returns early while it is set.
        /// </summary>
        private bool sending = false;

        /// <summary>
        /// Starts as the client's cached Enterprise so that addLinkButon_Click, called during Load,
        /// can read dl_restricted before the worker finishes. It is replaced by the worker result
        /// and again by the fresh fetch inside each send.
        /// </summary>
        private Libms2.Model.Enterprise enterprise;

        private class UserCancelException : Exception
        {
            public UserCancelException() : base()
            {
            }
        }

        /// <summary>
        /// Thrown inside a send when the freshly fetched settings no longer allow share links;
        /// caught to warn the user and return to Default.
        /// </summary>
        private class ProhibitFileLinkException : Exception
        {
            public ProhibitFileLinkException() : base()
            {
            }
        }

        /// <summary>
        /// One entry of a row's download-limit combo box; DisplayMember and ValueMember bind to
        /// Title and Value.
        /// </summary>
        private class DownloadLimitItem
        {
            public string Title { get; private set; }

            public int Value { get; private set; }

            public DownloadLimitItem(string title, int value)
            {
                Title = title;
                Value = value;
            }

            public override string ToString()
            {
                return Title;
            }
        }

        private enum State
        {
            Default,
            Running
        }

        private enum Mode
        {
            Create,
            Update
        }

        /// <summary>
        /// Sets mode before calling changeState because the Default branch reads mode to choose the
        /// button texts and whether adding rows is allowed.
        /// </summary>
        private void changeMode(Mode nextMode)
        {
            mode = nextMode;
            changeState(State.Default);
        }

        /// <summary>
        /// Default shows the editing panel. In Create mode the add-row button is visible and the
        /// texts read create/Cancel; in Update mode the add-row button is hidden and the texts read
        /// update/Close. Running swaps to the processing panel and disables the action button until
        /// a Default state returns.
        /// </summary>
        private void changeState(State nextState)
        {
            switch (nextState)
            {
                case State.Default:
                   if (mode == Mode.Create)
                   {
                        defaultPanel.Show();
                        processingPanel.Hide();

                        addLinkButon.Visible = true;
                        actionButton.Enabled = true;

                        actionButton.Text = strings.share_link_window_button_create_title;
                        cancelButton.Text = strings.Cancel;
                   }
                   else
                   {
                        defaultPanel.Show();
                        processingPanel.Hide();

                        addLinkButon.Visible = false;
                        actionButton.Enabled = true;

                        actionButton.Text = strings.share_link_window_button_update_title;
                        cancelButton.Text = strings.Close;
                   }

                   break;
                case State.Running:
                    defaultPanel.Hide();
                    processingPanel.Show();

                    actionButton.Enabled = false;

                    cancelButton.Text = strings.Cancel;

                    break;
            }

            state = nextState;
        }

        public string[] Files
        {
            get
            {
                return files;
            }
            // Drops every entry that lies under another entry's folder. For example, ["C:\a",
            // "C:\a\b.txt"] becomes ["C:\a"]. A null value gives an empty array.
            set
            {
                var files = new List<string>(value ?? new string[0]);

                foreach (var file in value ?? new string[0])
                {
                    // Trailing backslashes are trimmed before one is appended, so "C:\a" and
                    // "C:\a\" both give the prefix "C:\a\", and the entry itself does not match
                    // its own prefix.
                    var dir = file.TrimEnd('\\') + "\\";

                    files.RemoveAll(path => path.StartsWith(dir));

                    // A drive root such as "D:\" gives the prefix "D:\", which also matches the
                    // root entry itself and removes it, so it is added back here. ["D:\", "D:\x"]
                    // ends as ["D:\"], and a repeated root is still kept only once.
                    if (dir.Length == 3 &&
                        char.IsLetter(dir[0]) && dir[1] == ':' && dir[2] == '\\')
                    {
                        files.Add(dir);
                    }
                }

                this.files = files.ToArray();
            }
        }

        /// <summary>
        /// When non-empty, this takes precedence over Files both for the summary at load and for
        /// the item ids that are sent.
        /// </summary>
        public List<ResultEntry> SearchResults { get; set; }

        /// <summary>
        /// Used by applySearchResults to fetch icons for non-folder results.
        /// </summary>
        public ThumbnailUt.ThumbnailResolver ThumbnailCache { get; set; }

        private readonly IComponentContext container;
        private readonly AirbrakeNotifier airbrake;

        private readonly GetEnterpriseUsecase _getEnterpriseUsecase;
        private readonly IGetMivotoObjectInfo _getMivotoObjectInfo;

        /// <summary>
        /// InitializeComponent runs first so that autoDisposer exists before the subscriptions are
        /// handed to it.
        /// </summary>
        public FileLinkForm(
            IComponentContext container,
            MivotoClient client,
            AirbrakeNotifier airbrake,
            GetEnterpriseUsecase getEnterpriseUsecase,
            IGetMivotoObjectInfo getMivotoObjectInfo)
        {
            InitializeComponent();

            this.container = container;

            this.client = client;

            this.airbrake = airbrake;

            // Seeds the settings from the client so the first row can choose its default download
            // limit before any fetch completes.
            enterprise = client.Enterprise;
            Icon = Resources.FormIco;
            _getEnterpriseUsecase = getEnterpriseUsecase;
            _getMivotoObjectInfo = getMivotoObjectInfo;

            // ログアウト応答で閉じる
            autoDisposer.Add(
                Observable.FromEventPattern(
                    h => client.MivotoDisconn += h,
                    h => client.MivotoDisconn -= h)
                .Subscribe(_ => Close()));

            // The form also closes when the client raises RunNativeAppAuth, in the same way as on
            // disconnect.
            autoDisposer.Add(
                Observable.FromEventPattern<RunNativeAppAuthEventArgs>(
                    h => client.RunNativeAppAuth += h,
                    h => client.RunNativeAppAuth -= h)
                .Subscribe(_ => Close()));
        }

        /// <summary>
        /// Order matters: the worker starts first, the first row reads the seeded enterprise, and
        /// changeMode runs last so the button texts and panels are set after the rest of the
        /// content.
        /// </summary>
        private void FileLinkForm_Load(
            object sender, EventArgs e)
        {
            AnalyticsShim.TrackEvent("Open file link");

            enterpriseFetchRequestWorker.RunWorkerAsync();

            addLinkButon_Click(this, null);

            if (SearchResults != null && SearchResults.Count > 0)
            {
                applySearchResults();
            }
            else
            {
                applyFiles();
            }

            notifyToolTip.ToolTipTitle = strings.item_mail_check_box_notify_title;
            notifyToolTip.SetToolTip(setNotify, strings.item_mail_check_box_notify_tooltip);

            // These bindings make the password box and the date picker enabled only while their
            // checkboxes are checked, including when the worker checks them later.
            password.DataBindings.Add(new Binding("Enabled", setPassword, "Checked"));
            expired.DataBindings.Add(new Binding("Enabled", setExpired, "Checked"));

            changeMode(Mode.Create);
        }

        /// <summary>
        /// Acts only while a send is running and the user is closing the window; every other close
        /// reason passes through. Both answers keep the form open, and Yes also sets cancelPending.
        /// </summary>
        private void FileLinkForm_FormClosing(
            object sender, FormClosingEventArgs e)
        {
            if (sending && e.CloseReason == CloseReason.UserClosing)
            {
                if (MessageBox.Show(
                        this, strings.QeurySendCancel, Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) ==
                    DialogResult.Yes)
                {
                    cancelPending = true;
                    e.Cancel = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Inserts a link row just before the table's last row. With RowCount 2, insertRow is 1 and
        /// RowCount becomes 3, so the new row sits at 1 and the last row moves to 2.
        /// </summary>
        private void addLinkButon_Click(
            object sender, EventArgs e)
        {
            table.SuspendLayout();

            var insertRow = table.RowCount - 1;

            // insertRow行目に挿入
            table.RowCount += 1;
            table.RowStyles.Insert(insertRow, new RowStyle()
            {
                SizeType = SizeType.AutoSize
            });

            var comboBox = new ComboBox();
            comboBox.Name = string.Format("downloadLimit{0}", insertRow);
            comboBox.DisplayMember = "Title";
            comboBox.ValueMember = "Value";
            // buildDestinations and the selection below cast these Value integers to and from
            // DownloadLimit, so 0, 1 and 2 must match that enum's numeric values.
            comboBox.DataSource = new DownloadLimitItem[]
            {
                new DownloadLimitItem(
                    DownloadLimit.None.Title(), 0),
                new DownloadLimitItem(
                    DownloadLimit.Once.Title(), 1),
                new DownloadLimitItem(
                    DownloadLimit.OnlyPreview.Title(), 2),
            };
            comboBox.Dock = DockStyle.Fill;
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The tab order follows rows: row 1 gets 10, 11 and 12 for combo, name and delete; row
            // 2 gets 20, 21 and 22.
            comboBox.TabIndex = 10 * insertRow;
            table.Controls.Add(comboBox, 0, insertRow);

            // When the admin restricts downloads, new rows default to preview only; otherwise they
            // default to no limit.
            if (enterprise.settings.item_mails.dl_restricted)
            {
                comboBox.SelectedValue = (int)DownloadLimit.OnlyPreview;
            }
            else
            {
                comboBox.SelectedValue = (int)DownloadLimit.None;
            }

            var textBox = new TextBox();
            textBox.Name = string.Format("linkName{0}", insertRow);
            textBox.Dock = DockStyle.Fill;
            textBox.TabIndex = 10 * insertRow + 1;
            table.Controls.Add(textBox, 1, insertRow);

            var deleteButton = new Button();
            deleteButton.Name = string.Format("deleteLink{0}", insertRow);
            deleteButton.Anchor = AnchorStyles.None;
            deleteButton.Size = new System.Drawing.Size(19, 19);
            // Every row's delete button shares one handler, which finds its row from the sender's
            // cell position.
            deleteButton.Click += deleteLink_Click;
            deleteButton.Image = Resources.DeleteBtn;
            deleteButton.FlatStyle = FlatStyle.Flat;
            deleteButton.FlatAppearance.BorderSize = 0;
            deleteButton.Margin = new Padding(0);
            deleteButton.TabIndex = 10 * insertRow + 2;
            table.Controls.Add(deleteButton, 2, insertRow);

            table.ResumeLayout();
        }

        /// <summary>
        /// Removes and disposes the clicked row's controls, moves each later row up by one cell,
        /// then shrinks RowCount (never below 1) and removes that row's style.
        /// </summary>
        private void deleteLink_Click(
            object sender, EventArgs e)
        {
            var row = table.GetRow((Control)sender);

            table.SuspendLayout();

            for (var col = 0; col < table.ColumnCount; col++)
            {
                var control = table.GetControlFromPosition(col, row);

                if (control != null)
                {
                    table.Controls.Remove(control);
                    control.Dispose();
                }
            }

            // Shifting starts at the row after the deleted one, so rows 3 and 4 become 2 and 3,
            // and no cell ends up with two controls.
            for (var _row = row + 1; _row < table.RowCount; _row++)
            {
                for (var col = 0; col < table.ColumnCount; col++)
                {
                    var control = table.GetControlFromPosition(col, _row);

                    if (control != null)
                    {
                        table.SetCellPosition(
                            control, new TableLayoutPanelCellPosition(col, _row - 1));
                    }
                }
            }

            // 行を削除
            if (table.RowCount > 1)
            {
                table.RowCount--;
            }

            if (table.RowStyles.Count > row)
            {
                table.RowStyles.RemoveAt(row);
            }

            table.ResumeLayout();

            // 完全削除を可能にしない
            if (table.Controls.Count < 3)
            {
                addLinkButon_Click(sender, e);
            }
        }

        private void showList_Click(
            object sender, EventArgs e)
        {
            // Opens the list of item names that applyFiles or applySearchResults built, anchored
            // at the button's top-left corner.
            contextMenu.Show(showList, System.Drawing.Point.Empty);
        }

        /// <summary>
        /// Runs on the worker thread and blocks on the usecase task. A failure arrives in
        /// RunWorkerCompleted as e.Error.
        /// </summary>
        private void enterpriseFetchRequestWorker_DoWork(
            object sender, DoWorkEventArgs e)
        {
            e.Result = _getEnterpriseUsecase.Invoke().Result;
        }

        /// <summary>
        /// On success it applies the admin defaults to the option controls; on failure it starts
        /// the timer for a later retry.
        /// </summary>
        private void enterpriseFetchRequestWorker_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                enterprise = (Libms2.Model.Enterprise)e.Result;
                // Notification starts checked unless the admin turned the default off.
                setNotify.Checked = !enterprise.settings.item_mails.notify_default_off;
                expired.MinDate = DateTime.Today;

                // A default_limit below 1 means no default expiry. Otherwise expiry is checked and
                // set ahead; for example, 7 gives today plus 7 days.
                if (enterprise.settings.item_mails.default_limit < 1)
                {
                    expired.Value = DateTime.Today;
                    setExpired.Checked = false;
                }
                else
                {
                    expired.Value = DateTime.Today.AddDays(
                        (double)enterprise.settings.item_mails.default_limit);
                    setExpired.Checked = true;
                }

                // A required password locks the checkbox on. Checking it fires
                // setPassword_CheckedChanged, which fills in a generated password when the box was
                // not already checked.
                if (enterprise.settings.item_mails.password_required)
                {
                    setPassword.Enabled = false;
                    setPassword.Checked = true;

                    setPassword.Text = strings.PasswordRequired;
                }

                var expiresAtRequired =
                    enterprise.settings.item_mails.expires_at_required;
                var maxLimit = enterprise.settings.item_mails.max_limit;

                // A required expiry forces the checkbox on and disables it; otherwise the earlier
                // default stays.
                setExpired.Enabled = !expiresAtRequired;
                setExpired.Checked = expiresAtRequired || setExpired.Checked;
                // A positive max_limit caps the picker at today plus that many days. For example,
                // 30 allows up to 30 days ahead. Zero or less leaves the existing MaxDate.
                expired.MaxDate = maxLimit > 0 ? (
                            DateTime.Today.AddDays(maxLimit)
                        ) : expired.MaxDate;

                labelLimitSetByAdmin.Visible = expiresAtRequired;
                // The first argument is MaxDate plus one day minus one second, the last second of
                // the final allowed day; the second is its distance in days. With max_limit 30
                // these are that day at 23:59:59 and 30. The label shows only when expiry is
                // required.
                labelLimitSetByAdmin.Text = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    maxLimit <= 0 ? strings.LimitSetByAdminNomax : strings.LimitSetByAdminMax,
                    (expired.MaxDate.AddDays(1d).AddSeconds(-1d)),
                    expired.MaxDate.Subtract(DateTime.Today).TotalDays);
            }
            else
            {
                enterpriseFetchRequestTimer.Start();
            }
        }

        /// <summary>
        /// Stopping the timer first gives one retry per failure; another failure restarts it
        /// through RunWorkerCompleted. The busy check avoids starting a worker that is already
        /// running.
        /// </summary>
        private void enterpriseFetchRequestTimer_Tick(
            object sender, EventArgs e)
        {
            enterpriseFetchRequestTimer.Stop();
            if (!enterpriseFetchRequestWorker.IsBusy)
            {
                enterpriseFetchRequestWorker.RunWorkerAsync();
            }
        }

        private async void actionButton_Click(
            object sender, EventArgs e)
        {

            // This first check uses the settings already held, so a prohibited user gets a warning
            // without any network call.
            if (!enterprise.settings.share_link.create_share_link
                || !enterprise.settings.share_link.enabled)
            {
                MessageBox.Show(
                    this, string.Format(strings.ProhibitFileLink),
                    Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (enterprise.settings.item_mails.password_required
                && password.Text.Length == 0)
            {
                MessageBox.Show(
                    this, string.Format(strings.Err_blank_password_error),
                    Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return;
            }

            // Guards against a second send starting while one is still awaited.
            if (sending) return;

            var request = new Libms2.Model.ItemMail
            {
                @async = true,
                share_link = true,
                destinations = buildDestinations().ToArray(),
                notify = setNotify.Checked,
                expires_at = setExpired.Checked
                    ? expired.Value.ToString("yyyy-MM-dd")
                    : null,
                password = setPassword.Checked || enterprise.settings.item_mails.password_required
                    ? password.Text
                    : null
            };

            if (SearchResults != null && SearchResults.Count > 0)
            {
                request.item_ids = SearchResults.Select(r => r.id).ToArray();
            }
            else
            {
                // Each local path is mapped to its object id, and paths with no info or no id are
                // dropped, so the array can be shorter than Files or empty.
                request.item_ids = Files.Select(
                    f => _getMivotoObjectInfo.GetMivotoObjectInfo(f)?.Id
                ).Where(it => it != null).ToArray();
            }

            changeState(State.Running);

            // Outside Update mode, this client call happens before the request is sent.
            if (mode != Mode.Update)
                client.OnFileLinkCreateDone();

            Logger.Info("ファイルリンクの作成を開始しました。");

            try
            {
                cancelPending = false;

                sending = true;

                try
                {
                    // Settings are fetched again so that a share-link ban made after the form
                    // opened still stops the send.
                    enterprise = await client.GetEnterpriseAsync();

                    if (!enterprise.settings.share_link.create_share_link
                        || !enterprise.settings.share_link.enabled)
                    {
                        throw new ProhibitFileLinkException();
                    }

                    // The token is refreshed once and then refresh is suspended until
                    // ItemMailAsync ends; the finally resumes it even when the call throws.
                    client.RunRefreshToken();
                    client.SuspendRefreshToken();

                    try
                    {
                        // Setting the id makes the server update the existing item mail instead of
                        // creating another.
                        if (mode == Mode.Update) request.id = Result.id;

                        Result = await client.ItemMailAsync(request);
                    }
                    finally
                    {
                        client.ResumeRefreshToken();
                    }
                }
                finally
                {
                    // sending is cleared before the result dialog opens, so closing during or
                    // after it is no longer intercepted.
                    sending = false;
                }

                Logger.Info("ファイルリンクの作成が成功しました。");

                DialogResult result;
                // The result form comes from the container and is disposed when the using block
                // ends.
                using (var form = container.Resolve<FileLinkResultForm>())
                {
                    form.Result = Result;
                    form.Password = setPassword.Checked || enterprise.settings.item_mails.password_required
                        ? this.password.Text
                        : null;
                    result = form.ShowDialog(this);
                }

                // Yes closes the dialog. Any other answer switches to Update mode and shows the
                // server's destinations in the rows.
                if (result == DialogResult.Yes)
                {
                    Close();
                }
                else
                {
                    changeMode(Mode.Update);
                    applyResult();
                }
            }
            catch (Exception ex)
            {
                // Every failure path returns to Default so the inputs can be edited and sent
                // again. A user cancel shows nothing, and a ban shows the warning.
                if (ex is MivotoClient.UserCancelException)
                {
                    changeState(State.Default);
                }
                else if (ex is ProhibitFileLinkException) {
                    changeState(State.Default);
                    MessageBox.Show(
                        this, string.Format(strings.ProhibitFileLink),
                        Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    changeState(State.Default);

                    airbrake.Notify(ex, severity: Severity.Error);

                    Logger.Debug(ex, "ファイルリンク作成失敗");
                    Logger.Warn(ex, "ファイルリンクの作成が失敗しました。");

                    // Only the listed server errors get a specific message. The error's
                    // MivotoErrorCodeAttribute Code is used as the key into ErrorMessageStrings.
                    // Everything else falls back to the generic message.
                    var ex2 = ExceptionDecomposer.TryDecompose(ex);

                    if (ex2 is BlankDestinationsErrorException ||
                        ex2 is InvalidDestinationsErrorException ||
                        ex2 is InvalidDestinationTypeErrorException ||
                        ex2 is InvalidItemIdsErrorException ||
                        ex2 is EnterpriseQuotaShortageErrorException ||
                        ex2 is InvalidPasswordErrorException ||
                        ex2 is BlankPasswordErrorException ||
                        ex2 is EnterpriseQuotaShortageError ||
                        ex2 is ExpiresAtRequiredError ||
                        ex2 is TooLateExpiresAtError)
                    {
                        var m = ResourceString.ResourceManager.GetString(
                            ex2.GetType().GetCustomAttribute<MivotoErrorCodeAttribute>()?.Code ?? ""
                        );

                        this.TryShowMessageBox(
                            m, Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        this.TryShowMessageBox(
                            strings.ErrSendGeneric,
                            Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

        private void cancelButton_Click(
            object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts at row 1 to skip the header row, and skips rows that lack a combo box or text
        /// box, such as the table's last row.
        /// </summary>
        private List<Destination> buildDestinations()
        {
            var destinations = new List<Destination>();

            for (var row = 1; row < table.RowCount; row++)
            {
                var comboBox
                    = table.GetControlFromPosition(0, row) as ComboBox;
                var textBox
                    = table.GetControlFromPosition(1, row) as TextBox;

                if (comboBox == null || textBox == null)
                {
                    continue;
                }

                var url = textBox.Text;

                // A blank name becomes "URL" followed by the row index; for example, a blank
                // second link row gets "URL 2". It is written back so the user sees the name that
                // was sent.
                if (url == null || url.Length == 0)
                {
                    url = string.Format("URL {0}", row);
                }

                textBox.Text = url;

                // The id comes from the text box Tag, which applyResult sets in Update mode and
                // which is null for rows added since.
                destinations.Add(new Destination
                {
                    id = textBox.Tag as string,
                    identifier = url,
                    download_limit = ((DownloadLimit)comboBox.SelectedValue).MivotoValue(),
                });
            }

            return destinations;
        }

        //ファイルの情報を表示する
        private void applyFiles()
        {
            var sw = new StringWriter();

            var i = 0;
            contextMenu.Items.Clear();

            foreach (var file in Files)
            {
                if (i == 0)
                {
                    fileIconBox.Image = UtSHIL.GetImage(
                        file, UtSHIL.SHIL.ExtraLarge);
                }
                else
                {
                    sw.Write(", ");
                }

                sw.Write(Path.GetFileName(file));
                contextMenu.Items.Add(
                    Path.GetFileName(file), UtSHIL.GetImage(
                        file, UtSHIL.SHIL.Large));

                i++;
            }

            fileName.Text = sw.ToString();
            fileCount.Text = string.Format(strings.SendItemsCount, i);
        }

        /// <summary>
        /// Same summary as applyFiles, built from search results. Folders use a static icon; files
        /// go through ThumbnailCache, with a fallback icon when no thumbnail is found.
        /// </summary>
        public void applySearchResults()
        {
            var sw = new StringWriter();

            contextMenu.Items.Clear();

            foreach (var sr in SearchResults.Select((v, i) => new { v, i }))
            {
                if (sr.i == 0)
                {
                    if (sr.v.IsFolder)
                    {
                        fileIconBox.Image = Resources.folder_large;
                    }
                    else
                    {
                        ThumbnailCache.Resolve(
                            client, sr.v.id,
                            (state, e) => fileIconBox.Image = e.Pic,
                            state => fileIconBox.Image = Resources.file_large);
                    }
                }
                else
                {
                    sw.Write(", ");
                }

                sw.Write(sr.v.name);

                if (sr.v.IsFolder)
                {
                    contextMenu.Items.Add(sr.v.name, Resources.folder_small);
                }
                else
                {
                    // The context-menu items for files are added inside the Resolve callbacks
                    // rather than directly in this loop.
                    ThumbnailCache.Resolve(
                        client, sr.v.id,
                        (state, e) => contextMenu.Items.Add(sr.v.name, e.Pic),
                        state => contextMenu.Items.Add(sr.v.name, Resources.file_small));
                }
            }

            fileName.Text = sw.ToString();
            fileCount.Text = string.Format(
                strings.SendItemsCount, SearchResults.Count);
        }

        /// <summary>
        /// Requires Result.destinations to have at least as many entries as there are link rows, in
        /// row order, because link row n reads entry n − 1.
        /// </summary>
        private void applyResult()
        {
            var destinations = this.Result.destinations;

            for (var row = 1; row < table.RowCount; row++)
            {
                var comboBox
                    = table.GetControlFromPosition(0, row) as ComboBox;
                var textBox
                    = table.GetControlFromPosition(1, row) as TextBox;
                var deleteButton
                    = table.GetControlFromPosition(2, row) as Button;

                if (comboBox == null || textBox == null || deleteButton == null)
                {
                    continue;
                }

                var destination = destinations[(row - 1)];
                var id = destination.id;
                var url = destination.identifier;
                var limit = destination.download_limit;

                comboBox.SelectedValue = (int)limit.DownloadLimitValue();
                textBox.Text = url;
                textBox.Tag = id;
                // Hiding the delete button keeps destinations that already exist on the server
                // from being removed in Update mode.
                deleteButton.Visible = false;
            }
        }

        /// <summary>
        /// Checking the box fills in a 16-character password generated by the client, and
        /// unchecking it clears the box.
        /// </summary>
        private void setPassword_CheckedChanged(object sender, EventArgs e)
        {
            password.Text = setPassword.Checked
                ? client.GeneratePassword(16)
                : "";
        }

        private void FileLinkForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }
    }
}

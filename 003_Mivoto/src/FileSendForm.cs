/*
 * Drives a dialog that mails files or search-result items to a list of recipients. Public methods
 * fill the item list first: SetLocalFiles or SetRemoteFiles followed by UpdateFiles, or
 * UpdateSearchResults. On load, the recipient grid is rebuilt in code and a background worker
 * fetches the enterprise settings, retrying every five seconds on failure; those settings then set
 * the defaults and limits for notification, password, expiry, title and message. Recipients are
 * added from the address book or as a typed address and kept in addedEntries, and each list change
 * reruns CheckCondition to enable or disable Send. bSend_Click builds an ItemMail request and runs
 * either a direct upload with progress or a remote send on a worker task; the sending and
 * cancelPending flags are shared with FormClosing and SendProgress, so closing the form during a
 * local upload turns into a cancellation.
 */
using Autofac;
using Mivoto.EventArgClasses;
using Mivoto.Extensions;
using Mivoto.Models;
using Mivoto.ThumbnailUt;
using Mivoto.Usecases;
using Mivoto.Util;
using Mivoto.Util.ShellSpec;
using Libms2.Attributes;
using Libms2.Exceptions;
using Libms2.Model;
using Libms2.Model.Search;
using NLog;
using Reactive.Bindings.Extensions;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Mivoto.UtSHIL;

namespace Mivoto
{
    public partial class FileSendForm : Form
    {
        // ReSharper disable InconsistentNaming
        private static Logger Logger = LogManager.GetCurrentClassLogger();
        private static Logger CLogger = LogManager.GetLogger("ItemMail");
        // ReSharper restore InconsistentNaming

        private readonly IComponentContext container;
        /// <summary>
        /// Supplies the enterprise at construction, carries out both kinds of send and raises the
        /// disconnect and native-auth events that close this form.
        /// </summary>
        private readonly MivotoClient client;
        /// <summary>
        /// Paths chosen for sending; it starts empty, so UpdateFiles and Files never see null even
        /// before SetLocalFiles or SetRemoteFiles is called.
        /// </summary>
        private string[] files = new string[0];
        /// <summary>
        /// Set by FormClosing when the user confirms cancellation, and read only in SendProgress,
        /// which only the local send path passes to the client.
        /// </summary>
        private bool cancelPending;
        /// <summary>
        /// True only while the send task runs; it blocks a second send, keeps Send disabled through
        /// CheckCondition, and makes FormClosing ask before closing.
        /// </summary>
        private bool sending;
        /// <summary>
        /// Recipients shown in the grid through addressEntryBindingSource; GetDestinations turns
        /// them into the request's destinations.
        /// </summary>
        private BindingList<AddressEntry> addedEntries = new BindingList<AddressEntry>();

        /// <summary>
        /// Remembered so that destinations_CellDoubleClick can tell clicks on the delete column
        /// apart from other clicks.
        /// </summary>
        private DataGridViewButtonColumn gcDeleteButton;
        /// <summary>
        /// Taken from the client at construction, then replaced by the usecase result when
        /// bwInitial completes; CheckCondition keeps Send disabled while it is null.
        /// </summary>
        private Enterprise enterprise;
        private readonly AirbrakeNotifier airbrake;
        private readonly RunOnUIThread uiThread;
        private readonly GetEnterpriseUsecase _getEnterpriseUsecase;

        public FileSendForm(
            IComponentContext container,
            MivotoClient client,
            ThumbnailResolver thumbnailCache,
            AirbrakeNotifier airbrake,
            RunOnUIThread uiThread,
            GetEnterpriseUsecase getEnterpriseUsecase,
            IGetMivotoObjectInfo getMivotoObjectInfo)
        {
            // Creates the designer controls before any field or subscription below touches them.
            InitializeComponent();
            this.container = container;
            this.client = client;
            this.thumbnailCache = thumbnailCache;
            this.airbrake = airbrake;
            this.uiThread = uiThread;
            _getEnterpriseUsecase = getEnterpriseUsecase;
            _getMivotoObjectInfo = getMivotoObjectInfo;

            Icon = global::Mivoto.Properties.Resources.FormIco;
            this.enterprise = client.Enterprise;

            // Closes the form when the client raises MivotoDisconn; the subscription is kept by
            // autoDisposer, which is created on this form's components container.
            autoDisposer.Add(
                Observable
                    .FromEventPattern(
                        new Action<EventHandler>(h => client.MivotoDisconn += h.Invoke),
                        new Action<EventHandler>(h => client.MivotoDisconn -= h.Invoke))
                    .Subscribe(_ => Close())
            );

            // Also closes the form when the client raises RunNativeAppAuth.
            autoDisposer.Add(
                Observable
                    .FromEventPattern<RunNativeAppAuthEventArgs>(
                        h => client.RunNativeAppAuth += h.Invoke,
                        h => client.RunNativeAppAuth -= h.Invoke)
                    .Subscribe(_ => Close())
            );
        }

        // ReSharper disable InconsistentNaming
        public class UpDownColumn : DataGridViewComboBoxColumn
        {
            /// <summary>
            /// Makes every cell in the column an UpDownCell, so the column draws its own arrow
            /// instead of the combo box button.
            /// </summary>
            public UpDownColumn()
            {
                this.CellTemplate = new UpDownCell();
            }
        }
        public class UpDownCell : DataGridViewComboBoxCell
        {
            /// <summary>
            /// Draws the normal cell first and then a small gray down-pointing chevron near the
            /// right edge. The load code sets DisplayStyle Nothing on these columns, so this
            /// chevron is the only dropdown cue. Example: for a cell with Top 0 and Height 21,
            /// median is 10 and the points are (Right-4, 9), (Right-7, 12) and (Right-10, 9).
            /// </summary>
            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

                int median = cellBounds.Top + cellBounds.Height / 2;

                var drawAreaPoints = new Point[]
                {
                    new Point(cellBounds.Right - 4,     median - 1),
                    new Point(cellBounds.Right - 4 - 3, median + 2),
                    new Point(cellBounds.Right - 4 - 6, median - 1),
                };

                // Saves the graphics state so that the HighQuality smoothing mode set here does
                // not carry over into painting that happens after this cell.
                var tmp = graphics.Save();
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.DrawLines(new Pen(Color.Gray, 1.5f), drawAreaPoints);
                graphics.Restore(tmp);
            }
        }
        // ReSharper restore InconsistentNaming

        private void FileSendForm_Load(object sender, EventArgs e)
        {
            // Binds the grid to the form's own recipient list before the columns are rebuilt, so
            // that the DataPropertyName values below resolve against AddressEntry objects.
            addressEntryBindingSource.DataSource = addedEntries;

            // Removes the designer columns; in their place the grid gets four columns: a summary,
            // language, download limit and a delete button.
            destinations.Columns.Clear();
            {
                var c = new DataGridViewTextBoxColumn
                {
                    ReadOnly = true,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                    HeaderText = strings.address_book_tableview_column_mail_address,
                    DataPropertyName = "要約",
                    SortMode = DataGridViewColumnSortMode.NotSortable

                };
                c.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                destinations.Columns.Add(c);
            }
            {
                var source = new List<Tuple<string, string>>();
                source.Add(new Tuple<string, string>("ja", FileDeliveryLangs.ja));
                source.Add(new Tuple<string, string>("en", FileDeliveryLangs.en));

                var c = new UpDownColumn
                {
                    HeaderText = strings.item_mail_language_title,
                    DataPropertyName = "Lang",
                    Width = 70,
                    DataSource = source,
                    ValueMember = "Item1",
                    DisplayMember = "Item2",
                    ReadOnly = true,
                    DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                };
                destinations.Columns.Add(c);
                // A click on a cell in this column opens a popup menu that offers the ja/en
                // choices from the column's DataSource.
                cellActivatedEvents[c] = (rowItem, cell) => DisplaySelectorPopupFor(cell, rowItem);
            }
            {
                var source = new List<Tuple<string, string>>();
                // Item1 is the value stored in DownloadLimitByText and Item2 is the text shown;
                // "Unlimited", "Once" and "Preview" are the only values this popup can set.
                source.Add(new Tuple<string, string>("Unlimited", DownloadLimitText.Unlimited));
                source.Add(new Tuple<string, string>("Once", DownloadLimitText.Once));
                source.Add(new Tuple<string, string>("Preview", DownloadLimitText.Preview));

                var c = new UpDownColumn
                {
                    HeaderText = strings.item_mail_download_limit_title,
                    DataPropertyName = "DownloadLimitByText",
                    Width = 80,
                    DataSource = source,
                    ValueMember = "Item1",
                    DisplayMember = "Item2",
                    ReadOnly = true,
                    DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                };
                destinations.Columns.Add(c);
                cellActivatedEvents[c] = (rowItem, cell) => DisplaySelectorPopupFor(cell, rowItem);
            }
            {
                var c = new DataGridViewButtonColumn
                {
                    HeaderText = "",
                    Text = strings.menu_edit_delete,
                    UseColumnTextForButtonValue = true,
                    Width = 50
                };
                destinations.Columns.Add(c);
                // Deleting from addedEntries raises ListChanged, which reruns CheckCondition, so
                // Send is disabled when the last recipient goes.
                cellActivatedEvents[c] = (rowItem, cell) => addedEntries.Remove(rowItem as AddressEntry);
                gcDeleteButton = c;
            }

            // Fetches the enterprise settings off the UI thread; until
            // bwInitial_RunWorkerCompleted switches to Default, the Loading mode hides the input
            // panel.
            bwInitial.RunWorkerAsync();
            SetUIMode(UIMode.Loading);
        }

        /// <summary>
        /// Builds a popup menu from the column's DataSource, reading DisplayMember for each item's
        /// text and ValueMember for the value; clicking an item sets that value on the cell.
        /// Example: choosing the "Once" entry sets cell.Value to "Once". Null items are skipped,
        /// and a null display value becomes an empty label. The popup opens at the cell's
        /// lower-left corner, converted to screen coordinates. Columns that are not combo box
        /// columns get no popup.
        /// </summary>
        private void DisplaySelectorPopupFor(DataGridViewCell cell, object rowItem)
        {
            var column = cell.OwningColumn;
            if (column is DataGridViewComboBoxColumn gc)
            {
                var popup = new ContextMenuStrip();
                foreach (object dataItem in (System.Collections.IEnumerable)gc.DataSource)
                    if (dataItem != null)
                        popup.Items.Add(
                            dataItem.GetType().GetProperty(gc.DisplayMember).GetValue(dataItem)?.ToString() ?? "",
                            null,
                            (a, b) => cell.Value = dataItem.GetType().GetProperty(gc.ValueMember).GetValue(dataItem));
                var tableRect = cell.DataGridView.GetCellDisplayRectangle(cell.ColumnIndex, cell.RowIndex, true);
                var screenLocation = cell.DataGridView.PointToScreen(new Point(tableRect.X, tableRect.Bottom));
                popup.Show(screenLocation);
            }
        }

        public string[] Files => files;
        public List<ResultEntry> SearchResults { get; set; }

        private ThumbnailResolver thumbnailCache { get; }

        /// <summary>
        /// Keeps each given path but drops any other path that lies inside it. Example: for
        /// "D:\docs" and "D:\docs\a.txt", dir becomes "D:\docs\", so "D:\docs\a.txt" is removed and
        /// "D:\docs" stays. A drive root such as "C:\" also matches its own prefix and is removed,
        /// so the check below adds it back. A null input gives an empty array.
        /// </summary>
        public void SetRemoteFiles(string[] filesIn)
        {
            List<string> l = new List<string>(filesIn ?? new string[0]);
            foreach (string f in (filesIn ?? new string[0]))
            {
                string dir = f.TrimEnd('\\') + @"\";
                l.RemoveAll(p => p.StartsWith(dir));
                if (dir.Length == 3 &&
                    char.IsLetter(dir[0]) &&
                    dir[1] == ':' && dir[2] == '\\')
                    l.Add(dir);
            }
            files = l.ToArray();
        }

        /// <summary>
        /// Stores the send mode and fills the header from files: the first file's extra-large shell
        /// icon, a comma-separated list of names, one menu item per file with a large icon, the
        /// item count, and the window title for direct or normal delivery.
        /// </summary>
        public void UpdateFiles(bool localSend)
        {
            this.localSend = localSend;
            var sw = new StringWriter();
            var i = 0;
            cmsFiles.Items.Clear();
            foreach (string s in files)
            {
                if (i == 0) pictureBox1.Image = UtSHIL.GetImage(s, UtSHIL.SHIL.ExtraLarge);
                if (i != 0) sw.Write(", ");
                sw.Write(Path.GetFileName(s));
                cmsFiles.Items.Add(Path.GetFileName(s), UtSHIL.GetImage(s, UtSHIL.SHIL.Large));
                i++;
            }
            lFiles.Text = sw.ToString();
            lCount.Text = string.Format(strings.SendItemsCount, i);
            Text = localSend ? strings.DirectFileDelivery : strings.FileDelivery;
        }

        /// <summary>
        /// Same header filling for server search results. Folders use built-in icons; files get
        /// thumbnails through thumbnailCache, with fallback images in the failure callbacks. File
        /// menu items are added inside those callbacks rather than in the loop, so their order
        /// follows the order in which the callbacks run. The results list must not be null.
        /// </summary>
        public void UpdateSearchResults(List<ResultEntry> results)
        {
            SearchResults = results;
            var sw = new StringWriter();
            cmsFiles.Items.Clear();
            foreach (var sr in SearchResults.Select((v, i) => new { v, i }))
            {
                if (sr.i == 0)
                {
                    if (sr.v.IsFolder)
                        pictureBox1.Image = Properties.Resources.folder_large;
                    else
                    {
                        thumbnailCache.Resolve(client, sr.v.id, (state, e) =>
                        {
                            pictureBox1.Image = e.Pic;
                        }, state =>
                        {
                            pictureBox1.Image = Properties.Resources.file_large;
                        });
                    }
                }
                else
                    sw.Write(", ");
                sw.Write(sr.v.name);
                if (sr.v.IsFolder)
                    cmsFiles.Items.Add(sr.v.name, Properties.Resources.folder_small);
                else
                {
                    thumbnailCache.Resolve(client, sr.v.id, (state, e) =>
                    {
                        cmsFiles.Items.Add(sr.v.name, e.Pic);
                    }, _ =>
                    {
                        cmsFiles.Items.Add(sr.v.name, Properties.Resources.file_small);
                    });
                }
            }
            lFiles.Text = sw.ToString();
            lCount.Text = string.Format(strings.SendItemsCount, SearchResults.Count);
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Maps each recipient's DownloadLimit to the request value: null stays null (no limit), 1
        /// stays 1, and any other number, such as 0 or 3, becomes 0. Email and language are copied
        /// as they are.
        /// </summary>
        private Destination[] GetDestinations()
        {
            var destinations = new List<Destination>();

            foreach (var entry in addedEntries)
            {
                if (entry.DownloadLimit == null)
                {
                    destinations.Add(new Destination { email = entry.メールアドレス, download_limit = null, lang = entry.Lang });
                }
                else if (entry.DownloadLimit == 1)
                {
                    destinations.Add(new Destination { email = entry.メールアドレス, download_limit = 1, lang = entry.Lang });
                }
                else
                {
                    destinations.Add(new Destination { email = entry.メールアドレス, download_limit = 0, lang = entry.Lang });
                }
            }

            return destinations.ToArray();
        }

        /// <summary>
        /// The subject is checked before the sending guard, so an empty subject always shows a
        /// warning and no request is built.
        /// </summary>
        private async void bSend_Click(object sender, EventArgs e)
        {
            if (this.tbTitle.TextLength == 0)
            {
                this.TryShowMessageBox(
                    strings.item_mail_alert_empty_subject,
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            if (sending) return;

            // A password is sent when the box is checked or when the enterprise requires one, and
            // is null otherwise. The expiry date goes as yyyy-MM-dd only while the limit box is
            // checked. An empty message becomes null, and CRLF line breaks are turned into LF, the
            // reverse of the conversion on load.
            var request = new ItemMail
            {
                notify = this.isNotifyCheckBox.Checked,
                password = cbSetPassword.Checked || enterprise.settings.item_mails.password_required ? tbPassword.Text : null,
                expires_at = cbSetLimit.Checked ? dtpLimit.Value.ToString("yyyy-MM-dd") : null,
                message = this.tbMessage.TextLength != 0 ? tbMessage.Text.Replace("\r\n", "\n") : null,
                destinations = GetDestinations(),
                title = tbTitle.Text,
                async = !localSend,
                auto_send = cbAutoSend.Checked,
            };
            System.Action onSuccessful;
            System.Action setUI;
            System.Action action;

            // A local send uploads the file paths themselves with no item ids and reports progress
            // through SendProgress. The token refresh is run first and suspended for the upload,
            // and it is resumed in finally even if the upload fails or is cancelled.
            if (localSend)
            {
                request.item_ids = new string[] { };
                request.localFiles = Files;
                setUI = () => SetUIMode(UIMode.SendLocal);
                onSuccessful = () => this.client.OnFileSendLocalDone();
                action = () =>
                {
                    client.RunRefreshToken();
                    client.SuspendRefreshToken();
                    try
                    {
                        client.DirectItemMailAsync(request, SendProgress, enterprise.IsObjectStorage ? "WEB" : "").Wait();
                    }
                    finally
                    {
                        client.ResumeRefreshToken();
                    }
                };
            }
            else
            {
                // A remote send uses the search-result ids when there are any. Otherwise each path
                // in Files is mapped to an object id, and paths with no id are dropped.
                if (SearchResults != null && SearchResults.Count != 0)
                {
                    request.item_ids = SearchResults.Select(r => r.id).ToArray();
                    request.localFiles = new string[] { };
                }
                else
                {
                    request.item_ids = Files.Select(p => _getMivotoObjectInfo.GetMivotoObjectInfo(p)?.Id).Where(it => it != null).ToArray();
                    request.localFiles = new string[] { };
                }

                setUI = () => SetUIMode(UIMode.SendRemote);
                onSuccessful = () => this.client.OnFileSendDone();
                action = () =>
                {
                    client.ItemMailAsync(request).Wait();
                };
            }

            // The send runs in Task.Run so that the dialog stays responsive. sending is reset in
            // finally before Close, so FormClosing does not ask for cancel confirmation when the
            // form closes after a successful send.
            try
            {
                Logger.Info("ファイル便の送信を開始しました。");
                setUI();
                cancelPending = false;
                sending = true;
                bSend.Enabled = false;
                try
                {
                    await Task.Run(action);
                }
                finally
                {
                    sending = false;
                    bSend.Enabled = true;
                }
                onSuccessful();
                Logger.Info("ファイル便の送信が成功しました。");
                Close();
            }
            catch (Exception exp) when (ExceptionDecomposer.TryDecompose(exp) is MivotoClient.UserCancelException)
            {
                SetUIMode(UIMode.Default);
            }
            catch (Exception exp)
            {
                SetUIMode(UIMode.Default);
                this.airbrake.Notify(exp, severity: Severity.Error);
                Logger.Debug(exp, "ファイル便、送信失敗");
                Logger.Warn(exp, "ファイル便の送信が失敗しました。");

                Exception decomposedException = ExceptionDecomposer.TryDecompose(exp);

                // For these known server errors, the message text is looked up in
                // ErrorMessageStrings by the code in the MivotoErrorCodeAttribute on the exception
                // type. Any other failure shows the generic send error.
                if (decomposedException is BlankDestinationsErrorException ||
                    decomposedException is InvalidDestinationsErrorException ||
                    decomposedException is InvalidDestinationTypeErrorException ||
                    decomposedException is InvalidItemIdsErrorException ||
                    decomposedException is EnterpriseQuotaShortageErrorException ||
                    decomposedException is InvalidPasswordErrorException ||
                    decomposedException is BlankPasswordErrorException ||
                    decomposedException is ExpiresAtRequiredError ||
                    decomposedException is TooLateExpiresAtError
                )
                {
                    string msg = ErrorMessageStrings.ResourceManager.GetString(decomposedException.GetType().GetCustomAttribute<MivotoErrorCodeAttribute>()?.Code ?? "");
                    this.TryShowMessageBox(
                        msg,
                        Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
                else
                {
                    this.TryShowMessageBox(
                        strings.ErrSendGeneric,
                        Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
        }

        /// <summary>
        /// Maps a fraction to the bar's 0–10000 range. Example: 0.4237 becomes 4237 after
        /// truncation. The control updates go through uiThread.Run. Throwing here, once
        /// cancelPending is set, is how a confirmed close stops the local upload; the exception
        /// reaches the UserCancelException catch in bSend_Click.
        /// </summary>
        private void SendProgress(float progress)
        {
            Logger.Debug("ファイル便の送信状況 {0}", progress);
            uiThread.Run(() =>
            {
                pbWip.Minimum = 0;
                pbWip.Maximum = 10000;
                pbWip.Value = (int)(10000.0f * progress);
                lPercent.Text = string.Format(strings.FileSendProgress, progress);
            });
            if (cancelPending) throw new MivotoClient.UserCancelException();
        }

        private class UserCancelException : Exception { }

        /// <summary>
        /// When a password is required by the enterprise or chosen by the user, it must contain at
        /// least one character that is not white space. Otherwise there is no requirement.
        /// </summary>
        public bool PasswdOk
        {
            get
            {
                if (enterprise.settings.item_mails.password_required || cbSetPassword.Checked)
                {
                    if (!string.IsNullOrWhiteSpace(tbPassword.Text)) return true;
                    else return false;
                }
                else return true;
            }
        }

        /// <summary>
        /// True when there is at least one recipient.
        /// </summary>
        public bool MailOk => GetDestinations().Any();

        private void bList_Click(object sender, EventArgs e)
        {
            cmsFiles.Show(bList, Point.Empty);
        }

        private bool localSend { get; set; }
        /// <summary>
        /// Applies the same nesting rule as SetRemoteFiles, then keeps only existing files:
        /// directories, including any drive root added back, are removed, as are paths that do not
        /// exist. Returns how many files are left; 0 means there is nothing to send.
        /// </summary>
        public int SetLocalFiles(string[] filesIn)
        {
            List<string> l = new List<string>(filesIn ?? new string[0]);
            foreach (string f in (filesIn ?? new string[0]))
            {
                string dir = f.TrimEnd('\\') + @"\";
                l.RemoveAll(p => p.StartsWith(dir));
                if (dir.Length == 3 &&
                    char.IsLetter(dir[0]) &&
                    dir[1] == ':' && dir[2] == '\\')
                    l.Add(dir);
            }
            l.RemoveAll(p => Directory.Exists(p));
            l.RemoveAll(p => !File.Exists(p));
            files = l.ToArray();
            return files.Length;
        }

        /// <summary>
        /// While sending, a close by the user is always cancelled. Answering Yes only sets
        /// cancelPending, so the send ends through SendProgress and the catch in bSend_Click
        /// instead of the form closing at once. Closes for other reasons are not held back.
        /// </summary>
        private void FileSendForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (sending && e.CloseReason == CloseReason.UserClosing)
            {
                var result = MessageBox.Show(this,
                    strings.QeurySendCancel,
                    this.Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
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
        /// Each toggle, including the explicit call on load, replaces the password with a new
        /// 16-character one from the client. The auto-send box is shown only if the enterprise
        /// allows auto-sending and a password is set. The hint that the password will not be sent
        /// is shown when a password is set but auto-send is off.
        /// </summary>
        private void cbSetPassword_CheckedChanged(object sender, EventArgs e)
        {
            bool autoSend = enterprise.settings.item_mails.auto_send_password;

            tbPassword.Visible = cbSetPassword.Checked;
            tbPassword.Text = client.GeneratePassword(16);

            cbAutoSend.Visible = autoSend && cbSetPassword.Checked;
            labelHintNotSend.Visible = cbSetPassword.Checked && !cbAutoSend.Checked;

            CheckCondition();
        }

        /// <summary>
        /// Central rule for the Send button. It is also called from SetUIMode, so a mode change
        /// cannot leave Send enabled while sending is true.
        /// </summary>
        private void CheckCondition()
        {
            bSend.Enabled = enterprise != null && PasswdOk && MailOk && !sending;
        }

        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            CheckCondition();
        }

        private void cbSetLimit_CheckedChanged(object sender, EventArgs e)
        {
            dtpLimit.Visible = cbSetLimit.Checked;
        }

        /// <summary>
        /// Runs on the worker thread and blocks on the usecase's task. A failure becomes e.Error in
        /// the completed handler.
        /// </summary>
        private void bwInitial_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = _getEnterpriseUsecase.Invoke().Result;
        }

        private void bwInitial_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form can be closed, for example on disconnect, before the worker finishes;
            // without this check the handler would touch disposed controls.
            if (IsDisposed) return;

            if (e.Error == null)
            {
                enterprise = (Enterprise)e.Result;

                this.isNotifyCheckBox.Checked = !enterprise.settings.item_mails.notify_default_off;

                // MinDate is set to today before Value so that today's date is always a valid
                // value. A default_limit below 1 means no expiry by default; otherwise the default
                // is that many days ahead, for example 7 gives a week from today with the box
                // checked.
                this.dtpLimit.MinDate = DateTime.Today;
                if (enterprise.settings.item_mails.default_limit < 1)
                {
                    this.dtpLimit.Value = DateTime.Today;
                    this.cbSetLimit.Checked = false;
                }
                else
                {
                    this.dtpLimit.Value = DateTime.Today.AddDays(enterprise.settings.item_mails.default_limit);
                    this.cbSetLimit.Checked = true;
                }

                this.tbTitle.Text = enterprise.settings.templates.item_mail_title;
                this.tbMessage.Text = (enterprise.settings.templates.item_mail_message ?? "").Replace("\n", "\r\n");

                var pwdRequired = enterprise.settings.item_mails.password_required;
                var autoSend = enterprise.settings.item_mails.auto_send_password;
                var expRequired = enterprise.settings.item_mails.expires_at_required;
                var maxLimit = enterprise.settings.item_mails.max_limit;

                labelSetPassword.Visible = pwdRequired;
                cbSetPassword.Enabled = !pwdRequired;
                cbSetPassword.Visible = !pwdRequired;

                // Setting Checked to a value it already has raises no CheckedChanged event, so the
                // handler is called directly to make the password controls visible as the settings
                // require. cbAutoSend is set first so that the handler sees its new value.
                cbSetPassword.Checked = pwdRequired || autoSend;
                cbAutoSend.Checked = autoSend;

                cbSetPassword_CheckedChanged(this, EventArgs.Empty);

                // When the enterprise requires an expiry, the limit box is forced on and locked.
                // The explicit handler call shows the date picker even if Checked did not change.
                this.cbSetLimit.Enabled = !expRequired;
                this.cbSetLimit.Checked = expRequired || this.cbSetLimit.Checked;
                cbSetLimit_CheckedChanged(this, EventArgs.Empty);

                // A positive max_limit caps the picker at that many days from today; otherwise the
                // existing MaxDate is kept. The admin label shows the last second of the final
                // allowed day and the day count. Example: for max_limit 30, MaxDate is today plus
                // 30, shown with time 23:59:59, and 30 days.
                this.dtpLimit.MaxDate = maxLimit > 0 ? DateTime.Today.AddDays(maxLimit) : dtpLimit.MaxDate;
                this.labelLimitSetByAdmin.Visible = expRequired;
                this.labelLimitSetByAdmin.Text = string.Format(CultureInfo.InvariantCulture,
                    maxLimit <= 0 ? strings.LimitSetByAdminNomax : strings.LimitSetByAdminMax,
                    dtpLimit.MaxDate.AddDays(1).AddSeconds(-1),
                    dtpLimit.MaxDate.Subtract(DateTime.Today).TotalDays);

                SetUIMode(UIMode.Default);
                this.tbMessage.Select();
            }
            else
            {
                // On failure the form stays in Loading mode, and the timer retries after its 5000
                // ms interval.
                timerRetryInitial.Start();
            }
        }

        /// <summary>
        /// Loading and the two send modes hide the input panel and show the processing panel;
        /// Default does the reverse. SendRemote hides the progress bar because that path reports no
        /// progress.
        /// </summary>
        private enum UIMode
        {
            Default,
            Loading,
            SendLocal,
            SendRemote
        };

        private delegate void CellActivatedDelegate(object rowItem, DataGridViewCell cell);
        /// <summary>
        /// Maps each grid column built on load to the action run when one of its cells is clicked;
        /// destinations_CellClick finds the actions by column index.
        /// </summary>
        private Dictionary<DataGridViewColumn, CellActivatedDelegate> cellActivatedEvents = new Dictionary<DataGridViewColumn, CellActivatedDelegate>();
        private readonly IGetMivotoObjectInfo _getMivotoObjectInfo;

        private void SetUIMode(UIMode uiMode)
        {
            switch (uiMode)
            {
                case UIMode.Loading:
                    flowLayoutPanelProcessing.Hide();
                    panelInput.Hide();
                    panelProcessing.Show();
                    break;
                case UIMode.Default:
                    panelProcessing.Hide();
                    panelInput.Show();
                    break;
                case UIMode.SendLocal:
                    // Resets the percentage text and the bar before a new send, so no leftover
                    // progress from an earlier attempt is shown.
                    lPercent.Text = string.Format(strings.FileSendProgress, DBNull.Value);
                    this.pbWip.Value = pbWip.Minimum;
                    this.pbWip.Style = ProgressBarStyle.Continuous;
                    flowLayoutPanelProcessing.Visible = true;
                    panelInput.Hide();
                    panelProcessing.Show();
                    break;
                case UIMode.SendRemote:
                    lPercent.Text = string.Format(strings.FileSendProgress, DBNull.Value);
                    this.pbWip.Value = pbWip.Minimum;
                    this.pbWip.Style = ProgressBarStyle.Continuous;
                    flowLayoutPanelProcessing.Visible = false;
                    panelInput.Hide();
                    panelProcessing.Show();
                    break;
            }

            CheckCondition();
        }

        /// <summary>
        /// The timer works as a one-shot: it stops on its first tick, and it restarts the worker
        /// only if the worker is not already running, which avoids the exception RunWorkerAsync
        /// throws when it is busy.
        /// </summary>
        private void timerRetryInitial_Tick(object sender, EventArgs e)
        {
            timerRetryInitial.Stop();

            if (!bwInitial.IsBusy)
            {
                bwInitial.RunWorkerAsync();
            }
        }

        private void openAddressBook_Click(object sender, EventArgs e)
        {
            // The address book dialog is resolved from the Autofac container and disposed when the
            // using block ends. Its selected entries are added only when it returns OK.
            using (var form = container.Resolve<AddrForm>())
            {
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (var entry in form.SelectedEntries)
                    {
                        this.addedEntries.Add(ApplyDefault(entry));
                    }
                    CheckCondition();
                }
            }
        }

        private void addThisEmail_Click(object sender, EventArgs e)
        {
            // No format check is made here; the button is enabled only by the rule in
            // newEmail_TextChanged.
            this.addedEntries.Add(ApplyDefault(new AddressEntry { メールアドレス = this.newEmail.Text }));
            this.newEmail.Clear();
        }

        /// <summary>
        /// New recipients get download limit 0 when the enterprise restricts downloads and no limit
        /// (null) otherwise, and the language "ja". The entry is changed in place and returned.
        /// </summary>
        private AddressEntry ApplyDefault(AddressEntry entry)
        {
            entry.DownloadLimit = (enterprise.settings.item_mails.dl_restricted) ? 0 : (int?)null;
            entry.Lang = "ja";
            return entry;
        }

        private void destinations_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks arrive with an index of -1 and are ignored, as is a click on a column
            // with no registered action.
            if (e.ColumnIndex < 0 || e.RowIndex < 0) return;
            var events = cellActivatedEvents.Where(ev => ev.Key.Index == e.ColumnIndex).Select(ev => ev.Value);
            foreach (var ev in events)
                ev(destinations.Rows[e.RowIndex].DataBoundItem, destinations[e.ColumnIndex, e.RowIndex]);
        }

        /// <summary>
        /// A double click also runs the click actions a second time, for example opening the
        /// selector popup again.
        /// </summary>
        private void destinations_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // The first click of a double click has already removed the row of a Delete button.
            if (e.ColumnIndex != gcDeleteButton.Index)
                this.destinations_CellClick(sender, e);
        }

        private void newEmail_TextChanged(object sender, EventArgs e)
        {
            this.addThisEmail.Enabled = this.newEmail.TextLength >= 6 &&
                this.newEmail.Text.Contains("@") && this.newEmail.Text.Contains(".");
        }

        /// <summary>
        /// Every add, removal or change of a recipient re-evaluates whether Send can be enabled.
        /// </summary>
        private void addressEntryBindingSource_ListChanged(object sender, ListChangedEventArgs e)
        {
            CheckCondition();
        }

        private void FileSendForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the not-sent hint in step when the user toggles auto-send, using the same rule as
        /// cbSetPassword_CheckedChanged.
        /// </summary>
        private void cbAutoSend_CheckedChanged(object sender, EventArgs e)
        {
            this.labelHintNotSend.Visible = cbSetPassword.Checked && !cbAutoSend.Checked;
        }
    }
}

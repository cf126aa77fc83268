/*
 * Shows a list of synchronization errors and lets the user retry the sync, export the list to a
 * CSV file, or apply a per-item anti-conflict action. The caller builds the form and then calls
 * WithErrorDetails, which fills the list and stores the CSV writer routine for later export. Two
 * subscriptions made in the constructor close the form when the client disconnects and enable the
 * retry button while the sync status is a Failure. Every path that starts a new sync also closes
 * the form.
 */
using Mivoto.Extensions;
using Mivoto.Usecases;
using Mivoto.Util;
using Mivoto.Util.CloudSync;
using Mivoto.Util.CloudSyncStatus;
using Mivoto.Util.TableWriteHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows.Forms;

namespace Mivoto.Forms
{
    public partial class ErrorDetailsForm : Form
    {
        /// <summary>
        /// The header label's designer text is kept as a format string whose {0} receives the error
        /// count. It must be read after InitializeComponent, because _errorWithCount is null before
        /// that.
        /// </summary>
        private readonly string _errorWithCountTemplate;
        private readonly NavigateFileWithExplorerUsecase _navigateFileWithExplorerUsecase;
        private readonly GetCsvWriterUsecase _getCsvWriterUsecase;
        private readonly ISynchronizeNow _synchronizeNow;

        /// <summary>
        /// Starts as a no-op, so saving before WithErrorDetails is called writes nothing into the
        /// CSV writer.
        /// </summary>
        private Action<TableWriter> _writeToTable = _ => { };

        public ErrorDetailsForm(ISynchronizeNow synchronizeNow, GetCsvWriterUsecase getCsvWriterUsecase, NavigateFileWithExplorerUsecase navigateFileWithExplorerUsecase, BehaviorSubject<IPrimaryCloudSyncStatus> cloudSyncStatus, MivotoClient client)
        {
            _navigateFileWithExplorerUsecase = navigateFileWithExplorerUsecase;
            _getCsvWriterUsecase = getCsvWriterUsecase;
            _synchronizeNow = synchronizeNow;

            InitializeComponent();
            Icon = Properties.Resources.FormIco;
            _errorWithCountTemplate = _errorWithCount.Text;

            // Both subscriptions are handed to DisposeOnClose. A MivotoDisconn event on the client
            // closes the form.
            this.DisposeOnClose(Observable.FromEventPattern(h => client.MivotoDisconn += h, h => client.MivotoDisconn -= h).Subscribe(_ => Close()));
            // A BehaviorSubject replays its current value on subscribe, so the button's state is
            // set at once. DistinctUntilChanged drops repeated values, so with Failure, Failure,
            // Success the button is set only twice. The SynchronizationContext is captured at
            // construction, so the form must be built on a thread that has one, or ObserveOn
            // throws.
            this.DisposeOnClose(cloudSyncStatus.Select(next => next is Failure).DistinctUntilChanged().ObserveOn(System.Threading.SynchronizationContext.Current).Subscribe(stopped => _syncAgain.Enabled = stopped));
        }

        /// <summary>
        /// Returns the same form so calls can be chained. errorDetails is enumerated once for
        /// Count, once for the rows, and again on every CSV save. Items are appended without
        /// clearing, so calling this twice doubles the list.
        /// </summary>
        public ErrorDetailsForm WithErrorDetails(IEnumerable<ErrorDetail> errorDetails)
        {
            _errorWithCount.Text = string.Format(_errorWithCountTemplate, errorDetails.Count());

            foreach (var detail in errorDetails)
            {
                var item = new ListViewItem(detail.FileName);
                item.SubItems.Add(detail.Action);
                item.SubItems.Add(detail.ErrorSummary);
                item.SubItems.Add(detail.Resolution);
                // The selection handler reads the detail back from Tag to build its context menu.
                item.Tag = detail;
                _report.Items.Add(item);
            }

            // Writes the same four columns as the list plus Exception. The header comes first and
            // NewLine precedes each record, so two details give three lines with no trailing line
            // break.
            _writeToTable = writer =>
            {
                writer.Write("FileName");
                writer.Write("Action");
                writer.Write("ErrorSummary");
                writer.Write("Resolution");
                writer.Write("Exception");

                foreach (var detail in errorDetails)
                {
                    writer.NewLine();
                    writer.Write(detail.FileName);
                    writer.Write(detail.Action);
                    writer.Write(detail.ErrorSummary);
                    writer.Write(detail.Resolution);
                    writer.Write(detail.Exception);
                }
            };

            _report.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            return this;
        }

        private void ErrorDetailsForm_Load(object sender, EventArgs e) { }

        private void _close_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _syncAgain_Click(object sender, EventArgs e)
        {
            // Passing null starts a full sync with no anti-conflict options.
            _synchronizeNow.TriggerFullSync(null);
            Close();
        }

        private void _tshoot_Click(object sender, EventArgs e)
        {
            // The point is in the button's own coordinates, so (0, Height) opens the menu just
            // under its bottom-left corner.
            _tshootMenu.Show((Control)sender, new System.Drawing.Point(0, ((Control)sender).Height));
        }

        private void _saveToCsv_Click(object sender, EventArgs e)
        {
            if (_saveCsvTo.ShowDialog(this) == DialogResult.OK)
            {
                using (var writer = _getCsvWriterUsecase.Create())
                {
                    _writeToTable(writer);
                    // The true argument makes the file start with a UTF-8 byte order mark. After
                    // writing, the file is opened in Explorer before the writer is disposed. If
                    // the dialog is cancelled, nothing happens.
                    File.WriteAllText(_saveCsvTo.FileName, writer.ToString(), new UTF8Encoding(true));
                    _navigateFileWithExplorerUsecase.Navigate(_saveCsvTo.FileName);
                }
            }
        }

        private void _report_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The menu is cleared first, so an empty selection or an item without actions leaves
            // the list with no context menu.
            _report.ContextMenuStrip = null;

            // Only the first selected item is used. The "as" cast yields null for a Tag that is
            // not an ErrorDetail, and the null check below skips it.
            foreach (var it in _report
                .SelectedItems
                .Cast<ListViewItem>()
                .Select(it => it.Tag as ErrorDetail)
                .Take(1))
            {
                if (it?.AntiConflictActions != null)
                {
                    var menu = new ContextMenuStrip();

                    menu.Items.AddRange(it.AntiConflictActions.Select(antiAction =>
                        new ToolStripMenuItem(antiAction.Message, null, (a, b) =>
                        {
                            // Each menu entry runs its optional immediate action, then starts a
                            // full sync that carries only that entry's AntiConflictAtSync, then
                            // closes the form.
                            antiAction.ImmediateAction?.Invoke();

                            _synchronizeNow.TriggerFullSync(
                                new AntiConflictOptions
                                {
                                    AntiConflictAtSyncs = new[] { antiAction.AntiConflictAtSync }
                                });

                            Close();
                        }))
                        .ToArray());

                    _report.ContextMenuStrip = menu;
                }
            }
        }
    }
}

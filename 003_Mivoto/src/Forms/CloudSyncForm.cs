/*
 * Shows live cloud sync state and a sync log, switching between status panels as updates arrive.
 * The constructor subscribes to a log stream and to primary and secondary status subjects, moving
 * each update onto the synchronization context current at construction, so the form must be built
 * on the UI thread. Every subscription goes into one CompositeDisposable, which is released when
 * the form closes. A client disconnect closes the form. Failure details are kept for the
 * error-details window, and the success panel's SyncNow button starts a full sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Forms;
using Mivoto.Properties;
using Mivoto.Util.CloudSync;
using Mivoto.Util.CloudSyncStatus;

namespace Mivoto.Forms
{
	public partial class CloudSyncForm : Form
	{
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		private readonly ISynchronizeNow _synchronizeNow;
		private readonly Func<ErrorDetailsForm> _newErrorDetailsForm;
		
		/// <summary>
		/// Empty rather than null, so opening error details before any Failure arrives shows an
		/// empty list.
		/// </summary>
		private IEnumerable<ErrorDetail> _errorDetails = new ErrorDetail[0];

		public CloudSyncForm(
			BehaviorSubject<IPrimaryCloudSyncStatus> primaryCloudSyncStatus, BehaviorSubject<ISecondaryCloudSyncStatus> secondaryCloudSyncStatus,
			ISynchronizeNow synchronizeNow,
			IObservable<SynchronizeLog> observable,
			Func<ErrorDetailsForm> newErrorDetailsForm,
			MivotoClient client) {
			this.InitializeComponent();
			this.Icon = Resources.FormIco;
			this._newErrorDetailsForm = newErrorDetailsForm;

			this._syncInProgress.ProgressMaximum = 100;
			// Closing the form here raises FormClosed, which disposes this subscription along with
			// all the others.
			this._disposables.Add(
				Observable
				.FromEventPattern(h => {client.MivotoDisconn += h; }, h => {client.MivotoDisconn -= h;})
				.Subscribe(_ => this.Close()));
			this._disposables.Add(
				observable
					.ObserveOn(SynchronizationContext.Current)
					.Subscribe(next => {
						// Newest entries go to the top with a local HH:mm prefix, for example
						// "14:05  message"; double-clicking the entry shows the exception text
						// only if one is attached.
						this._logView.Items.Insert(0, new ActionableItem(FormattableString.Invariant($"{DateTime.Now:HH:mm}  {next.Message}"), () => {
							if (next.Exception != null) {
								MessageBox.Show(next.Exception?.ToString() ?? "");
							}
						}));
						// Selecting the new top entry makes it the SelectedItem that the
						// double-click handler reads.
						this._logView.SelectedIndex = 0;
					}));
			this._disposables.Add(
				primaryCloudSyncStatus
					.ObserveOn(SynchronizationContext.Current)
					.Subscribe(next => {
						// Each panel shows only for its own status type; a status of none of these
						// types hides them all.
						this._syncSuccessful.Visible = next is Successful;
						this._syncInProgress.Visible = next is InProgress;
						this._requestEventsInProgress.Visible = next is RequestingRemoteEvents;
						this._waitingForRetryControl.Visible = next is WaitingForRetry;
						this._syncFailure.Visible = next is Failure;
						this._syncOfflineControl.Visible = next is InOffline;

						if (next is InProgress inProgress) {
							// Clamps the percent to 0..100: 130 becomes 100 and -5 becomes 0.
							this._syncInProgress.ProgressValue = Math.Max(0, Math.Min(100, inProgress.Percent));
							this._syncInProgress.Target = inProgress.FolderPath;
							this._syncInProgress.ProgressIndeterminate = inProgress.Indeterminate;
						} else if (next is Failure failure) {
							// Stored for _syncFailure_DisplayError, which passes these details to
							// a new error form.
							this._syncFailure.ErrorCount = failure.ErrorDetails.Count();
							this._errorDetails = failure.ErrorDetails;
						}
					}));
			this._disposables.Add(
				secondaryCloudSyncStatus
					.ObserveOn(SynchronizationContext.Current)
					.Subscribe(next => {
						// These panels follow the secondary stream alone, independent of the
						// primary panels above.
						this._uploadInProgress.Visible = next is UploadInProgress;
						this._downloadInProgress.Visible = next is DownloadInProgress;

						if (next is UploadInProgress uploadInProgress) {
							this._uploadInProgress.ProgressValue = Math.Max(0, Math.Min(100, uploadInProgress.Percent));
							this._uploadInProgress.Target = uploadInProgress.FilePath;
							this._uploadInProgress.ProgressIndeterminate = uploadInProgress.Indeterminate;
						} else if (next is DownloadInProgress downloadInProgress) {
							this._downloadInProgress.ProgressValue = Math.Max(0, Math.Min(100,downloadInProgress.Percent));
							this._downloadInProgress.Target = downloadInProgress.FilePath;
							this._downloadInProgress.ProgressIndeterminate = downloadInProgress.Indeterminate;
						}
						
					}));
			this._synchronizeNow = synchronizeNow;
		}

		private void CloudSyncForm_Load(object sender, EventArgs e) {
			// Places the form flush with the working-area bottom; for example, Right 1920 and
			// Width 400 gives x = (1920 - 400) * 0.66 = 1003.
			var rect = Screen.FromControl(this).WorkingArea;
			this.Location = new System.Drawing.Point((int) ((rect.Right - this.Width)*0.66), rect.Bottom - this.Height);
		}

		private void CloudSyncForm_FormClosed(object sender, FormClosedEventArgs e) {
			this._disposables.Dispose();
		}

		private void _syncSuccessful_SyncNow(object sender, EventArgs e) {
			this._synchronizeNow.TriggerFullSync(null);
		}

		private void _syncFailure_DisplayError(object sender, EventArgs e) {
			// The factory creates a fresh error window on each click, shown modeless and owned by
			// this form.
			this._newErrorDetailsForm().WithErrorDetails(this._errorDetails).Show(this);
		}

		private void _logView_MouseDoubleClick(object sender, MouseEventArgs e) {
			if (this._logView.SelectedItem is ActionableItem item) {
				item.OnDblClk?.Invoke();
			}
		}

		/// <summary>
		/// The ListBox shows each item through ToString, so only Message is visible.
		/// </summary>
		private class ActionableItem {
			public ActionableItem(string message, Action onDblClk) {
				this.Message = message;
				this.OnDblClk = onDblClk;
			}

			public string Message { get; }

			public Action OnDblClk { get; }

			public override string ToString() {
				return this.Message;
			}
		}
	}
}

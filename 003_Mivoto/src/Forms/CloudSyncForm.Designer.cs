using System.ComponentModel;
using System.Windows.Forms;
using UIParts;

namespace Mivoto.Forms
{
	partial class CloudSyncForm
	{
		private IContainer components = null;
		private SyncSuccessfulControl _syncSuccessful;
		private SyncInProgressControl _syncInProgress;
		private SyncFailureControl _syncFailure;
		private Label separator;
		private ListBox _logView;
		private UploadInProgressControl _uploadInProgress;
		private DownloadInProgressControl _downloadInProgress;
		private RequestEventsInProgressControl _requestEventsInProgress;
		private WaitingForRetryControl _waitingForRetryControl;
		private SyncOfflineControl _syncOfflineControl;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CloudSyncForm));
			this.separator = new System.Windows.Forms.Label();
			this._logView = new System.Windows.Forms.ListBox();
			this._downloadInProgress = new UIParts.DownloadInProgressControl();
			this._uploadInProgress = new UIParts.UploadInProgressControl();
			this._syncFailure = new UIParts.SyncFailureControl();
			this._requestEventsInProgress = new UIParts.RequestEventsInProgressControl();
			this._syncInProgress = new UIParts.SyncInProgressControl();
			this._syncSuccessful = new UIParts.SyncSuccessfulControl();
			this._waitingForRetryControl = new UIParts.WaitingForRetryControl();
			this._syncOfflineControl = new UIParts.SyncOfflineControl();
			this.SuspendLayout();
			// 
			// separator
			// 
			this.separator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this.separator, "separator");
			this.separator.Name = "separator";
			// 
			// _logView
			// 
			this._logView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this._logView, "_logView");
			this._logView.FormattingEnabled = true;
			this._logView.Name = "_logView";
			this._logView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this._logView_MouseDoubleClick);
			// 
			// _downloadInProgress
			// 
			resources.ApplyResources(this._downloadInProgress, "_downloadInProgress");
			this._downloadInProgress.Name = "_downloadInProgress";
			this._downloadInProgress.ProgressIndeterminate = false;
			this._downloadInProgress.ProgressMaximum = 100;
			this._downloadInProgress.ProgressValue = 0;
			this._downloadInProgress.Target = "...";
			// 
			// _uploadInProgress
			// 
			resources.ApplyResources(this._uploadInProgress, "_uploadInProgress");
			this._uploadInProgress.Name = "_uploadInProgress";
			this._uploadInProgress.ProgressIndeterminate = false;
			this._uploadInProgress.ProgressMaximum = 100;
			this._uploadInProgress.ProgressValue = 0;
			this._uploadInProgress.Target = "...";
			// 
			// _syncFailure
			// 
			resources.ApplyResources(this._syncFailure, "_syncFailure");
			this._syncFailure.ErrorCount = 1;
			this._syncFailure.Name = "_syncFailure";
			this._syncFailure.DisplayError += new System.EventHandler(this._syncFailure_DisplayError);
			// 
			// _requestEventsInProgress
			// 
			resources.ApplyResources(this._requestEventsInProgress, "_requestEventsInProgress");
			this._requestEventsInProgress.Name = "_requestEventsInProgress";
			this._requestEventsInProgress.ProgressIndeterminate = true;
			this._requestEventsInProgress.ProgressMaximum = 100;
			this._requestEventsInProgress.ProgressValue = 0;
			// 
			// _syncInProgress
			// 
			resources.ApplyResources(this._syncInProgress, "_syncInProgress");
			this._syncInProgress.Name = "_syncInProgress";
			this._syncInProgress.ProgressIndeterminate = false;
			this._syncInProgress.ProgressMaximum = 100;
			this._syncInProgress.ProgressValue = 0;
			this._syncInProgress.Target = "...";
			// 
			// _syncSuccessful
			// 
			resources.ApplyResources(this._syncSuccessful, "_syncSuccessful");
			this._syncSuccessful.Name = "_syncSuccessful";
			this._syncSuccessful.SyncNow += new System.EventHandler(this._syncSuccessful_SyncNow);
			// 
			// _waitingForRetryControl
			// 
			resources.ApplyResources(this._waitingForRetryControl, "_waitingForRetryControl");
			this._waitingForRetryControl.Name = "_waitingForRetryControl";
			this._waitingForRetryControl.ProgressIndeterminate = false;
			this._waitingForRetryControl.ProgressMaximum = 100;
			this._waitingForRetryControl.ProgressValue = 0;
			this._waitingForRetryControl.Target = "...";
			// 
			// _syncOfflineControl
			// 
			resources.ApplyResources(this._syncOfflineControl, "_syncOfflineControl");
			this._syncOfflineControl.Name = "_syncOfflineControl";
			// 
			// CloudSyncForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._logView);
			this.Controls.Add(this.separator);
			this.Controls.Add(this._syncOfflineControl);
			this.Controls.Add(this._waitingForRetryControl);
			this.Controls.Add(this._downloadInProgress);
			this.Controls.Add(this._uploadInProgress);
			this.Controls.Add(this._syncFailure);
			this.Controls.Add(this._requestEventsInProgress);
			this.Controls.Add(this._syncInProgress);
			this.Controls.Add(this._syncSuccessful);
			this.Name = "CloudSyncForm";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CloudSyncForm_FormClosed);
			this.Load += new System.EventHandler(this.CloudSyncForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

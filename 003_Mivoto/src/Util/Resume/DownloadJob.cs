/*
 * Holds the UI-facing state of one download and turns reports from the running ResumeDownloadJob
 * into mode and progress changes. Each backed property setter stores its value on the calling
 * thread and posts the matching Changed event to the UI thread, so a handler may read a newer
 * value than the one that raised it. User actions arrive as Suspend and Cancel, which set Standby
 * or CanceledPending before firing the tokens. ReportProgress and ReportPrepare then drop late
 * reports in those modes, and assigning a Proceeder moves Standby back to Progress. Members marked
 * JsonProperty, together with Job, are what DownloadJobManager saves and restores.
 */
using Autofac.Features.AttributeFilters;
using com.syvidor.mivoto.LibMisc;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume;
using Mivoto.Properties;
using Libms2.Model;
using NLog;
using Stateless;
using Stateless.Graph;
using System;
using System.Drawing;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using UIParts;

namespace Mivoto.Util.Resume {
	// 進捗などの状態は ResumeDownloadJob に持たせるのが筋だと思うが、
	// シリアライズ分の UI オブジェクトはビューモデル側にも状態を複製しておいて、
	// UI の表示に関しては ResumeDownloadJob だけに責任があるようにしておく。
	public class DownloadJob : IResumeCommonStatus {
		readonly RunOnUIThread _uiThread;
		/// <summary>
		/// Not resolved until the first balloon is shown; KeyFilter has Autofac inject the
		/// registration keyed "STORM".
		/// </summary>
		readonly Lazy<INotificationWindow> _balloon;
		readonly FileThumbnailOf _fileThumbnailOf;

		string _fileTitle;
		string _fileSize;
		StormUploadStatusControl.Mode _CurrentMode;
		int _Percent;
		string _FilePosition;
		string _ErrorDetail;
		Image _FileIcon;
		Proceeder _Proceeder;
		/// <summary>
		/// Created once and never replaced in this class, so after Suspend or Cancel both the token
		/// and CancellationPending stay cancelled.
		/// </summary>
		CancellationTokenSource canceller = new CancellationTokenSource();
		private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("STORM");

		[JsonIgnore]
		public EventWaitHandle WaitForUploadUntil { get; } = new ManualResetEvent(false);

		public DownloadJob(RunOnUIThread ui, [KeyFilter("STORM")]Lazy<INotificationWindow> balloon, FileThumbnailOf fileThumbnailOf) {
			_uiThread = ui;
			_balloon = balloon;
			_fileThumbnailOf = fileThumbnailOf;
		}

		[JsonProperty]
		public ResumeDownloadJob Job { get; set; }

		[JsonIgnore]
		public CancellationToken CancellationToken { get { return canceller.Token; } }

		[JsonIgnore]
		public bool CancellationPending { get { return canceller.IsCancellationRequested; } }

		/// <summary>
		/// Checked by Cancel, Suspend, ClearFinishedJobs and Restore; CanceledPending, Standby,
		/// Progress, Prepare and TransientError are not Done.
		/// </summary>
		[JsonIgnore]
		public bool Done {
			get { return CurrentMode == StormUploadStatusControl.Mode.Completed || CurrentMode == StormUploadStatusControl.Mode.PostProcessing || CurrentMode == StormUploadStatusControl.Mode.Canceled || Failed; }
		}

		[JsonIgnore]
		public bool Failed {
			get { return CurrentMode == StormUploadStatusControl.Mode.Failed || CurrentMode == StormUploadStatusControl.Mode.FailedKeepRetry; }
		}

		[JsonIgnore]
		public bool UploadAllowed { get; set; }

		public void UserIsDownloadingThisFile(string fileTitle) {
			FileTitle = fileTitle;
		}

		public void ReportUserCancelled(bool notify = true) { 
			if (!notify) {
				// キャンセルしたが、通知はしたくない
				// (中断ボタンを押すとスレッドに投げる時にキャンセルトークンが生成 -> 一度キャンセル扱いしてから工程失敗を受けて再開)
				return;
			}
			// Standby, which Suspend sets before cancelling, is left as it is.
			if (CurrentMode != StormUploadStatusControl.Mode.Standby) {
				// キャンセルが2回以上呼ばれることがある
				CurrentMode = StormUploadStatusControl.Mode.Canceled;
			}
		}

		public void ReportProgress(int percent, long current, long max) {
			// Dropped in CanceledPending or Standby so a report racing a Cancel or Suspend cannot
			// put the job back into Progress. Example: (25, 250, 1000) gives Percent 25 and a
			// FilePosition of the two formatted numbers joined by " / ".
			if (CurrentMode == StormUploadStatusControl.Mode.CanceledPending || CurrentMode == StormUploadStatusControl.Mode.Standby) {
				return;
			}
			CurrentMode = StormUploadStatusControl.Mode.Progress;
			Percent = percent;
			FilePosition = GoodNumber.Format(current) + " / " + GoodNumber.Format(max);
			FileSize = GoodNumber.Format(max) ?? "";
		}

		/// <summary>
		/// Same guards as ReportProgress; ResumeDownloadJob sends this before each file, with the
		/// bytes of files already finished as current.
		/// </summary>
		public void ReportPrepare(int percent, long current, long max) {
			if (CurrentMode == StormUploadStatusControl.Mode.CanceledPending || CurrentMode == StormUploadStatusControl.Mode.Standby) {
				return;
			}
			CurrentMode = StormUploadStatusControl.Mode.Prepare;
			Percent = percent;
			FilePosition = GoodNumber.Format(current) + " / " + GoodNumber.Format(max);
			FileSize = GoodNumber.Format(max) ?? "";
		}

		public void ReportUploadIsPostProcessing() {
			// Only CanceledPending blocks this, so it also overrides Standby.
			if (CurrentMode == StormUploadStatusControl.Mode.CanceledPending) {
				return;
			}
			CurrentMode = StormUploadStatusControl.Mode.PostProcessing;
		}

		public void ReportSuccess() {
			_balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName, strings.StormNotifyDownloadCompleted.RubyFormatter(new {
				fileName = FileTitle
			}), System.Windows.Forms.ToolTipIcon.Info);
			CurrentMode = StormUploadStatusControl.Mode.Completed;
		}

		/// <summary>
		/// Needs Job set; DownloadJobManager.Restore calls it after loading because FileIcon is not
		/// serialized. Returns this for chaining.
		/// </summary>
		public DownloadJob UpdateUI() {
			UserIsDownloadingThisFile(Job.DisplayName);
			FileIcon = Job.TargetIsFolder ? Resources.folder_small : Resources.file_small;
			return this;
		}

		public void Suspend() {
			// Only a job still in Progress is parked; Standby goes in before the tokens fire so
			// late progress reports are dropped.
			if (Done || CurrentMode != StormUploadStatusControl.Mode.Progress) {
				return;
			}
			CurrentMode = StormUploadStatusControl.Mode.Standby;
			UploadAllowed = false;
			canceller.Cancel();
			Proceeder?.ProceederSource.Cancel();
		}

		public void ReportResumeFailed() {
			_logger.Warn(strings.StormNotifyDownloadResumeFailed);
			_balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName, strings.StormNotifyDownloadResumeFailed.RubyFormatter(new {
				fileName = FileTitle
			}), System.Windows.Forms.ToolTipIcon.Error);
			CurrentMode = StormUploadStatusControl.Mode.Failed;
		}

		public void ReportFailure(Exception ex) {
			_logger.Error(ex);
			_balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName, $"エラーが発生しました。\n理由：{ex.Message}", System.Windows.Forms.ToolTipIcon.Error);
			ErrorDetail = ex.Message;
			// FailedKeepRetry counts as Failed and so as Done, which also keeps the job out of a
			// later Restore.
			CurrentMode = StormUploadStatusControl.Mode.FailedKeepRetry;
		}

		/// <summary>
		/// No balloon, and TransientError is not Done, so Cancel still acts while ResumeDownloadJob
		/// retries.
		/// </summary>
		public void ReportTransientError(Exception ex) {
			ErrorDetail = ex.Message;
			CurrentMode = StormUploadStatusControl.Mode.TransientError;
		}

		/// <summary>
		/// Called from ResumeDownloadJob's finally block when each run ends; no state changes here.
		/// </summary>
		public void Close() {
		}

		public void Cancel() {
			if (Done) {
				// 中止ボタンで終わる条件ではない
				return;
			}
			// CanceledPending goes in before the token fires, so the running task's own report of
			// the cancellation, which makes it Done, is not overwritten.
			CurrentMode = StormUploadStatusControl.Mode.CanceledPending; // proceeder がキャンセル表示を担う
			// The Proceeder's source is cancelled too, since ResumeDownloadJob reads its token
			// from that source.
			canceller.Cancel();
			this.Proceeder?.ProceederSource.Cancel();
			UploadAllowed = false;
		}


		[JsonProperty]
		public string FileTitle {
			get {
				return _fileTitle;
			}
			set {
				_fileTitle = value;
				_uiThread.Post(() => FileTitleChanged?.Invoke(this, EventArgs.Empty));
			}
		}
		public event EventHandler FileTitleChanged;

		[JsonProperty]
		public string FileSize {
			get {
				return _fileSize;
			}
			set {
				_fileSize = value;
				_uiThread.Post(() => FileSizeChanged?.Invoke(this, EventArgs.Empty));
			}
		}
		public event EventHandler FileSizeChanged;

		/// <summary>
		/// Saved, but Restore resets it to the enum default after loading.
		/// </summary>
		[JsonProperty]
		public StormUploadStatusControl.Mode CurrentMode {
			get {
				return _CurrentMode;
			}
			set {
				_CurrentMode = value;
				_uiThread.Post(() => CurrentModeChanged?.Invoke(this, EventArgs.Empty));
			}
		}
		public event EventHandler CurrentModeChanged;

		[JsonProperty]
		public int Percent {
			get {
				return _Percent;
			}
			set {
				_Percent = value;
				_uiThread.Post(() => PercentChanged?.Invoke(this, EventArgs.Empty));
			}
		}
		public event EventHandler PercentChanged;

		[JsonProperty]
		public string FilePosition {
			get {
				return _FilePosition;
			}
			set {
				_FilePosition = value;
				_uiThread.Post(() => FilePositionChanged?.Invoke(this, EventArgs.Empty));
			}
		}
		public event EventHandler FilePositionChanged;

		[JsonProperty]
		public string ErrorDetail {
			get {
				return _ErrorDetail;
			}
			set {
				_ErrorDetail = value;
				_uiThread.Post(() => ErrorDetailChanged?.Invoke(this, EventArgs.Empty));
			}
		}
		public event EventHandler ErrorDetailChanged;

		[JsonIgnore]
		public Image FileIcon {
			get {
				return _FileIcon;
			}
			set {
				_FileIcon = value;
				_uiThread.Post(() => FileIconChanged?.Invoke(this, EventArgs.Empty));
			}
		}
		public event EventHandler FileIconChanged;

		[JsonIgnore]
		public Proceeder Proceeder {
			get {
				return _Proceeder;
			}
			set {
				_Proceeder = value;
				_uiThread.Post(() => ProceederChanged?.Invoke(this, EventArgs.Empty));
				// A new Proceeder restarts a job parked in Standby; null or any other mode leaves
				// CurrentMode alone.
				if (value != null && CurrentMode == StormUploadStatusControl.Mode.Standby) {
					CurrentMode = StormUploadStatusControl.Mode.Progress;
				}
			}
		}
		public event EventHandler ProceederChanged;
	}
}

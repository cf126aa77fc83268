/*
 * Tracks one upload's display state and cancellation for a status view, and is saved and restored
 * through Newtonsoft JSON, where only the JsonProperty members round-trip. The upload side drives
 * it through the Report methods, Suspend and Cancel, which move CurrentMode between Running,
 * Suspending, Cancelling, Postprocess and the end modes; Done and Failed are read from that mode
 * alone. Each property setter stores its value and posts a change event to the UI thread. Suspend
 * and Cancel fire one CancellationTokenSource shared with the worker and also cancel the attached
 * Proceeder.
 */
using Autofac.Features.AttributeFilters;
using com.syvidor.mivoto.LibMisc;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume;
using Mivoto.Properties;
using NLog;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using UIParts;

namespace Mivoto.Util.Resume
{
    public class UpJob : IResumeCommonStatus
    {
        /// <summary>
        /// Starts unsignalled; a ManualResetEvent stays signalled once set, releasing every waiter
        /// until it is reset.
        /// </summary>
        [JsonIgnore]
        public EventWaitHandle WaitForUploadUntil { get; } = new ManualResetEvent(false);

        private readonly RunOnUIThread _uiThread;
        private readonly Lazy<INotificationWindow> _balloon;
        private readonly FileThumbnailOf _fileThumbnailOf;

        public UpJob(RunOnUIThread ui, [KeyFilter("STORM")] Lazy<INotificationWindow> balloon,
            FileThumbnailOf fileThumbnailOf)
        {
            _uiThread = ui;
            this._balloon = balloon;
            _fileThumbnailOf = fileThumbnailOf;
        }

        private string _fileTitle;
        private string _fileSize;
        private StormUploadStatusControl.Mode _CurrentMode;
        private int _Percent;
        private string _FilePosition;
        private string _ErrorDetail;
        private Image _FileIcon;

        [JsonProperty]
        public ResumeUploadJob Job { get; set; }

        [JsonProperty]
        public bool UploadJob { get; set; }

        private readonly NLog.Logger _logger = LogManager.GetLogger("STORM");
        
        /// <summary>
        /// Nothing here replaces this source, so once Suspend or Cancel has fired it,
        /// CancellationToken stays cancelled for the rest of this instance's life.
        /// </summary>
        private CancellationTokenSource canceller = new CancellationTokenSource();
        
        [JsonIgnore]
        public CancellationToken CancellationToken => canceller.Token;

        [JsonIgnore]
        public bool CancellationPending => canceller.IsCancellationRequested;

        /// <summary>
        /// Postprocess counts as finished, so Suspend and Cancel do nothing once the upload is in
        /// post-processing; Running, Suspending and Cancelling are not Done.
        /// </summary>
        [JsonIgnore]
        public bool Done => CurrentMode == StormUploadStatusControl.Mode.Success ||
                            CurrentMode == StormUploadStatusControl.Mode.Postprocess ||
                            CurrentMode == StormUploadStatusControl.Mode.UserCancel ||
                            Failed;

        [JsonIgnore]
        public bool Failed => CurrentMode == StormUploadStatusControl.Mode.ResumeFailed ||
                              CurrentMode == StormUploadStatusControl.Mode.Error;

        [JsonIgnore]
        public bool UploadAllowed { get; set; }

        public void UserIsUploadingThisFile(string fileTitle, long? fileSize, string uploadFilePath)
        {
            FileTitle = fileTitle;
            UploadJob = true;
            
            // A null size leaves the previous FileSize in place, and a null from GoodNumber.Format
            // becomes an empty string.
            if (fileSize.HasValue)
                FileSize = GoodNumber.Format(fileSize.Value) ?? "";
        }

        public void ReportUserCancelled(bool notify=true)
        {
            // With notify false the mode is left as it is.
            if (!notify) return;
            // A Suspending job keeps that mode, so the cancel raised through Suspend's own token
            // is not shown as a user cancel.
            if (CurrentMode != StormUploadStatusControl.Mode.Suspending)
                CurrentMode = StormUploadStatusControl.Mode.UserCancel;
        }

        public void ReportProgress(int percent, long current, long max,
            string stormStatusMessage)
        {
            // Late reports from the worker are dropped while cancelling or suspending, so they
            // cannot switch the job back to Running.
            if (CurrentMode == StormUploadStatusControl.Mode.Cancelling ||
                CurrentMode == StormUploadStatusControl.Mode.Suspending) return;
            
            CurrentMode = StormUploadStatusControl.Mode.Running;
            this.Percent = percent;
            // For current 1024 and max 4096 this joins the two formatted numbers with " / ", and
            // FileSize follows max; each of the four assignments posts its own change event.
            this.FilePosition = GoodNumber.Format(current) + " / " + GoodNumber.Format(max);
            this.FileSize = GoodNumber.Format(max) ?? "";
        }

        public void ReportUploadIsPostProcessing()
        {
            // Only Cancelling blocks this; a Suspending job still moves to Postprocess, which then
            // counts as Done.
            if (CurrentMode == StormUploadStatusControl.Mode.Cancelling) return;
            
            CurrentMode = StormUploadStatusControl.Mode.Postprocess;
            
        }

        public void ReportSuccess()
        {
            var content = LiteStringInterpolationFormatterRuby.RubyFormatter(strings.StormNotifyUploadCompleted, new { FileTitle });
            // The notification window is created on first use through the Lazy; the tip is asked
            // to show for 10000 ms.
            _balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName,
                content, System.Windows.Forms.ToolTipIcon.Info);
            CurrentMode = StormUploadStatusControl.Mode.Success;
        }

        /// <summary>
        /// Rebuilds the title and size from Job.SourceFile and returns the same instance, so the
        /// call can be chained.
        /// </summary>
        public UpJob UpdateUI()
        {
            var sourceFile = this.Job.SourceFile;
            // Reads the length from disk; a source file gone since the job was saved gives no
            // size, so the restore of the other jobs goes on.
            var info = new FileInfo(sourceFile);
            UserIsUploadingThisFile(Path.GetFileName(sourceFile), info.Exists ? info.Length : (long?)null, sourceFile);

            return this;
        }

        public void Suspend()
        {
            if (Done) return;

                // アップロード中の画面を嘘でもsuspendingにするとバグって復旧不能になるのでそういうガードをしておきます。
                if (CurrentMode != StormUploadStatusControl.Mode.Running) return;

                // As in Cancel, the mode changes before the tokens fire, so ReportProgress and
                // ReportUserCancelled from the stopping worker see Suspending and leave it alone.
                CurrentMode = StormUploadStatusControl.Mode.Suspending;
                
                this.UploadAllowed = false;
                canceller.Cancel();
                // Proceeder may be null here; a Proceeder set later while Suspending moves the job
                // back to Running.
                this.Proceeder?.ProceederSource.Cancel();
        }

        public void ReportResumeFailed()
        {
            _logger.Warn(strings.StormNotifyUploadResumeFailed);
            // Mode ResumeFailed makes Failed and Done true, so later Suspend and Cancel calls
            // return at once.
            var content = LiteStringInterpolationFormatterRuby.RubyFormatter(strings.StormNotifyUploadResumeFailed, new { FileTitle });
            _balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName,
                content, System.Windows.Forms.ToolTipIcon.Error);
            CurrentMode = StormUploadStatusControl.Mode.ResumeFailed;
        }

        public void ReportFailure(Exception ex)
        {
            // The exception message goes both to the balloon and to ErrorDetail; mode Error makes
            // Failed and Done true.
            _logger.Error(ex);
            _balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName,
                $"エラーが発生しました。\n理由：" + ex.Message,
                System.Windows.Forms.ToolTipIcon.Error);
            
            ErrorDetail = ex.Message;
            CurrentMode = StormUploadStatusControl.Mode.Error;
        }

        public void Close()
        {
            // プログレスビューからは自分のインスタンスは削除されるけど
            // UploadPointには残り続けるのでここに書いてください。
            // 今んとこなにもないですが
        }

        public void Cancel()
        {
            if (Done) return;
            
            // Cancelling goes in before the tokens fire, so the worker's report of the user's
            // cancel, which makes the job Done, is not overwritten.
            CurrentMode = StormUploadStatusControl.Mode.Cancelling;
            canceller.Cancel();
            this.Proceeder?.ProceederSource.Cancel();

            this.UploadAllowed = false;
        }
        
        [JsonProperty]
        public string FileTitle
        {
            get => _fileTitle;
            set
            {
                _fileTitle = value;
                // The handler runs on the UI thread after this setter returns and gets no value in
                // its arguments, so it reads FileTitle then, which may already hold a later value;
                // the other setters below work the same way.
                _uiThread.Post(() =>
                {
                    FileTitleChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        
        public event EventHandler FileTitleChanged;

        [JsonProperty]
        public string FileSize
        {
            get => _fileSize;
            set
            {
                _fileSize = value;
                _uiThread.Post(() =>
                {
                    FileSizeChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        
        public event EventHandler FileSizeChanged;

        [JsonProperty]
        public StormUploadStatusControl.Mode CurrentMode
        {
            get => _CurrentMode;
            set
            {
                // The field is stored at once, so Done and Failed change on the calling thread
                // before CurrentModeChanged is raised on the UI thread.
                _CurrentMode = value;
                _uiThread.Post(() =>
                {
                    CurrentModeChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        
        public event EventHandler CurrentModeChanged;

        [JsonProperty]
        public int Percent
        {
            get => _Percent;
            set
            {
                _Percent = value;
                _uiThread.Post(() =>
                {
                    PercentChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        
        public event EventHandler PercentChanged;

        [JsonProperty]
        public string FilePosition
        {
            get => _FilePosition;
            set
            {
                _FilePosition = value;
                _uiThread.Post(() =>
                {
                    FilePositionChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        
        public event EventHandler FilePositionChanged;

        [JsonProperty]
        public string ErrorDetail
        {
            get => _ErrorDetail;
            set
            {
                _ErrorDetail = value;
                _uiThread.Post(() =>
                {
                    ErrorDetailChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        
        public event EventHandler ErrorDetailChanged;

        /// <summary>
        /// The icon is not serialized, so a restored job starts without one.
        /// </summary>
        [JsonIgnore]
        public Image FileIcon
        {
            get => _FileIcon;
            set
            {
                _FileIcon = value;
                _uiThread.Post(() =>
                {
                    FileIconChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        
        public event EventHandler FileIconChanged;

        private Proceeder _Proceeder;

        [JsonIgnore]
        public Proceeder Proceeder
        {
            get => _Proceeder;
            set
            {
                _Proceeder = value;
                _uiThread.Post(() =>
                {
                    ProceederChanged?.Invoke(this, EventArgs.Empty);
                });
                // Attaching a Proceeder resumes a Suspending job to Running; null, or any other
                // mode, leaves CurrentMode unchanged.
                if (value != null)
                {
                    if (CurrentMode == StormUploadStatusControl.Mode.Suspending)
                    {
                        CurrentMode = StormUploadStatusControl.Mode.Running;
                    }
                }
            }
        }
        
        public event EventHandler ProceederChanged;
    }
}

/*
 * Shows the tray-side user interface for STORM-triggered transfers. Each report method runs
 * through runOnUIThread and shows a balloon tip, and the two resume methods open or reuse a single
 * uploader form and a single downloader form. The constructor subscribes to two BehaviorSubjects,
 * so any pushed upload or download state that has roots reopens the matching form.
 * IsMivotoLoggedIn gates work on the client's login state. The Allocate and Select methods hand
 * job reporters and chosen file paths back to asynchronous callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Autofac;
using com.syvidor.mivoto.LibMisc;
using Mivoto.Interfaces;
using Mivoto.Util;
using Mivoto.Util.Resume;
using LiteDB;
using Libms2;
using Microsoft.Win32;
using NLog;

namespace Mivoto.Storm
{
    public class StormUiAction
    {
        private readonly Logger logger = LogManager.GetLogger("STORM");
        private readonly IComponentContext container;
        private readonly RunOnUIThread runOnUIThread;
        private readonly MivotoClient mivotoClient;
        /// <summary>
        /// Resolved from the container under the "STORM" key in the constructor. Because it is
        /// Lazy, the notification window is only created the first time a report method reads
        /// Value.
        /// </summary>
        private readonly Lazy<INotificationWindow> balloon;
        private readonly UpJobManager upJobManager;
        private readonly DownloadJobManager downloadJobManager;
        private readonly Func<Util.Resume2.UploaderForm> uploaderFormGenerator;
        private readonly Func<Util.Resume2.DL.DownloaderForm> downloaderFormGenerator;
        private readonly System.Reactive.Subjects.BehaviorSubject<Util.Resume2.UpGround> upGroundPusher;
        private readonly System.Reactive.Subjects.BehaviorSubject<Util.Resume2.DL.DownGround> downGroundPusher;
        private readonly FileThumbnailOf fileThumbnailOf;
        /// <summary>
        /// Cached forms. Each Resume method reuses its form until that form is disposed, so at most
        /// one uploader and one downloader created here are open at a time.
        /// </summary>
        private Util.Resume2.DL.DownloaderForm downloaderForm;
        private Util.Resume2.UploaderForm uploaderForm;

        public StormUiAction(
            IComponentContext container,
            RunOnUIThread runOnUIThread,
            MivotoClient mivotoClient,
            UpJobManager upJobManager,
            FileThumbnailOf fileThumbnailOf,
            DownloadJobManager downloadJobManager,
            Func<Util.Resume2.UploaderForm> uploaderFormGenerator,
            Func<Util.Resume2.DL.DownloaderForm> downloaderFormGenerator,
            System.Reactive.Subjects.BehaviorSubject<Util.Resume2.UpGround> upGroundPusher,
            System.Reactive.Subjects.BehaviorSubject<Util.Resume2.DL.DownGround> downGroundPusher
        )
        {
            this.container = container;
            this.runOnUIThread = runOnUIThread;
            this.mivotoClient = mivotoClient;
            this.balloon = container.ResolveKeyed<Lazy<INotificationWindow>>("STORM");
            this.upJobManager = upJobManager;
            this.fileThumbnailOf = fileThumbnailOf;
            this.downloadJobManager = downloadJobManager;
            this.uploaderFormGenerator = uploaderFormGenerator;
            this.downloaderFormGenerator = downloaderFormGenerator;
            this.upGroundPusher = upGroundPusher;
            this.downGroundPusher = downGroundPusher;

            // Writing the registry can fail. The exception is swallowed so that construction
            // always continues.
            try
            {
                //Disable the timeout entirely so that uploader will always be brought to front.
                Registry.SetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop", "ForegroundLockTimeout", 0);
            }
            catch
            {
                //ignored
            }

            // A BehaviorSubject replays its current value to a new subscriber, so a saved upload
            // state that already has roots opens the uploader as soon as this object is built.
            // Null values mean there is no state and are skipped.
            upGroundPusher
                .Where(it => it != null)
                .Subscribe(upGround =>
                {
                    // An empty file list only opens or shows the form and queues nothing. The
                    // returned task is not awaited.
                    if (upGround.Roots.Any()) ResumeUploadAsync(new string[] { }, "");
                });

            downGroundPusher
                .Where(it => it != null)
                .Subscribe(downGround =>
                {
                    // A null itemId likewise only opens the downloader, without queuing a new
                    // item.
                    if (downGround.Roots.Any()) ResumeDownloadAsync(null, null, false, null);
                });
        }
        /// <summary>
        /// Returns true at once when logged in. Otherwise it brings an open login form forward and
        /// warns the user, then returns false so the caller can stop.
        /// </summary>
        internal bool IsMivotoLoggedIn()
        {
            return runOnUIThread.RunAndReturn(() =>
            {
                if (mivotoClient.LoggedIn)
                    return true;

                // Only the first open LoginForm is activated. When none is open, the warning
                // balloon is still shown.
                foreach (var openForm in System.Windows.Forms.Application.OpenForms.OfType<LoginForm>())
                {
                    openForm.Activate();
                    break;
                }
                balloon.Value.ShowBalloonTip(
                        10000,
                        System.Windows.Forms.Application.ProductName,
                        "Mivoto にログインしていません。\nMivoto アプリを起動してログインをしてから再度実行してください。",
                        System.Windows.Forms.ToolTipIcon.Warning);
                return false;
            });
        }
        internal void ReportStormPingFailure()
        {
            runOnUIThread.Run(() => balloon.Value.ShowBalloonTip
                (
                    10000,
                    System.Windows.Forms.Application.ProductName,
                    "STORM に接続できません。\nSTORM を起動してから再度実行してください。",
                    System.Windows.Forms.ToolTipIcon.Error)
            );
        }

        /// <summary>
        /// Both allocators create the job inside runOnUIThread and pass false to their job manager.
        /// The caller awaits the resulting job.
        /// </summary>
        internal async System.Threading.Tasks.Task<UpJob> AllocateUploadReporter()
            => await runOnUIThread.RunAsync(() => upJobManager.AllocateUpJob(false));
        internal async System.Threading.Tasks.Task<DownloadJob> AllocateDownloadReporter()
            => await runOnUIThread.RunAsync(() => downloadJobManager.AllocateDownloadJob(false));

        /// <summary>
        /// Returns the selected paths, or an empty array when the dialog is cancelled, so callers
        /// can test with Any() instead of checking for null.
        /// </summary>
        internal async System.Threading.Tasks.Task<string[]> SelectUploadFiles()
            => await runOnUIThread.RunAsync(() =>
            {
                var ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                ofd.Title = "アップロードするファイルを選択してください";
                ofd.Multiselect = true;
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    return ofd.FileNames;
                else
                    return new string[] { };
            });

        internal void ReportUserCancelledDownload(string targetFilePath = null)
        {
            runOnUIThread.Run(() =>
            {
                logger.Debug("Cancel the download");

                balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName,
                    strings.StormNotifyDownloadCancelled.RubyFormatter(new
                    {
                        fileName = targetFilePath,
                    }),
                    System.Windows.Forms.ToolTipIcon.Info);
            });
        }

        internal void ReportWebUseThisDomain(string webDomain)
        {
            runOnUIThread.Run(() =>
            {
                // The log line records the URL's domain next to the client's current host, while
                // the balloon only asks the user to use the URL's domain.
                logger.Warn("URL のドメイン名 {0} と、ログイン中のドメイン名 {1} が異なります。", webDomain, mivotoClient.Host);
                balloon.Value.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName,
                    strings.StormUploadNeedsThisDomain
                        .RubyFormatter(new {
                            webDomain = webDomain
                        }),
                    System.Windows.Forms.ToolTipIcon.Warning);
            });
        }
        internal void ReportWebUseThisLogin(string webUserLogin)
        {
            runOnUIThread.Run(() =>
            {
                logger.Warn("URL のログイン名 {0} と、ログイン中のログイン名 {1} が異なります。", webUserLogin, mivotoClient.Login);
                balloon.Value.ShowBalloonTip(
                    10000,
                    System.Windows.Forms.Application.ProductName,
                    strings.StormUploadNeedsThisUserLogin
                        .RubyFormatter(new {
                            webUserLogin = webUserLogin
                        }),
                    System.Windows.Forms.ToolTipIcon.Warning);
            });
        }
        internal void ReportDownloadSuccessful(string downloadFileName)
        {
            runOnUIThread.Run(() =>
            {
                logger.Debug("Download successful");

                // This success message goes through Program.trayform rather than the keyed balloon
                // window, as does ReportResumeFailed.
                Program.trayform.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName,
                    strings.StormNotifyDownloadCompleted
                        .RubyFormatter(new {
                            fileName = downloadFileName,
                        }),
                    System.Windows.Forms.ToolTipIcon.Info);
            });
        }
        internal void ReportResumeFailed(string downloadFileName)
        {
            runOnUIThread.Run(() =>
            {
                logger.Debug("Resume failed");

                Program.trayform.ShowBalloonTip(10000, System.Windows.Forms.Application.ProductName,
                    strings.StormNotifyDownloadResumeFailed
                        .RubyFormatter(new {
                            fileName = downloadFileName,
                        }),
                    System.Windows.Forms.ToolTipIcon.Warning);
            });
        }
        internal void ReportFailure(Exception ex)
        {
            runOnUIThread.Run(() =>
            {
                logger.Error(ex);

                balloon.Value.ShowBalloonTip(
                    10000,
                    System.Windows.Forms.Application.ProductName,
                    FormatErrorMessage(ex),
                    System.Windows.Forms.ToolTipIcon.Error
                );
            });
        }
        /// <summary>
        /// CommException messages are shown verbatim. Any other exception is wrapped in a generic
        /// error sentence, and a null exception falls through to the fallback reason text.
        /// </summary>
        private string FormatErrorMessage(Exception ex)
        {
            if (ex is CommException)
                return ex.Message;

            return $"エラーが発生しました。\n理由：{ex?.Message ?? "不明"}";
        }
        internal void ReportUserCancelledUpload(string fileName = "")
        {
            runOnUIThread.Run(() =>
            {
                logger.Debug("Cancel the action");

                balloon.Value.ShowBalloonTip(
                    10000,
                    System.Windows.Forms.Application.ProductName,
                    strings.StormNotifyUploadCancelled
                        .RubyFormatter(new
                        {
                            fileName = fileName,
                        }),
                    System.Windows.Forms.ToolTipIcon.Info
                );
            });
        }

        /// <summary>
        /// Creates and shows a new uploader form when none exists or the last one was closed and
        /// disposed, then queues fileList under parentId only if the list has entries. The lambda's
        /// true result is not exposed; callers get a plain Task.
        /// </summary>
        internal async System.Threading.Tasks.Task ResumeUploadAsync(string[] fileList, string parentId)
            => await runOnUIThread.RunAsync(() =>
            {
                if (uploaderForm == null || uploaderForm.IsDisposed)
                {
                    uploaderForm = uploaderFormGenerator();
                    uploaderForm.Show();
                }
                if (fileList.Any())
                    uploaderForm.Queue(fileList, parentId);
                return true;
            });

        /// <summary>
        /// Uses the same reuse rule as the upload path. A null itemId opens the downloader without
        /// queuing, which the constructor's subscription relies on.
        /// </summary>
        internal async System.Threading.Tasks.Task ResumeDownloadAsync(string itemId, string displayName, bool targetIsFolder, string localSavePath)
            => await runOnUIThread.RunAsync(() =>
            {
                if (downloaderForm == null || downloaderForm.IsDisposed)
                {
                    downloaderForm = downloaderFormGenerator();
                    downloaderForm.Show();
                }
                if (itemId != null)
                    downloaderForm.Queue(itemId, displayName, targetIsFolder, localSavePath);
                return true;
            });
    }
}

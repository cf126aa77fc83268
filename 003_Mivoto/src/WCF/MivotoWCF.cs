/*
 * Implements the local WCF service that other processes call into. SearchExecute invokes a
 * delegate that is set from outside. StormAction parses an incoming URI and, for resume-download
 * or resume-upload actions, runs DoResumeAction on the thread pool. DoResumeAction requires a
 * logged-in session and checks that the URI's host and user match the client before resuming
 * through a StormUiAction resolved from the container. ExecuteShellAction passes shell-menu
 * requests to the UI thread.
 */
namespace Mivoto.WCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using Autofac;
    using LibShellActionShared;
    using NLog;
    using Sharpbrake.Client;
    using Storm;
    using Util;

    /// <summary>
    /// A single instance serves all calls, and calls may run at the same time without a
    /// synchronization context, so its fields are shared across threads.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false)]
    public class LocalService :
        ILocalService
    {

        public delegate void Searcher();
        /// <summary>
        /// Must be assigned before SearchExecute is called; invoking a null delegate throws
        /// NullReferenceException.
        /// </summary>
        public Searcher SearcherDelegate;

        private readonly IComponentContext container;
        private readonly MivotoClient mivotoClient;
        private readonly FileDeleter fileDeleter;
        private readonly RunOnUIThread runOnUIThread;
        private readonly Lazy<AirbrakeNotifier> airbrakeNotifierProvider;

        public LocalService(IComponentContext container, MivotoClient mivotoClient, FileDeleter fileDeleter, RunOnUIThread runOnUIThread, Lazy<AirbrakeNotifier> airbrakeNotifierProvider)
        {
            this.container = container;
            this.mivotoClient = mivotoClient;
            this.fileDeleter = fileDeleter;
            this.runOnUIThread = runOnUIThread;
            this.airbrakeNotifierProvider = airbrakeNotifierProvider;
        }

        public void SearchExecute()
        {
            this.SearcherDelegate();
        }

        public void StormAction(Uri uri)
        {
            var stormUrl = new StormUrl { Uri = uri };
            if (stormUrl.ResumeDownloadAction || stormUrl.ResumeUploadAction)
            {
                // Started without awaiting, so the service call returns before the resume work
                // runs.
                Task.Run(() => DoResumeAction(stormUrl));
            }
        }

        private NLog.Logger StormTimingLog = NLog.LogManager.GetLogger("StormTimingLog");
        private async System.Threading.Tasks.Task DoResumeAction(StormUrl stormUrl)
        {
            this.StormTimingLog.Debug("DoStormAction 開始");
            var uri = stormUrl.Uri;
            var stormUiAction = this.container.Resolve<StormUiAction>();
            if (!stormUiAction.IsMivotoLoggedIn())
            {
                return;
            }
            // Stormから来たURIの方をチェックする。IPアドレスと名前解決したやつの両方が来るので、入っているドメインをホストに入れておかない不一致が発生する。
            if(this.mivotoClient.Host != uri.Host)
            {
                stormUiAction.ReportWebUseThisDomain(uri.Host);
                return;
            }
            // The URI's user-info part must equal the client's login exactly; any other value is
            // reported and the action stops.
            if(this.mivotoClient.Login != uri.UserInfo)
            {
                stormUiAction.ReportWebUseThisLogin(uri.UserInfo);
                return;
            }
            try
            {
                this.StormTimingLog.Debug("GetUsersMeAsync 開始");
                // Download is checked first, and both actions also require the UseULDL enterprise
                // feature. The folder flag comes from comparing Type with StormUrl.folder.
                if (stormUrl.ResumeDownloadAction && this.mivotoClient.EnterpriseFeature.UseULDL)
                {
                    // The result of this call is not awaited here, so the method returns once the
                    // download has been started.
                    stormUiAction.ResumeDownloadAsync(stormUrl.Id, stormUrl.DisplayName, stormUrl.Type == StormUrl.folder, stormUrl.DownloadTo);
                    return;
                }
                if (stormUrl.ResumeUploadAction && this.mivotoClient.EnterpriseFeature.UseULDL)
                {
                    this.StormTimingLog.Info("ファイルの選択を開始");
                    // ファイルの選択が終わるまで止まる。
                    string[] fileNames;
                    // A file list carried in the URL takes precedence over asking the user.
                    if (stormUrl.HasFileList)
                    {
                        fileNames = stormUrl.FileList;
                    }
                    else
                    {
                        fileNames = await stormUiAction.SelectUploadFiles();
                        // An empty selection counts as a cancel and is reported with an empty
                        // string.
                        if (fileNames.Length == 0)
                        {
                            this.StormTimingLog.Info("ファイルの選択をキャンセル");
                            stormUiAction.ReportUserCancelledUpload("");
                            return;
                        }
                    }
                    stormUiAction.ResumeUploadAsync(fileNames, stormUrl.Id);
                }
            }
            catch (Exception e)
            {
                // Only failures inside the try reach here; the login, host and user checks above
                // it run outside it.
                stormUiAction.ReportFailure(e);
                return;
            }
        }

        public void ExecuteShellAction(string method, IEnumerable<string> fileList)
        {
            // The shell-menu event is raised through runOnUIThread rather than on the WCF calling
            // thread.
            this.runOnUIThread.Run(() => mivotoClient.InvokeShellMenu(new Mivoto.ShellMenuEventArgs(fileList, method)));
        }
    }

    internal class StormTransferResult
    {
        public string FileId { get; set; }
    }

    internal class UserCancelledException : Exception
    {
        public UserCancelledException() { }
    }
}

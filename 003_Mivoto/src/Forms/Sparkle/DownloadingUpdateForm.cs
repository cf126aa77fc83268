/*
 * Serves as NetSparkleUpdater's download window, switching between a progress page, a
 * ready-to-install page and an error page. Progress and completion callbacks are passed through
 * _runOnItsThread, the wrapper that RunOnItsThreadUsecase binds to this form. Every way out of the
 * form (install, cancel, the error page's close, closing the window) reports through
 * _shouldInstall, which raises DownloadProcessCompleted. Only Install reports true.
 */
using Mivoto.Extensions;
using Mivoto.Usecases;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using System;
using System.Windows.Forms;

namespace Mivoto.Forms.Sparkle
{
    public partial class DownloadingUpdateForm : Form, IDownloadProgress
    {
        private readonly Action<bool> _shouldInstall;
        private readonly Action<Action> _runOnItsThread;

        public DownloadingUpdateForm(RunOnItsThreadUsecase runOnItsThreadUsecase, AcceptOnceUsecase acceptOnceUsecase)
        {
            // Wraps the event raise in AcceptOnceUsecase's wrapper so that each exit path goes
            // through the same call.
            _shouldInstall = acceptOnceUsecase.Create<bool>(shouldInstall => DownloadProcessCompleted?.Invoke(this, new DownloadInstallEventArgs(shouldInstall)));
            _runOnItsThread = runOnItsThreadUsecase.Invoke(this);

            InitializeComponent();
            // The progress page is active first. FinishedDownloadingFile or DisplayErrorMessage
            // switch away from it.
            this.SetActivePage(_page);
            _page.Image = Mivoto.Properties.Resources.FormIco.ToBitmap();
            _readyPage.Image = Mivoto.Properties.Resources.FormIco.ToBitmap();
            _errorPage.Image = Mivoto.Properties.Resources.FormIco.ToBitmap();
            
        }

        public event DownloadInstallEventHandler DownloadProcessCompleted;

        void IDownloadProgress.SetDownloadAndInstallButtonEnabled(bool shouldBeEnabled)
        {
            _readyPage.InstallEnabled = shouldBeEnabled;
            // Update repaints at once so the button's new state shows without waiting for the
            // message loop.
            Update();
        }

        void IDownloadProgress.Show(bool isOnMainThread)
        {
            Show();
            if (!isOnMainThread)
            {
                // When called off the main thread, Application.Run starts a message loop on the
                // calling thread and blocks until the form closes.
                Application.Run(this);
            }
        }

        void IDownloadProgress.OnDownloadProgressChanged(object sender, ItemDownloadProgressEventArgs args)
        {
            _runOnItsThread(() =>
            {
                // The percentage and the byte counts come straight from the library's event
                // arguments.
                _page.Percent = args.ProgressPercentage;
                _page.SetProgressText(args.BytesReceived, args.TotalBytesToReceive);
                this.Update();
            });
        }

        void IDownloadProgress.FinishedDownloadingFile(bool isDownloadedFileValid)
        {
           _runOnItsThread(() =>
            {
                // A valid download leads to the install page. An invalid one leads to the error
                // page.
                if (isDownloadedFileValid)
                {
                    this.SetActivePage(_readyPage);
                }
                else
                {
                    this.SetActivePage(_errorPage);
                }
            });
        }

        bool IDownloadProgress.DisplayErrorMessage(string errorMessage)
        {
            this.SetActivePage(_errorPage);
            // Returns true after switching to the error page, unlike the other callbacks, which go
            // through _runOnItsThread.
            return true;
        }

        void IDownloadProgress.Close()
        {
            Close();
        }

        private void _readyPage_Install(object sender, EventArgs e)
        {
            _shouldInstall(true);
        }

        private void DownloadingUpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window counts as declining to install.
            _shouldInstall(false);
        }

        private void _page_Cancel(object sender, EventArgs e)
        {
            _shouldInstall(false);
        }

        private void _errorPage_CloseClick(object sender, EventArgs e)
        {
            _shouldInstall(false);
        }

    }
}

/*
 * Serves as NetSparkleUpdater's new-version prompt for the first appcast item, offering skip,
 * later and install. Each choice, and closing the window, goes through _accept, which stores
 * Result and raises UserResponded with CurrentItem. Close requests from the library are passed
 * through the RunOnItsThreadUsecase wrapper bound to this form.
 */
using Mivoto.Usecases;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Mivoto.Forms.Sparkle
{
    public partial class NewVersionIsAvailableForm : Form, IUpdateAvailable
    {
        private readonly Action<Action> _runOnItsThread;
        private readonly Action<UpdateAvailableResult> _accept;

        public NewVersionIsAvailableForm(IEnumerable<AppCastItem> appCastItems, RunOnItsThreadUsecase runOnItsThreadUsecase, AcceptOnceUsecase acceptOnceUsecase)
        {
            _runOnItsThread = runOnItsThreadUsecase.Invoke(this);
            // Result is set before UserResponded fires, so handlers can read it from the form.
            _accept = acceptOnceUsecase.Create<UpdateAvailableResult>(it => 
            {
                Result = it;
                UserResponded?.Invoke(this, new UpdateResponseEventArgs(it, CurrentItem));
            });

            InitializeComponent();
            // An empty sequence leaves CurrentItem null. The "?" fallbacks below then fill both
            // version labels.
            CurrentItem = appCastItems.FirstOrDefault();
            _page.SetVersion(CurrentItem?.Version ?? "?", CurrentItem?.AppVersionInstalled ?? "?");
            _page.Image = Mivoto.Properties.Resources.FormIco.ToBitmap();
        }

        public UpdateAvailableResult Result { get; set; }
        public AppCastItem CurrentItem { get; set; }

        public event UserRespondedToUpdate UserResponded;

        public void Navigate(string releaseNotesLink)
        {
            _page.Navigate(releaseNotesLink);
        }

        void IUpdateAvailable.BringToFront() => this.BringToFront();
        
        void IUpdateAvailable.Close()
        {
            // Unlike BringToFront, the close request goes through the thread wrapper.
            _runOnItsThread(() => Close());
        }
        
        void IUpdateAvailable.HideReleaseNotes()
        {
        }
        
        void IUpdateAvailable.HideRemindMeLaterButton()
        {
        }
        
        void IUpdateAvailable.HideSkipButton()
        {
        }

        void IUpdateAvailable.Show(bool IsOnMainThread)
        {
            // Release notes are loaded before the form is shown. Off the main thread,
            // Application.Run blocks until the form closes.
            _page.Navigate(CurrentItem?.ReleaseNotesLink);
            Show();
            if (!IsOnMainThread)
            {
                Application.Run(this);
            }
        }

        private void _page_Skip(object sender, EventArgs e)
        {
            _accept(UpdateAvailableResult.SkipUpdate);
        }

        private void _page_Later(object sender, EventArgs e)
        {
            _accept(UpdateAvailableResult.RemindMeLater);
        }

        private void _page_Install(object sender, EventArgs e)
        {
            _accept(UpdateAvailableResult.InstallUpdate);
        }

        private void NewVersionIsAvailableForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window reports None.
            _accept(UpdateAvailableResult.None);
        }
    }
}

/*
 * Implements NetSparkleUpdater's IUIFactory so that updater events are shown with the
 * application's own forms, made through factory delegates passed to the constructor. Windows that
 * the updater keeps driving (checking, download progress, update available) are returned to it.
 * Error, up-to-date and skipped-version notices are shown with ShowDialog inside the Using
 * extension. Toasts are turned off, Init does nothing, and Shutdown exits the WinForms
 * application.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mivoto.Extensions;
using Mivoto.Forms.Sparkle;
using NetSparkleUpdater;
using NetSparkleUpdater.Interfaces;

using IUIFactory=NetSparkleUpdater.Interfaces.IUIFactory;
using Application = System.Windows.Forms.Application;

namespace Mivoto.Util.Sparkle
{
    public class UserInterfaceFactory : IUIFactory
    {
        /// <summary>
        /// Each delegate is called once for each matching updater call; this class keeps no form
        /// between calls.
        /// </summary>
        private readonly Func<VersionIsSkippedByUserRequestForm> _newVersionIsSkippedByUserRequestForm;
        private readonly Func<VersionIsUpToDateForm> _newVersionIsUpToDateForm;
        private readonly Func<IEnumerable<AppCastItem>, NewVersionIsAvailableForm> _newNewVersionIsAvailableForm;
        private readonly Func<DownloadingUpdateForm> _newDownloadingUpdateForm;
        private readonly Func<UpdateErrorForm> _newUpdateErrorForm;
        private readonly Func<CheckingForUpdateForm> _newCheckingForUpdateForm;

        public UserInterfaceFactory(
            Func<CheckingForUpdateForm> newCheckingForUpdateForm,
            Func<UpdateErrorForm> newUpdateErrorForm,
            Func<DownloadingUpdateForm> newDownloadingUpdateForm,
            Func<IEnumerable<AppCastItem>, NewVersionIsAvailableForm> newNewVersionIsAvailableForm,
            Func<VersionIsUpToDateForm> newVersionIsUpToDateForm,
            Func<VersionIsSkippedByUserRequestForm> newVersionIsSkippedByUserRequestForm)
        {
            _newVersionIsSkippedByUserRequestForm = newVersionIsSkippedByUserRequestForm;
            _newVersionIsUpToDateForm = newVersionIsUpToDateForm;
            _newNewVersionIsAvailableForm = newNewVersionIsAvailableForm;
            _newDownloadingUpdateForm = newDownloadingUpdateForm;
            _newUpdateErrorForm = newUpdateErrorForm;
            _newCheckingForUpdateForm = newCheckingForUpdateForm;
        }

        /// <summary>
        /// The updater can set and read these values, but nothing in this class uses them.
        /// </summary>
        public bool HideReleaseNotes { get; set; }
        public bool HideSkipButton { get; set; }
        public bool HideRemindMeLaterButton { get; set; }
        public string ReleaseNotesHTMLTemplate { get; set; }
        public string AdditionalReleaseNotesHeaderHTML { get; set; }

        public bool CanShowToastMessages(SparkleUpdater sparkle)
        {
            // Toasts are reported as unsupported, which matches the empty ShowToast below.
            return false;
        }

        public IDownloadProgress CreateProgressWindow(SparkleUpdater sparkle, AppCastItem item)
        {
            return _newDownloadingUpdateForm();
        }

        public IUpdateAvailable CreateUpdateAvailableWindow(SparkleUpdater sparkle, List<AppCastItem> updates, bool isUpdateAlreadyDownloaded = false)
        {
            // Only the update list is passed on. The updater and isUpdateAlreadyDownloaded are
            // ignored, so the form is built the same way whether or not the update is already
            // downloaded.
            return _newNewVersionIsAvailableForm(updates);
        }

        public void Init(SparkleUpdater sparkle)
        {
        }

        public void ShowCannotDownloadAppcast(SparkleUpdater sparkle, string appcastUrl)
        {
            // The appcast, download and unknown-installer-format callbacks all show the same error
            // form. The URL, message or file name they receive is not passed to it.
            _newUpdateErrorForm().Using(it => it.ShowDialog());
        }

        public ICheckingForUpdates ShowCheckingForUpdates(SparkleUpdater sparkle)
        {
            return _newCheckingForUpdateForm();
        }

        public void ShowDownloadErrorMessage(SparkleUpdater sparkle, string message, string appcastUrl)
        {
            _newUpdateErrorForm().Using(it => it.ShowDialog());
        }

        public void ShowToast(SparkleUpdater sparkle, List<AppCastItem> updates, Action<List<AppCastItem>> clickHandler)
        {
        }

        public void ShowUnknownInstallerFormatMessage(SparkleUpdater sparkle, string downloadFileName)
        {
            _newUpdateErrorForm().Using(it => it.ShowDialog());
        }

        public void ShowVersionIsSkippedByUserRequest(SparkleUpdater sparkle)
        {
            _newVersionIsSkippedByUserRequestForm().Using(it => it.ShowDialog());
        }

        public void ShowVersionIsUpToDate(SparkleUpdater sparkle)
        {
            _newVersionIsUpToDateForm().Using(it => it.ShowDialog());
        }

        public void Shutdown(SparkleUpdater sparkle)
        {
            // Ends every WinForms message loop of the application, not just the update windows.
            Application.Exit();
        }
    }
}

// Stand-in for the NetSparkleUpdater update framework (not served by a registry here): the windows,
// factory, version and log interfaces that 003_Mivoto implements, and the event and result types
// that pass between them. Only what the program implements and SparkleUpdater calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.Enums
{
    public enum UpdateAvailableResult
    {
        None,
        InstallUpdate,
        SkipUpdate,
        RemindMeLater
    }
}

namespace NetSparkleUpdater.Events
{
    public class DownloadInstallEventArgs : EventArgs
    {
        public DownloadInstallEventArgs(bool shouldInstall) => ShouldInstall = shouldInstall;
        public bool ShouldInstall { get; }
    }

    public delegate void DownloadInstallEventHandler(object sender, DownloadInstallEventArgs args);

    public class ItemDownloadProgressEventArgs : ProgressChangedEventArgs
    {
        public ItemDownloadProgressEventArgs(int percentage, object userState, long bytesReceived, long totalBytesToReceive)
            : base(percentage, userState)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
        }

        public long BytesReceived { get; }
        public long TotalBytesToReceive { get; }
    }

    public class UpdateResponseEventArgs : EventArgs
    {
        public UpdateResponseEventArgs(UpdateAvailableResult result, AppCastItem updateItem)
        {
            Result = result;
            UpdateItem = updateItem;
        }

        public UpdateAvailableResult Result { get; }
        public AppCastItem UpdateItem { get; }
    }

    public delegate void UserRespondedToUpdate(object sender, UpdateResponseEventArgs e);
}

namespace NetSparkleUpdater.Interfaces
{
    /// <summary>Makes and shows the updater's windows; SparkleUpdater calls it on the thread that started the check.</summary>
    public interface IUIFactory
    {
        ICheckingForUpdates ShowCheckingForUpdates(SparkleUpdater sparkle);
        void ShowCannotDownloadAppcast(SparkleUpdater sparkle, string appcastUrl);
        void ShowVersionIsUpToDate(SparkleUpdater sparkle);
        void ShowVersionIsSkippedByUserRequest(SparkleUpdater sparkle);
        IUpdateAvailable CreateUpdateAvailableWindow(SparkleUpdater sparkle, List<AppCastItem> updates, bool isUpdateAlreadyDownloaded = false);
        IDownloadProgress CreateProgressWindow(SparkleUpdater sparkle, AppCastItem item);
        void ShowDownloadErrorMessage(SparkleUpdater sparkle, string message, string appcastUrl);
        void ShowUnknownInstallerFormatMessage(SparkleUpdater sparkle, string downloadFileName);
        void Shutdown(SparkleUpdater sparkle);
    }

    public interface ICheckingForUpdates
    {
        /// <summary>Raised when the window closes, by the user or by Close.</summary>
        event EventHandler UpdatesUIClosing;
        void Show();
        void Close();
    }

    public interface IUpdateAvailable
    {
        event UserRespondedToUpdate UserResponded;
        void Show(bool isOnMainThread);
        void Close();
        void BringToFront();
        void HideReleaseNotes();
        void HideRemindMeLaterButton();
        void HideSkipButton();
    }

    public interface IDownloadProgress
    {
        /// <summary>Raised once: true when the user asks to install the downloaded file, false when the window is left.</summary>
        event DownloadInstallEventHandler DownloadProcessCompleted;
        void Show(bool isOnMainThread);
        void OnDownloadProgressChanged(object sender, ItemDownloadProgressEventArgs args);
        void FinishedDownloadingFile(bool isDownloadedFileValid);
        /// <summary>Returns false when the window did not show the message, so that the factory shows it.</summary>
        bool DisplayErrorMessage(string errorMessage);
        void SetDownloadAndInstallButtonEnabled(bool shouldBeEnabled);
        void Close();
    }

    /// <summary>The installed program's version, and the names its updater data is kept under.</summary>
    public interface IAssemblyAccessor
    {
        string AssemblyVersion { get; }
        string AssemblyCompany { get; }
        string AssemblyProduct { get; }
    }

    public interface ILogger
    {
        void PrintMessage(string message, params object[] arguments);
    }
}

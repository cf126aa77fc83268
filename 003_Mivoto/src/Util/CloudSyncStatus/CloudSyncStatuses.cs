using System.Collections.Generic;

namespace Mivoto.Util.CloudSyncStatus
{
    /// <summary>
    /// A state of cloud sync as the status window shows it.
    /// </summary>
    public interface ICloudSyncStatus
    {
    }

    /// <summary>
    /// The state of the sync pass as a whole; exactly one is current.
    /// </summary>
    public interface IPrimaryCloudSyncStatus : ICloudSyncStatus
    {
    }

    /// <summary>
    /// A transfer shown under the primary state; null when none runs.
    /// </summary>
    public interface ISecondaryCloudSyncStatus : ICloudSyncStatus
    {
    }

    /// <summary>
    /// A pass is running: Percent of the whole (0 to 100), FolderPath the folder being walked.
    /// </summary>
    public class InProgress : IPrimaryCloudSyncStatus
    {
        public InProgress(int percent, string folderPath, bool indeterminate)
        {
            Percent = percent;
            FolderPath = folderPath;
            Indeterminate = indeterminate;
        }

        public int Percent { get; }
        public string FolderPath { get; }
        public bool Indeterminate { get; }
    }

    /// <summary>
    /// The last pass ended without an unrecoverable error.
    /// </summary>
    public class Successful : IPrimaryCloudSyncStatus
    {
    }

    /// <summary>
    /// The changes made on the server are being asked for.
    /// </summary>
    public class RequestingRemoteEvents : IPrimaryCloudSyncStatus
    {
    }

    /// <summary>
    /// Asking for the server's changes failed; it is tried again shortly.
    /// </summary>
    public class WaitingForRetry : IPrimaryCloudSyncStatus
    {
    }

    /// <summary>
    /// The engine stopped: the session ended or the sync root could not be kept.
    /// </summary>
    public class InOffline : IPrimaryCloudSyncStatus
    {
    }

    /// <summary>
    /// Sync stopped on errors until it is triggered again.
    /// </summary>
    public class Failure : IPrimaryCloudSyncStatus
    {
        public Failure(IEnumerable<ErrorDetail> errorDetails)
        {
            ErrorDetails = errorDetails;
        }

        public IEnumerable<ErrorDetail> ErrorDetails { get; }
    }

    /// <summary>
    /// A file is being sent or fetched: Percent of it (0 to 100), FilePath the name shown.
    /// </summary>
    public abstract class TransferInProgress : ISecondaryCloudSyncStatus
    {
        protected TransferInProgress(int percent, string filePath, bool indeterminate)
        {
            Percent = percent;
            FilePath = filePath;
            Indeterminate = indeterminate;
        }

        public int Percent { get; }
        public string FilePath { get; }
        public bool Indeterminate { get; }
    }

    public class UploadInProgress : TransferInProgress
    {
        public UploadInProgress(int percent, string filePath, bool indeterminate) : base(percent, filePath, indeterminate)
        {
        }
    }

    public class DownloadInProgress : TransferInProgress
    {
        public DownloadInProgress(int percent, string filePath, bool indeterminate) : base(percent, filePath, indeterminate)
        {
        }
    }
}

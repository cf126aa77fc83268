using System;
using System.Reactive.Subjects;
using LiteDB;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2.DL
{
    /// <summary>
    /// One server file of a download root: DownloadTo is its path under the target, and
    /// AllocatedDownloadTo the local file chosen for it once, so that a resumed run writes to the
    /// same file.
    /// </summary>
    public class DownFile
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string DownloadTo { get; set; }
        public string ItemId { get; set; }
        public long FileSize { get; set; }
        public string AllocatedDownloadTo { get; set; }
        public bool Success { get; set; }
        public int NumFailed { get; set; }

        [BsonIgnore]
        public BehaviorSubject<ITaskState> TaskState { get; } = new BehaviorSubject<ITaskState>(TaskStates.Waiting);

        /// <summary>
        /// Bytes written to the local file so far.
        /// </summary>
        [BsonIgnore]
        public BehaviorSubject<long> DownloadProgress { get; } = new BehaviorSubject<long>(0);

        [BsonIgnore]
        public BehaviorSubject<DownStage> Stage { get; } = new BehaviorSubject<DownStage>(DownStage.Waiting);
    }
}

using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using LiteDB;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2.DL
{
    /// <summary>
    /// One server file or folder (RootParentId is its item id) to download into LocalSavePath.
    /// Files is null until the downloader has listed them; CreatedFolders maps each target folder
    /// to the one used for it, so that nothing is overwritten. The subjects report to the lists
    /// and are not saved.
    /// </summary>
    public class DownRoot
    {
        [BsonId]
        public Guid RootId { get; set; }
        public string RootParentId { get; set; }
        public string DisplayName { get; set; }
        public bool TargetIsFolder { get; set; }
        public string LocalSavePath { get; set; }
        public bool Done { get; set; }
        public int NumFailed { get; set; }

        [BsonRef(nameof(DownFile))]
        public DownFile[] Files { get; set; }

        public Dictionary<string, string> CreatedFolders { get; set; } = new Dictionary<string, string>();

        [BsonIgnore]
        public BehaviorSubject<ITaskState> TaskState { get; } = new BehaviorSubject<ITaskState>(TaskStates.Waiting);

        /// <summary>
        /// The files a run is about to download.
        /// </summary>
        [BsonIgnore]
        public BehaviorSubject<DownFile[]> DownloadStartingWith { get; } = new BehaviorSubject<DownFile[]>(new DownFile[0]);

        [BsonIgnore]
        public Subject<DownFile> FileChanged { get; } = new Subject<DownFile>();
    }
}

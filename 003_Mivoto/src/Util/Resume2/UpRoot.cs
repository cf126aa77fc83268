using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using LiteDB;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// One local file or folder to upload into the server folder RootParentId. Files is null until
    /// the uploader has listed them; CreatedFolders maps each folder path under the root ("a\nb")
    /// to the id of the folder made for it. The subjects report to the lists and are not saved.
    /// </summary>
    public class UpRoot
    {
        [BsonId]
        public Guid RootId { get; set; }
        public string RootParentId { get; set; }
        public string RootFilePath { get; set; }
        public bool Done { get; set; }

        [BsonRef(nameof(UpFile))]
        public UpFile[] Files { get; set; }

        public Dictionary<string, string> CreatedFolders { get; set; } = new Dictionary<string, string>();

        [BsonIgnore]
        public BehaviorSubject<ITaskState> TaskState { get; } = new BehaviorSubject<ITaskState>(TaskStates.Waiting);

        /// <summary>
        /// The files a run is about to upload.
        /// </summary>
        [BsonIgnore]
        public BehaviorSubject<UpFile[]> UploadStartingWith { get; } = new BehaviorSubject<UpFile[]>(new UpFile[0]);

        [BsonIgnore]
        public Subject<UpFile> FileChanged { get; } = new Subject<UpFile>();
    }
}

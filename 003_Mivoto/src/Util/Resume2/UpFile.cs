using System;
using System.Reactive.Subjects;
using LiteDB;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// One file, or folder (IsDir), of an upload root. RelativePath names it from the root's parent
    /// folder, the root's own name first. Parts and S3Key are set once the server has begun its
    /// multipart upload; NumFailed counts the runs it failed in.
    /// </summary>
    public class UpFile
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string FilePath { get; set; }
        public string[] RelativePath { get; set; }
        public bool IsDir { get; set; }
        public long FileSize { get; set; }
        public string S3Key { get; set; }

        [BsonRef(nameof(UpPart))]
        public UpPart[] Parts { get; set; }

        public bool Done { get; set; }
        public int NumFailed { get; set; }

        [BsonIgnore]
        public BehaviorSubject<ITaskState> TaskState { get; } = new BehaviorSubject<ITaskState>(TaskStates.Waiting);

        /// <summary>
        /// Bytes sent so far.
        /// </summary>
        [BsonIgnore]
        public BehaviorSubject<long> UploadProgress { get; } = new BehaviorSubject<long>(0);

        /// <summary>
        /// The id of the file the server made, once the upload is finished.
        /// </summary>
        [BsonIgnore]
        public BehaviorSubject<string> FileIdCreated { get; } = new BehaviorSubject<string>(null);
    }
}

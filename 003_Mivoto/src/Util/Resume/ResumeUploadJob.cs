/*
 * Uploads one local file, the first non-directory entry found under SourceFile, through
 * mivotoClient as a multipart upload that can be resumed. The work runs as a state machine whose
 * state and progress sit in JsonProperty members, so a serialized job can carry on from
 * CurrentState. ProceedInner loops: each pass waits out a backoff delay, runs the step for the
 * current state, then fires the trigger that advances it. Detection fills LocalFiles,
 * knock-and-split checks the target and computes part ranges, the key request opens the upload,
 * parts go up a few at a time until all have ETags, and joining completes the upload. Ordinary
 * exceptions retry the same state with a growing delay; InvalidOperationException ends the job as
 * a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mivoto.Exceptions;
using Mivoto.Extensions;
using Mivoto.Interfaces.Resume;
using Libms2.Exceptions;
using Newtonsoft.Json;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;
using Stateless;

namespace Mivoto.Util.Resume
{
    public class ResumeUploadJob : IResumeJob
    {
        /// <summary>
        /// Built in the constructor with accessor lambdas, so it reads and writes CurrentState
        /// rather than keeping its own copy, and a deserialized CurrentState is where the machine
        /// starts.
        /// </summary>
        readonly StateMachine<State, Trigger> resume;

        readonly MivotoClient mivotoClient;
        private readonly Lazy<AirbrakeNotifier> airbrakeNotifierProvider;

        [JsonProperty]
        public State CurrentState { get; set; }

        [JsonProperty]
        public string SourceFile { get; set; }

        [JsonProperty]
        public List<LocalFile> LocalFiles { get; set; } = new List<LocalFile>();

        [JsonProperty]
        public int LocalFileIndex { get; set; }

        /// <summary>
        /// Both accessors index LocalFiles by LocalFileIndex, so they throw until DoDetectFiles has
        /// filled the list and set a valid index.
        /// </summary>
        string nextFile => LocalFiles[LocalFileIndex].FilePath;
        /// <summary>
        /// Falls back to the job's ParentId when the chosen entry carries none.
        /// </summary>
        string nextParentId => LocalFiles[LocalFileIndex].ParentId ?? ParentId;

        [JsonIgnore]
        public UpJob Reporter { get; internal set; }

        [JsonProperty]
        public string ParentId { get; set; }

        [JsonProperty]
        public string S3Key { get; set; }

        /// <summary>
        /// Counts only parts that have finished; bytes still in flight are added on top for
        /// progress reports only.
        /// </summary>
        [JsonProperty]
        public long BytesSent { get; set; }

        [JsonProperty]
        public long BytesTotal { get; set; }

        /// <summary>
        /// One entry per multipart part in file order; a part's list index plus one is its part
        /// number on the server.
        /// </summary>
        [JsonProperty]
        public List<FilePart> SplitFiles { get; set; } = new List<FilePart>();

        [JsonProperty]
        public Guid JobId { get; set; } = Guid.NewGuid();

        private readonly string FilesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Syvidor Inc", "Mivoto", "ResumeJobs");

        private readonly ILogger log = LogManager.GetCurrentClassLogger();

        public enum State
        {
            None,
            FilesDetected,
            FilesKnockedAndSplit,
            S3KeyObtained,
            SinglePartUploaded,
            JoinPartsCompleted,
            CleanedUp,
        }

        public enum Trigger
        {
            GotoFilesDetected,
            GotoFilesKnockedAndSplit,
            GotoS3KeyObtained,
            GotoSinglePartUploaded,
            GotoJoinPartsCompleted,
            GotoCleanedUp,
        }

        public class FilePart
        {
            [JsonProperty]
            public long PartOffset { get; set; }

            [JsonProperty]
            public long PartLength { get; set; }

            [JsonProperty]
            public string ETag { get; set; }

            [JsonProperty]
            public string MD5Hash { get; set; }

            /// <summary>
            /// A part counts as done once it holds an ETag, and the ETag is serialized, so a
            /// resumed job skips parts already sent.
            /// </summary>
            [JsonIgnore]
            public bool IsUploaded => !string.IsNullOrEmpty(ETag);

            /// <summary>
            /// Not serialized, so after a reload every part starts again at zero failures and with
            /// no per-part delay.
            /// </summary>
            [JsonIgnore]
            public int NumFailed { get; set; }

            /// <summary>
            /// Gives one character per part for error reports: V when uploaded, the failure count
            /// capped at 9 (12 failures give "9"), ^ when hashed but not yet sent, and - when
            /// untouched.
            /// </summary>
            internal string GetProgressMark()
            {
                if (IsUploaded) return "V";
                if (NumFailed >= 1) return Math.Min(NumFailed, 9).ToString();
                if (!string.IsNullOrEmpty(MD5Hash)) return "^";
                return "-";
            }
        }

        public class LocalFile
        {
            [JsonProperty]
            public string FilePath { get; set; }
            [JsonProperty]
            public string RelativePath { get; set; }
            [JsonProperty]
            public bool IsDir { get; set; }
            [JsonProperty]
            public long FileSize { get; set; }
            [JsonProperty]
            public string ParentId { get; set; }
        }

        public ResumeUploadJob(MivotoClient mivotoClient, Lazy<AirbrakeNotifier> airbrakeNotifierProvider)
        {
            this.mivotoClient = mivotoClient;
            this.airbrakeNotifierProvider = airbrakeNotifierProvider;

            resume = new StateMachine<State, Trigger>(() => CurrentState, it => CurrentState = it);

            resume.Configure(State.None)
                .Permit(Trigger.GotoFilesDetected, State.FilesDetected);

            resume.Configure(State.FilesDetected)
                .Permit(Trigger.GotoFilesKnockedAndSplit, State.FilesKnockedAndSplit);

            resume.Configure(State.FilesKnockedAndSplit)
                .Permit(Trigger.GotoS3KeyObtained, State.S3KeyObtained);

            resume.Configure(State.S3KeyObtained)
                .Permit(Trigger.GotoSinglePartUploaded, State.SinglePartUploaded);

            // Reentry lets the upload step fire the same trigger again after each round while
            // parts remain unsent.
            resume.Configure(State.SinglePartUploaded)
                .PermitReentry(Trigger.GotoSinglePartUploaded)
                .Permit(Trigger.GotoJoinPartsCompleted, State.JoinPartsCompleted);

            resume.Configure(State.JoinPartsCompleted)
                .Permit(Trigger.GotoCleanedUp, State.CleanedUp);

            resume.Configure(State.CleanedUp);
        }

        private CancellationToken cancellation;

        public Proceeder Proceed(ProceederSource source)
            => source.BuildFrom(ProceedInner(source));

        private async Task ProceedInner(ProceederSource source)
        {
            try
            {
                // With the count at zero the first wait is 0^1.5 = 0 seconds.
                currentRetryCount = 0;
                cancellation = source.CancellationToken;

                while (true)
                {
                    try
                    {
                        if (cancellation.IsCancellationRequested)
                        {
                            throw new TaskCanceledException();
                        }

                        // Waits currentRetryCount^1.5 seconds and then raises the count; after one
                        // failure the next pass waits 1 s, after two about 2.83 s, after three
                        // about 5.2 s. A cancel during the wait throws TaskCanceledException,
                        // which is caught below.
                        await WaitForRetryPenalty(source);

                        switch (CurrentState)
                        {
                            case State.None:
                                {
                                    await DoDetectFiles();
                                    resume.Fire(Trigger.GotoFilesDetected);
                                }
                                break;
                            case State.FilesDetected:
                                {
                                    await DoKnockAndSplitFiles();
                                    resume.Fire(Trigger.GotoFilesKnockedAndSplit);
                                }
                                break;
                            case State.FilesKnockedAndSplit:
                                {
                                    await DoRequestS3Key();
                                    resume.Fire(Trigger.GotoS3KeyObtained);
                                }
                                break;
                            // No work here; the state only moves on to the upload rounds.
                            case State.S3KeyObtained:
                                {
                                    resume.Fire(Trigger.GotoSinglePartUploaded);
                                }
                                break;
                            case State.SinglePartUploaded:
                                {
                                    // If SplitFiles is empty, All is true and the job goes
                                    // straight to joining.
                                    if (SplitFiles.All(it => it.IsUploaded))
                                    {
                                        Reporter?.ReportUploadIsPostProcessing();
                                        await DoJoinParts();
                                        resume.Fire(Trigger.GotoJoinPartsCompleted);
                                    }
                                    else
                                    {
                                        await DoUploadSingleParts();
                                        resume.Fire(Trigger.GotoSinglePartUploaded);
                                    }
                                }
                                break;
                            case State.JoinPartsCompleted:
                                {
                                    await DoCleanup();
                                    resume.Fire(Trigger.GotoCleanedUp);
                                }
                                break;
                            case State.CleanedUp:
                                {
                                    Reporter?.ReportSuccess();
                                    return; // all is over
                                }
                            default:
                                log.Error($"未定義の State: {CurrentState}");
                                return;
                        }

                        // Reached only when a step and its trigger both succeeded, so the next
                        // step starts without delay.
                        currentRetryCount = 0;
                    }
                    catch (TaskCanceledException _)
                    {
                        // Reports with true and ends the job without touching CurrentState, so it
                        // can be resumed later.
                        Reporter?.ReportUserCancelled(true);
                        return;
                    }
                    catch (InvalidOperationException e)
                    {
                        // Terminal: thrown when no file is found, on a quota error, or when no
                        // parts remain to upload; Stateless also throws this type when Fire is
                        // called with a trigger the current state does not permit.
                        log.Error(e, "継続できないようなエラーが発生しました。");
                        Reporter?.ReportFailure(e);
                        SendReportToAirbrake(e);
                        return;
                    }
                    catch (Exception e)
                    {
                        // CurrentState is unchanged, so the loop retries the same step after the
                        // longer delay set by currentRetryCount.
                        log.Warn(e, "Proceed 実行エラーが発生しました。状態 {0} を再試行します。", CurrentState);
                        SendReportToAirbrake(e);
                    }
                }
            }
            finally
            {
                // Runs on every way out of the loop, including success, failure and cancellation.
                Reporter?.Close();
            }
        }

        /// <summary>
        /// Wraps the error and attaches a snapshot of the job in Data; the Lazy provider builds the
        /// notifier on first use.
        /// </summary>
        private async Task SendReportToAirbrake(Exception inner)
        {
            var ex = new ResumeUploadTemporaryFailureException(inner);
            ex.Data["session.currentState"] = CurrentState.ToString();
            ex.Data["session.sourceFile"] = SourceFile;
            ex.Data["session.parentId"] = ParentId;
            ex.Data["session.s3Key"] = S3Key;
            ex.Data["session.bytesSent"] = BytesSent.ToString();
            ex.Data["session.bytesTotal"] = BytesTotal.ToString();
            ex.Data["session.jobId"] = JobId.ToString();
            if (SplitFiles != null)
            {
                ex.Data["session.splitPartsCount"] = SplitFiles.Count.ToString();
                // Three done parts, one with three failures and one hashed part give "VVV3^".
                ex.Data["session.splitPartsProgress"] = string.Join("", SplitFiles.Select(it => it.GetProgressMark()));
            }

            await airbrakeNotifierProvider.Value.NotifyAsync(ex, null, Severity.Error);
        }

        private async Task DoRequestS3Key()
        {
            // Sends the chosen file's size and keeps the returned key in a serialized property, so
            // later rounds and a resumed job add parts to this same upload.
            S3Key = (await mivotoClient.BeginMultipartUpload(ParentId, LocalFiles[LocalFileIndex].FileSize, CancellationToken.None)).s3key;

            log.Info("S3KeyObtained: " + Convert.ToBase64String(Encoding.ASCII.GetBytes(S3Key)));
        }

        private int currentRetryCount;

        /// <summary>
        /// Backoff for the main loop; its count is reset by ProceedInner at the start and after
        /// every successful step.
        /// </summary>
        private async Task WaitForRetryPenalty(ProceederSource source)
        {
            await Task.Delay(TimeSpan.FromSeconds(Math.Pow(currentRetryCount, 1.5)), source.CancellationToken);
            currentRetryCount += 1;
        }

        /// <summary>
        /// Backoff per part: no delay for a part that never failed, then retry^1.5 seconds, e.g. 8
        /// s after four failures.
        /// </summary>
        private static async Task WaitForRetryPenalty(CancellationToken localCancel, int retry)
        {
            if (retry >= 1)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(retry, 1.5)), localCancel);
            }
        }

        /// <summary>
        /// Rebuilds LocalFiles from scratch: a file path gives one entry, a directory is walked,
        /// and a path that is neither leaves the list empty so the check below fails.
        /// </summary>
        private async Task DoDetectFiles()
        {
            LocalFiles.Clear();

            if (File.Exists(SourceFile))
            {
                LocalFiles.Add(new LocalFile
                {
                    FilePath = SourceFile,
                    RelativePath = Path.GetFileName(SourceFile),
                    IsDir = false,
                    FileSize = new FileInfo(SourceFile).Length,
                });
            }
            else if (Directory.Exists(SourceFile))
            {
                // The prefix is the folder's parent, so relative paths begin with the chosen
                // folder's own name: for a folder named photos, its file a.jpg becomes
                // photos\a.jpg.
                await WalkDir(SourceFile, Path.GetDirectoryName(SourceFile));
            }

            // The first non-directory entry becomes the file to upload.
            LocalFileIndex = LocalFiles.FindIndex(it => !it.IsDir);
            if (LocalFileIndex < 0)
            {
                throw new InvalidOperationException("アップロードするファイルが見つかりません: " + SourceFile);
            }
        }

        /// <summary>
        /// Depth-first: each directory is added before its contents, and at each level the
        /// subdirectories come before the files.
        /// </summary>
        private async Task WalkDir(string dir, string prefix)
        {
            var di = new DirectoryInfo(dir);
            foreach (var item in di.GetDirectories())
            {
                LocalFiles.Add(new LocalFile
                {
                    FilePath = item.FullName,
                    RelativePath = item.FullName.Substring(prefix.Length).TrimStart('\\'),
                    IsDir = true,
                });

                await WalkDir(item.FullName, prefix);
            }

            foreach (var item in di.GetFiles())
            {
                LocalFiles.Add(new LocalFile
                {
                    FilePath = item.FullName,
                    RelativePath = item.FullName.Substring(prefix.Length).TrimStart('\\'),
                    IsDir = false,
                    FileSize = item.Length,
                });
            }
        }

        private readonly MemoryCache folderPathCache = new MemoryCache("folderPathCache");

        private async Task PrepareParentDir(LocalFile localFile)
        {

        }

        /// <summary>
        /// Resets totals and parts first, so a retry after a failure here starts clean.
        /// </summary>
        private async Task DoKnockAndSplitFiles()
        {
            BytesTotal = 0;
            SplitFiles.Clear();

            using (var fs = File.OpenRead(nextFile))
            {
                try
                {
                    // Asks the server whether this name and size fit under the parent; a quota
                    // error becomes InvalidOperationException so the job stops rather than
                    // retrying.
                    await mivotoClient.GetItemsKnock(Path.GetFileName(nextFile), fs.Length, nextParentId, CancellationToken.None);
                }
                catch (ItemQuotaErrorException e)
                {
                    throw new InvalidOperationException("容量超過 (チーム容量 or プロジェクト容量超過) です。アップロードに失敗しました", e);
                }

                BytesTotal = fs.Length;

                // S3MultipartSizer gives the offset and length of each part; hashes and ETags stay
                // empty until upload.
                SplitFiles.AddRange(S3MultipartSizer.Compute(fs.Length).Select(it => new FilePart
                {
                    PartOffset = it.Offset,
                    PartLength = it.Length,
                }));
            }
        }

        int MaxUploadablePartsCountPerTask = 10000;
        private readonly int SimultaneousUploadCount = 4;

        /// <summary>
        /// Runs one round: sends the parts that have no ETag, keeping up to SimultaneousUploadCount
        /// in flight, and records failures rather than throwing them.
        /// </summary>
        private async Task DoUploadSingleParts()
        {
            // The original index is kept because the part number sent to the server comes from it.
            var localParts = SplitFiles
                .Select((it, index) => new { Part = it, Index = index })
                .Where(it => it.Part.IsUploaded == false)
                .ToArray();

            if (!localParts.Any())
            {
                throw new InvalidOperationException();
            }

            Reporter?.ReportProgress(CalcPercent(BytesSent, BytesTotal), BytesSent, BytesTotal, "転送準備中");

            var localTasks = new List<Task<FilePart>>();
            var partsOfTasks = new Dictionary<Task<FilePart>, FilePart>();
            var localProgressList = new SynchronizedCollection<BehaviorSubject<long>>();
            // The linked source passes job cancellation on to the part tasks, and lets the finally
            // below stop this round's tasks without cancelling the job.
            var localCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
            var localCancel = localCancelSource.Token;

            // Lazy: each MoveNext builds and starts one task, so the Take below decides how many
            // run at once.
            var enumerator = Enumerable.Range(0, localParts.Length).Select(index =>
            {
                var filePart = localParts[index].Part;
                var nextUploadIndex = localParts[index].Index;

                var progress = new BehaviorSubject<long>(0);
                localProgressList.Add(progress);
                var task = Task.Run(async () =>
                {
                    await WaitForRetryPenalty(localCancel, filePart.NumFailed);

                    Action<float> progressUpdate = ratio =>
                    {
                        var progressSent = (long)(filePart.PartLength * ratio);
                        progress.OnNext(progressSent);
                    };

                    using (var file = File.OpenRead(nextFile))
                    {
                        file.Position = filePart.PartOffset;

                        // The hash is computed once, kept in the serialized part, and reused on
                        // retries and after resuming.
                        if (filePart.MD5Hash == null)
                        {
                            using (var subFile = new SubReadStream(file, filePart.PartLength, localCancel))
                            {
                                filePart.MD5Hash = await Task.Run(() =>
                                {
                                    return Convert.ToBase64String(MD5.Create().ComputeHash(subFile));
                                });
                            }
                        }

                        // Hashing read through the part's range, so the stream is moved back
                        // before sending.
                        file.Position = filePart.PartOffset;

                        // Part numbers are 1-based, hence 1 + nextUploadIndex.
                        var preparedPut = await mivotoClient.PrepareOneOfMultipartUpload(ParentId, S3Key, 1 + nextUploadIndex, CancellationToken.None);

                        string etag;
                        using (var subFile = new SubReadStream(file, filePart.PartLength, localCancel))
                        {
                            etag = await mivotoClient.SendOneOfMultipartUpload(preparedPut.url, filePart.MD5Hash, subFile, progressUpdate, CancellationToken.None);
                        }

                        localCancel.ThrowIfCancellationRequested();

                        filePart.ETag = etag;

                        return filePart;
                    }
                });

                // Drops the part's progress subject on the captured synchronization context once
                // the task ends in any way.
                task.ContinueWith(_ =>
                {
                    localProgressList.Remove(progress);
                }, TaskScheduler.FromCurrentSynchronizationContext());

                partsOfTasks[task] = filePart;

                return task;
            }).GetEnumerator();

            try
            {
                while (true)
                {
                    // Tops up the running tasks: with four running and one just finished, three
                    // remain and Take(1) starts one more part.
                    localTasks.AddRange(enumerator.Take(Math.Max(0, SimultaneousUploadCount - localTasks.Count)));
                    if (!localTasks.Any())
                    {
                        break;
                    }

                    var until = new Subject<Unit>();

                    // Sums the latest progress of every running part and reports it on top of
                    // BytesSent; the subscription is rebuilt each pass because the set of subjects
                    // changes and is ended by until.
                    localProgressList.CombineLatest()
                        .ObserveOn(SynchronizationContext.Current)
                        .TakeUntil(until)
                        .Subscribe(list =>
                    {
                        var progressSentInFile = list.Sum();

                        Reporter?.ReportProgress(CalcPercent(BytesSent + progressSentInFile, BytesTotal), BytesSent + progressSentInFile, BytesTotal, "転送中");
                    });

                    var task = await Task.WhenAny(localTasks.ToArray());

                    until.OnCompleted();

                    localTasks.Remove(task);

                    // A finished part adds its length to BytesSent; a faulted one only raises
                    // NumFailed and keeps no ETag, so a later round retries it with a longer
                    // delay.
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            BytesSent += task.Result.PartLength;
                            break;
                        case TaskStatus.Faulted:
                            partsOfTasks[task].NumFailed += 1;
                            break;
                    }

                    if (localCancel.IsCancellationRequested)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Stops any part tasks still running once the round ends in any way.
                localCancelSource.Cancel();
            }
        }

        /// <summary>
        /// Divides by at least 1 so a zero total gives 0 rather than an error, and caps at 100: 750
        /// of 1000 gives 75.
        /// </summary>
        private static int CalcPercent(long x, long cx) => Math.Min(100, (int)((double)x * 100 / Math.Max(1, cx)));

        private async Task DoJoinParts()
        {
            // ETags in part order, matching part numbers 1, 2, 3 and so on.
            var etags = SplitFiles.Select(part => part.ETag).ToArray();

            // Completes the upload under the file's name in the target parent.
            await mivotoClient.FinishMultipartUpload(nextParentId, S3Key, etags, Path.GetFileName(nextFile), CancellationToken.None);

            log.Info("S3KeyVanished: " + Convert.ToBase64String(Encoding.ASCII.GetBytes(S3Key)));
        }

        private async Task DoCleanup()
        {
        }
    }
}

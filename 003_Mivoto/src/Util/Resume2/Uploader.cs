using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Libms2.Exceptions;
using Mivoto.Exceptions;
using Mivoto.Interfaces.Resume2;
using Mivoto.Util.Resume;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// Uploads one root, a file or a folder, into its server folder, in the steps of the v1
    /// ResumeUploadJob: the folders along each file's path are made, then per file the knock, the
    /// split into parts, the multipart begin, each part's MD5, prepare and send (a few parts at a
    /// time, each retried until sent), and the finish. Each step's result is saved through ISave,
    /// so that StartAsync on the same root, in this run or a later one, goes on from there.
    /// </summary>
    public class Uploader : IUploader2
    {
        private static readonly char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        private readonly IUploadWebApi webApi;
        private readonly ISave save;
        private readonly TaskObserver taskObserver;
        private readonly ParaWork paraWork;
        private readonly Lazy<AirbrakeNotifier> airbrakeNotifierProvider;
        private readonly Logger resumeUpload = LogManager.GetLogger("ResumeUpload");

        public Uploader(IUploadWebApi webApi, ISave save, TaskObserver taskObserver, ParaWork paraWork, Lazy<AirbrakeNotifier> airbrakeNotifierProvider)
        {
            this.webApi = webApi;
            this.save = save;
            this.taskObserver = taskObserver;
            this.paraWork = paraWork;
            this.airbrakeNotifierProvider = airbrakeNotifierProvider;
        }

        public async Task StartAsync(UpRoot upRoot, IProgressReporter progressReporter)
        {
            if (upRoot.Done)
                return;

            // The files are listed once and saved; later runs keep that list.
            if (upRoot.Files == null)
            {
                upRoot.Files = DetectFiles(upRoot.RootFilePath).ToArray();
                foreach (var upFile in upRoot.Files)
                {
                    save.SaveFile(upFile);
                }
                save.SaveRoot(upRoot);
            }

            // As in the Downloader, a file that failed in an earlier run is tried again.
            var upFilesToWork = upRoot.Files.Where(it => !it.Done).ToArray();
            upRoot.UploadStartingWith.OnNext(upFilesToWork);
            foreach (var upFile in upFilesToWork)
            {
                try
                {
                    await taskObserver.Observe(
                        taskState =>
                        {
                            upFile.TaskState.OnNext(taskState);
                            upRoot.FileChanged.OnNext(upFile);
                        },
                        UploadFileAsync(upRoot, upFile, progressReporter.UserCancel));
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    resumeUpload.Warn(exception, "UploadFileAsync でエラーが発生しました。");
                    SendReportToAirbrake(exception, upFile);
                    ++upFile.NumFailed;
                    save.SaveFile(upFile);
                    throw;
                }
            }

            upRoot.Done = true;
            save.SaveRoot(upRoot);
        }

        /// <summary>
        /// A file gives itself; a folder gives itself, then each subfolder with its contents, then
        /// its files. A path that is neither gives nothing.
        /// </summary>
        private static IEnumerable<UpFile> DetectFiles(string rootFilePath)
        {
            var prefix = Path.GetDirectoryName(rootFilePath) ?? "";
            string[] RelativePath(string path) => path.Substring(prefix.Length).Split(Separators, StringSplitOptions.RemoveEmptyEntries);

            if (File.Exists(rootFilePath))
            {
                return new[] { new UpFile { FilePath = rootFilePath, RelativePath = RelativePath(rootFilePath), FileSize = new FileInfo(rootFilePath).Length } };
            }

            IEnumerable<UpFile> WalkDir(DirectoryInfo dir) =>
                new[] { new UpFile { FilePath = dir.FullName, RelativePath = RelativePath(dir.FullName), IsDir = true } }
                    .Concat(dir.GetDirectories().SelectMany(WalkDir))
                    .Concat(dir.GetFiles().Select(file => new UpFile { FilePath = file.FullName, RelativePath = RelativePath(file.FullName), FileSize = file.Length }));

            return Directory.Exists(rootFilePath) ? WalkDir(new DirectoryInfo(rootFilePath)) : new UpFile[0];
        }

        private async Task UploadFileAsync(UpRoot upRoot, UpFile upFile, CancellationToken userCancel)
        {
            userCancel.ThrowIfCancellationRequested();
            var parentId = await CreatedFolders.MkdirsAsync(webApi, upRoot.CreatedFolders, upRoot.RootParentId, upFile.RelativePath, upFile.IsDir, userCancel);
            save.SaveRoot(upRoot);
            if (upFile.IsDir)
            {
                upFile.Done = true;
                save.SaveFile(upFile);
                return;
            }

            var name = Path.GetFileName(upFile.FilePath);
            if (upFile.S3Key == null)
            {
                try
                {
                    await webApi.GetItemsKnock(name, upFile.FileSize, parentId, userCancel);
                }
                catch (ItemQuotaErrorException e)
                {
                    throw new InvalidOperationException("容量超過 (チーム容量 or プロジェクト容量超過) です。アップロードに失敗しました", e);
                }

                // Part numbers start at 1, in file order.
                var parts = S3MultipartSizer.Compute(upFile.FileSize)
                    .Select((it, index) => new UpPart { PartNumber = index + 1, Offset = it.Offset, Length = it.Length })
                    .ToArray();
                var s3Key = (await webApi.BeginMultipartUpload(parentId, upFile.FileSize, userCancel)).s3key;
                foreach (var part in parts)
                {
                    save.SavePart(part);
                }
                upFile.Parts = parts;
                upFile.S3Key = s3Key;
                save.SaveFile(upFile);
            }

            var progress = new MultiLongProgress(sum => upFile.UploadProgress.OnNext(sum));
            foreach (var part in upFile.Parts.Where(it => it.ETag != null))
            {
                progress.GetReporterFor(part.PartNumber.ToString())(part.Length);
            }

            await paraWork.RunAsync(userCancel, upFile.Parts.Where(it => it.ETag == null).ToArray(), async part =>
            {
                var report = progress.GetReporterFor(part.PartNumber.ToString());
                using (var file = File.OpenRead(upFile.FilePath))
                {
                    // The hash is computed once and saved with the part.
                    if (part.MD5Hash == null)
                    {
                        file.Position = part.Offset;
                        using (var subFile = new SubReadStream(file, part.Length, userCancel))
                        {
                            part.MD5Hash = await Task.Run(() => Convert.ToBase64String(MD5.Create().ComputeHash(subFile)));
                        }
                        save.SavePart(part);
                    }

                    file.Position = part.Offset;
                    var preparedPut = await webApi.PrepareOneOfMultipartUpload(parentId, upFile.S3Key, part.PartNumber, userCancel);
                    string etag;
                    using (var subFile = new SubReadStream(file, part.Length, userCancel))
                    {
                        etag = await webApi.SendOneOfMultipartUpload(preparedPut.url, part.MD5Hash, subFile, ratio => report((long)(part.Length * ratio)), userCancel);
                    }

                    // A part that ends after the cancel is not marked as sent; it is sent again.
                    userCancel.ThrowIfCancellationRequested();
                    part.ETag = etag;
                    report(part.Length);
                    save.SavePart(part);
                }
            }, (part, exception) =>
            {
                resumeUpload.Warn(exception, "パート {0} の送信でエラーが発生しました。再試行します。", part.PartNumber);
                SendReportToAirbrake(exception, upFile);
            });
            // The parts stop early only on a cancel.
            userCancel.ThrowIfCancellationRequested();

            var item = await webApi.FinishMultipartUpload(parentId, upFile.S3Key, upFile.Parts.Select(it => it.ETag).ToArray(), name, userCancel);
            upFile.FileIdCreated.OnNext(item.id);
            upFile.Done = true;
            save.SaveFile(upFile);
        }

        private async Task SendReportToAirbrake(Exception inner, UpFile upFile)
        {
            var exception = new ResumeUploadTemporaryFailureException(inner);
            exception.Data["session.sourceFile"] = upFile.FilePath;
            exception.Data["session.s3Key"] = upFile.S3Key;
            exception.Data["session.bytesTotal"] = upFile.FileSize.ToString();
            if (upFile.Parts != null)
            {
                exception.Data["session.splitPartsCount"] = upFile.Parts.Length.ToString();
                exception.Data["session.splitPartsProgress"] = string.Join("", upFile.Parts.Select(it => it.ETag != null ? "V" : it.MD5Hash != null ? "^" : "-"));
            }
            await airbrakeNotifierProvider.Value.NotifyAsync(exception, null, Severity.Error);
        }

        public interface ISave
        {
            void SaveGround(UpGround upGround);

            void SaveRoot(UpRoot upRoot);

            void SaveFile(UpFile upFile);

            void SavePart(UpPart upPart);
        }
    }
}

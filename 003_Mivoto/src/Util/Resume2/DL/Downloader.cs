/*
 * Downloads a remote file or folder tree to a local path so that an interrupted run can resume.
 * StartAsync waits out a failure penalty and builds the file list once, using WalkNodes and ISave.
 * It then downloads each file not yet marked successful, in order, through DownloadFileAsync. That
 * method reuses a partial local file, checks a 1024-byte overlap against the server, appends the
 * rest and verifies a SHA-1 hash. State is saved at each step, and the first failing file stops
 * the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Mivoto.Exceptions;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume2;
using Mivoto.Interfaces.Resume2.DL;
using Mivoto.Util.Resume;
using Libms2.Model;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Mivoto.Util.Resume2.DL
{
	public class Downloader : IDownloader2
	{
		public Downloader(
			IDownloadWebApi2 webApi,
			IGetFileInfo2Api getFileInfo2,
			Downloader.ISave save,
			TaskObserver taskObserver,
			Lazy<AirbrakeNotifier> airbrakeNotifierProvider,
			Func<CancellationToken, IImmuablePenaltyTimer> penaltyTimerGenerator)
		{
			this.webApi = webApi;
			this.getFileInfo2 = getFileInfo2;
			this.save = save;
			this.taskObserver = taskObserver;
			this.airbrakeNotifierProvider = airbrakeNotifierProvider;
			this.penaltyTimerGenerator = penaltyTimerGenerator;
		}

		/// <summary>
		/// Returns at once when the root is Done, and Done is set only after every pending file in
		/// the run succeeds. The file list is built only while Files is null, so a resumed root
		/// reuses its saved list.
		/// </summary>
		public async Task StartAsync(DownRoot downRoot, IProgressReporter progressReporter)
		{
			if (downRoot.Done)
				return;

			// The penalty timer is bound to the user's cancel token and waits according to the
			// root's failure count.
			await penaltyTimerGenerator(progressReporter.UserCancel).WaitForNextBy(downRoot.NumFailed);

			if (downRoot.Files == null)
			{
				var files = new List<DownFile>();
				// The "." prefix makes top-level entries plain names through JoinPath.
				await WalkNodes(downRoot.RootParentId, ".", downRoot.TargetIsFolder, files);
				downRoot.Files = files.ToArray();
				// Every file entry is saved before the root that lists them.
				files.ForEach(downFile => save.SaveFile(downFile));
				save.SaveRoot(downRoot);
			}

			// Files that already succeeded are skipped here; files that failed before are tried
			// again within this list.
			var upFilesToWork = downRoot.Files.Where(it => !it.Success).ToArray();
			downRoot.DownloadStartingWith.OnNext(upFilesToWork);
			foreach (var upFile in upFilesToWork)
			{
				try
				{
					// Each task state change is pushed to the file and also reported through the
					// root's FileChanged.
					await taskObserver.Observe(
						taskState =>
						{
							upFile.TaskState.OnNext(taskState);
							downRoot.FileChanged.OnNext(upFile);
						},
						DownloadFileAsync(downRoot, upFile, progressReporter));
				}
				catch (OperationCanceledException)
				{
					// Cancellation propagates without being logged, reported or counted as a
					// failure.
					throw;
				}
				catch (Exception exception)
				{
					// After logging and reporting, the file's failure count rises and the error is
					// rethrown, so later files in this run are not tried and Done stays false.
					resumeDownload.Warn(exception, "DownloadFileAsync でエラーが発生しました。");
					SendReportToAirbrake(exception, upFile);
					++upFile.NumFailed;
					throw;
				}
			}

			downRoot.Done = true;
			save.SaveRoot(downRoot);
		}

		/// <summary>
		/// "." marks the root: (".", "a.txt") gives "a.txt", while ("docs", "a.txt") gives "docs" +
		/// separator + "a.txt".
		/// </summary>
		private static string JoinPath(string prefix, string name)
		{
			return prefix == "." ? name : prefix + Path.DirectorySeparatorChar + name;
		}

		/// <summary>
		/// Depth-first walk that appends files in visiting order. A file id adds one entry named
		/// after the file itself. A folder id adds its children with paths relative to that folder,
		/// recursing into subfolders, and the folder's own name is not part of the path. Entries
		/// that are neither files nor folders are skipped.
		/// </summary>
		private async Task WalkNodes(string folderOrFileId, string prefix, bool isFolder, List<DownFile> files)
		{
			Libms2.Model.Item item = await Task.Run(() => getFileInfo2.GetFileInfo2(isFolder, folderOrFileId));
			if (item.isFile())
			{
				Item item2 = item;
				var text = JoinPath(prefix, FileNameSanitizer.Cleanup(item2.name, "_"));
				files.Add(new DownFile
				{
					DownloadTo = text,
					ItemId = item2.id,
					FileSize = item2.size!.GetValueOrDefault()
				});
			}
			else
			{
				foreach (var item3 in item.item_collection?.entries!)
				{
					string text2 = JoinPath(prefix, FileNameSanitizer.Cleanup(item3.name, "_"));
					if (item3.isFolder())
					{
						await WalkNodes(item3.id, text2, true, files);
					}
					else if (item3.isFile())
					{
						files.Add(new DownFile
						{
							DownloadTo = text2,
							ItemId = item3.id,
							FileSize = item3.size!.GetValueOrDefault()
						});
					}
				}
			}
		}

		/// <summary>
		/// The notifier is created on first use, and the error is sent wrapped as a temporary
		/// failure.
		/// </summary>
		private async Task SendReportToAirbrake(Exception inner, DownFile downFile)
		{
			var exception = new ResumeDownloadTemporaryFailureException(inner);
			await airbrakeNotifierProvider.Value.NotifyAsync(exception);
		}

		/// <summary>
		/// Picks one name per directory and remembers it in mappedDirs. If the path already exists
		/// as a file or folder, a timestamped name is chosen the first time, and later files of the
		/// same root reuse that same choice.
		/// </summary>
		private string DirNotToOverwrite_GetConsistentUnique(Dictionary<string, string> mappedDirs, string dir)
		{
			string value;
			if (!mappedDirs.TryGetValue(dir, out value))
			{
				value = ((Directory.Exists(dir) || File.Exists(dir))
					? NameToNotOverwrite.AttachUniqueTimestamp(dir)
					: dir);
				mappedDirs[dir] = value;
			}
			return value;
		}

		private async Task DownloadFileAsync(DownRoot downRoot, DownFile downFile, IProgressReporter progressReporter)
		{
			progressReporter.UserCancel.ThrowIfCancellationRequested();
			downFile.Stage.OnNext(DownStage.Waiting);

			resumeDownload.Debug("DownloadFileAsync\nLocalFilePath={0}", downFile.DownloadTo);
			// For a folder root the target is LocalSavePath/cleaned DisplayName (made
			// unique)/relative path. For a single file it is LocalSavePath/DownloadTo.
			string createFolderUniquely = Path.Combine(
				downRoot.TargetIsFolder
					? DirNotToOverwrite_GetConsistentUnique(downRoot.CreatedFolders, Path.Combine(downRoot.LocalSavePath, FileNameSanitizer.Cleanup(downRoot.DisplayName, "_")))
					: downRoot.LocalSavePath, downFile.DownloadTo);

			// Once allocated, the path is kept, so a resumed attempt writes into the same partial
			// file. It is saved before any bytes are written.
			downFile.AllocatedDownloadTo = (downFile.AllocatedDownloadTo ?? NameToNotOverwrite.FromFile(createFolderUniquely));
			this.save.SaveRoot(downRoot);
			this.save.SaveFile(downFile);

			// フォルダをつくる
			Directory.CreateDirectory(Path.GetDirectoryName(downFile.AllocatedDownloadTo)!);

			try
			{
				// OpenOrCreate keeps existing bytes for resuming.
				using var fileStream = File.Open(downFile.AllocatedDownloadTo, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
				var works = new InstructionQueue<DownloadWork>();

				// A local file at or beyond the expected size is treated as inconsistent and
				// emptied. For example, FileSize 5000 with 5000 local bytes restarts from zero.
				if (downFile.FileSize <= fileStream.Length)
				{
					resumeDownload.Warn("ファイルサイズに不整合があるため、再ダウンロードします。\nItemId=" + downFile.ItemId +
					                    "\nLocalFilePath=" + downFile.AllocatedDownloadTo);
					await Task.Run(() => fileStream.SetLength(0L));
				}

				// Resuming needs 1024 bytes of overlap to compare, so shorter files restart.
				if (fileStream.Length < 1024L)
				{
					resumeDownload.Info("最初からダウンロードします。\nItemId=" + downFile.ItemId +
					                    "\nLocalFilePath=" + downFile.AllocatedDownloadTo);
					works.Add(new DownloadWork());
				}
				else
				{
					// For example, 10,000 local bytes give a request from 8,976, and the server's
					// first 1024 bytes are compared with local bytes 8,976 to 9,999.
					long pos = fileStream.Length - 1024L;
					resumeDownload.Info(
						$"途中からダウンロードします。\nItemId={downFile.ItemId}\nLocalFilePath={downFile.AllocatedDownloadTo}\nresumePos={pos}");
					works.Add(new DownloadWork
					{
						resumePos = pos,
						numLeadBytes = 1024
					});
				}

				// The queue can grow while it is iterated, since a mismatch adds a full-download
				// work.
				foreach (var work in works)
				{
					// The range is inclusive, from resumePos to FileSize - 1.
					using (var downloadItemResponse = await webApi.DownloadItemAsync(downFile.ItemId, work.resumePos, downFile.FileSize - 1L))
					{
						downFile.Stage.OnNext(DownStage.InTransfer);

						using (var webStream = downloadItemResponse.WebStream)
						{
							// A response starting at 0 is written from the file's start.
							if (downloadItemResponse.RangeFrom == 0L)
							{
								fileStream.Position = 0L;
							}
							else
							{
								if (downloadItemResponse.RangeFrom != work.resumePos)
								{
									throw new ArgumentException("ウェブストリームのダウンロード開始位置が不正です");
								}

								fileStream.Position = work.resumePos;
								// After both reads, both streams stand at the old end of the file,
								// so appending continues from there.
								byte[] webLeadingBytes = await ReadUtil.SurelyReadBytesAsync(webStream, work.numLeadBytes);
								byte[] bytes = await ReadUtil.SurelyReadBytesAsync(fileStream, work.numLeadBytes);
								if (BitConverter.ToString(webLeadingBytes) != BitConverter.ToString(bytes))
								{
									resumeDownload.Warn("ダウンロードファイルの終端付近で相違を発見したため、再ダウンロードします。\nItemId=" + downFile.ItemId + "\nLocalFilePath=" + downFile.AllocatedDownloadTo);
									works.Add(new DownloadWork());
									// Drops this response and moves on to the queued full
									// download.
									continue;
								}
							}

							// Cuts off anything past the write position; on a restart, position 0
							// empties the file.
							await Task.Run(() => fileStream.SetLength(fileStream.Position));
							int bufSize = new BufSizeComputer(downFile.FileSize - fileStream.Position).BufSize;
							var buf = new byte[bufSize];
							while (true)
							{
								int readCount = await ReadUtil.FilledReadBytesAsync(webStream, buf, buf.Length);
								if (readCount == 0)
								{
									break;
								}

								// Cancellation is checked once per chunk.
								progressReporter.UserCancel.ThrowIfCancellationRequested();
								await fileStream.WriteAsync(buf, 0, readCount);
								downFile.DownloadProgress.OnNext(fileStream.Position);
							}
						}
					}
				}

				downFile.Stage.OnNext(DownStage.VerifyHash);
				resumeDownload.Info("検証を開始します。\nItemId=" + downFile.ItemId + "\nLocalFilePath=" + downFile.AllocatedDownloadTo);

				string webHash = HexStrUtil.ToString(await webApi.Sha1HashAsync(downFile.ItemId));
				// Rewinds so the hash covers the whole file.
				fileStream.Position = 0;
				string localHash = HexStrUtil.ToString(await Task.Run(() => new SHA1Managed().ComputeHash(fileStream)));

				if (webHash != localHash)
				{
					var unmatchedException = new DownloadHashUnmatchedException(downFile.AllocatedDownloadTo, webHash, localHash);
					resumeDownload.Warn($"破損検知しました。詳細:\nLocalFilePath={unmatchedException.FilePath}\nLocalFileSize={fileStream.Length}\nLocalFileHash={unmatchedException.FileHash}\nWebHash={unmatchedException.WebHash}\nItemId={downFile.ItemId}");

					// The stream was opened without delete sharing and must be closed before
					// deletion. A failed delete is only logged, and the hash error is still
					// thrown.
					fileStream?.Dispose();
					try
					{
						File.Delete(downFile.AllocatedDownloadTo);
						resumeDownload.Info("破損ファイルを削除しました。\nLocalFilePath=" + unmatchedException.FilePath);
					}
					catch (Exception e)
					{
						resumeDownload.Warn(e, "破損ファイルの削除でエラーが発生しました。\nLocalFilePath=" + unmatchedException.FilePath);
					}
					throw unmatchedException;
				}

				resumeDownload.Debug($"検証の結果、破損は検知されませんでした。詳細:\nLocalFilePath={downFile.AllocatedDownloadTo}\nLocalFileSize={fileStream.Length}\nLocalFileHash={localHash}\nWebHash={webHash}\nItemId={downFile.ItemId}");
			}
			catch (WebException webException)
			{
				// A cancelled request becomes OperationCanceledException, which StartAsync
				// rethrows without counting a failure.
				if (webException.Status == WebExceptionStatus.RequestCanceled)
				{
					throw new OperationCanceledException(progressReporter.UserCancel);
				}
				throw;
			}

			// Success is recorded only after the hashes match.
			downFile.Success = true;
			this.save.SaveFile(downFile);
		}

		private readonly IDownloadWebApi2 webApi;
		private readonly IGetFileInfo2Api getFileInfo2;
		private readonly Downloader.ISave save;
		private readonly TaskObserver taskObserver;
		private readonly Lazy<AirbrakeNotifier> airbrakeNotifierProvider;
		private readonly Func<CancellationToken, IImmuablePenaltyTimer> penaltyTimerGenerator;
		private readonly Logger resumeDownload = LogManager.GetLogger("ResumeDownload");

		/// <summary>
		/// Discards every save, so a download keeps no persisted state.
		/// </summary>
		public class DummySave : Downloader.ISave
		{
			void Downloader.ISave.SaveFile(DownFile downFile)
			{
			}

			void Downloader.ISave.SaveGround(DownGround downGround)
			{
			}

			void Downloader.ISave.SaveRoot(DownRoot downRoot)
			{
			}
		}

		/// <summary>
		/// Defaults (0, 0) mean a download from the start with no overlap check.
		/// </summary>
		internal class DownloadWork
		{
			internal long resumePos;
			internal int numLeadBytes;
		}

		/// <summary>
		/// Persistence hooks. In this class, SaveRoot and SaveFile run after the list is built,
		/// after a path is allocated and on completion, and SaveGround is not called.
		/// </summary>
		public interface ISave
		{
			void SaveGround(DownGround downGround);

			void SaveRoot(DownRoot downRoot);

			void SaveFile(DownFile downFile);
		}
	}
}

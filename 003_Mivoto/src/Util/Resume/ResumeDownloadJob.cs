/*
 * Downloads one remote file or a whole folder tree to disk as a resumable job driven by a small
 * Stateless machine. ProceedInner lists the files under ItemId into downloadEntries, then fetches
 * them one by one, each resumed from the length already on disk with an HTTP range request, and
 * reports progress and outcome to the DownloadJob in Reporter. Other failures retry the same step
 * after a growing delay, while cancellation and InvalidOperationException end the run.
 * S3MultipartSizer splits a byte length into consecutive ranges.
 */
using Autofac.Features.AttributeFilters;
using com.syvidor.mivoto.LibMisc;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume;
using Mivoto.Properties;
using Libms2.Model;
using NLog;
using Stateless;
using Stateless.Graph;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using UIParts;
using System.Reactive.Disposables;

namespace Mivoto.Util.Resume {
	public class ResumeDownloadJob : IResumeJob {
		readonly StateMachine<State, Trigger> resume;
		readonly MivotoClient mivotoClient;

		[JsonIgnore]
		public DownloadJob Reporter { get; set; }

		[JsonProperty]
		public State CurrentState { get; set; }

		[JsonProperty]
		public string ItemId { get; set; }

		[JsonProperty]
		public string LocalSavePath { get; set; }

		[JsonProperty]
		public string DisplayName { get; set; }

		[JsonIgnore]
		public long BytesTotal { get { return currentDownloadLen; } }

		[JsonProperty]
		public bool TargetIsFolder { get; set; }

		[JsonProperty]
		public DirNotToOverwrite DirNotToOverwrite { get; set; } = new DirNotToOverwrite();

		private int currentRetryCount;
		private CancellationToken cancellation;

		private readonly NLog.ILogger log = LogManager.GetCurrentClassLogger();

		private readonly List<DownloadEntry> downloadEntries = new List<DownloadEntry>();
		/// <summary>
		/// Index of the next entry; currentDownloadLen is the byte total of the entries before it
		/// and maxDownloadLen the listed total.
		/// </summary>
		private int currentDownloadEntry;
		private long currentDownloadLen;
		private long maxDownloadLen;

		/// <summary>
		/// One file to fetch. downloadTo is relative to the download root and starts with ".";
		/// allocatedDownloadTo, once set, pins the local file so a retry of the same entry resumes
		/// it.
		/// </summary>
		internal class DownloadEntry {
			public string downloadTo;
			public string fileId;
			public long size;

			public string allocatedDownloadTo; // 取得時に allocation される
		}

		public enum State {
			None,
			FileListed,
			SingleFileDownloaded,
			CleanedUp,
		}

		public enum Trigger {
			GotoListFiles,
			GotoDownloadSingleFile,
			GotoCleanup,
		}

		public ResumeDownloadJob(MivotoClient mivotoClient) {
			this.mivotoClient = mivotoClient;

			// The machine keeps its state in CurrentState. Its path is None, FileListed, then
			// SingleFileDownloaded re-entered once per file, then CleanedUp; firing a trigger the
			// current state does not permit makes Stateless throw InvalidOperationException, which
			// ProceedInner treats as fatal.
			resume = new StateMachine<State, Trigger>(() => CurrentState, it => CurrentState = it);

			resume.Configure(State.None)
				.Permit(Trigger.GotoListFiles, State.FileListed);
			resume.Configure(State.FileListed)
				.Permit(Trigger.GotoDownloadSingleFile, State.SingleFileDownloaded);
			resume.Configure(State.SingleFileDownloaded)
				.PermitReentry(Trigger.GotoDownloadSingleFile)
				.Permit(Trigger.GotoCleanup, State.CleanedUp);
			resume.Configure(State.CleanedUp);
		}

		public Proceeder Proceed(ProceederSource source) {
			return source.BuildFrom(ProceedInner(source));
		}

		private async Task ProceedInner(ProceederSource source) {
			// Each run starts over from listing with a zero retry count, whatever CurrentState was
			// saved.
			currentRetryCount = 0;
			cancellation = source.CancellationToken;
			try {
				// await 起床時に CurrentState を見てはならない
				CurrentState = State.None;
				while (true) {
					try {
						while (true) {
							if (cancellation.IsCancellationRequested) {
								throw new TaskCanceledException();
							}
							await WaitForRetryPenalty(source);

							switch (CurrentState) {
								case State.None:
									await DoListFiles();
									resume.Fire(Trigger.GotoListFiles);
									break;
								case State.FileListed:
									resume.Fire(Trigger.GotoDownloadSingleFile);
									break;
								case State.SingleFileDownloaded:
									// With entries left, the next one is downloaded and the state
									// re-entered; once the index passes the last entry, or none
									// were listed, it moves to cleanup.
									if (currentDownloadEntry >= downloadEntries.Count) {
										resume.Fire(Trigger.GotoCleanup);
									} else {
										await DoDownloadSingleFile();
										resume.Fire(Trigger.GotoDownloadSingleFile);
									}
									break;
								case State.CleanedUp:
									Reporter?.ReportSuccess();
									return;
								default:
									log.Error($"未定義の State: {CurrentState}");
									return;
							}
							currentRetryCount = 0;
						}
					} catch (TaskCanceledException) {
						Reporter?.ReportUserCancelled(true);
						break;
					} catch (WebException webEx) {
						log.Warn(webEx, "ダウンロードでエラーが発生しました。");
						// NOTE 一時的なエラーなのでリトライしたほうがよい気がする。
					} catch (InvalidOperationException sex) {
						log.Error(sex, "継続できないようなエラーが発生しました。");
						Reporter?.ReportFailure(sex);
						break;
					} catch (Exception ex) {
						log.Warn(ex, "Proceed 実行エラーが発生しました。状態 {0} を再試行します。エラー: {1}", CurrentState, ex.Message);
						Reporter?.ReportTransientError(ex);
						// わからないエラーは何度か再試行してよい
					}
				}
			} finally {
				Reporter?.Close();
			}
		}

		/// <summary>
		/// Waits currentRetryCount^1.5 seconds, then counts the attempt: 0 s for a step's first
		/// try, then 1 s, about 2.83 s and 5.2 s for the following retries.
		/// </summary>
		async Task WaitForRetryPenalty(ProceederSource source) {
			await Task.Delay(TimeSpan.FromSeconds(Math.Pow(currentRetryCount, 1.5)), source.CancellationToken);
			currentRetryCount++;
		}

		static async Task WaitForRetryPenalty(CancellationToken localCancel, int retry) {
			if (retry >= 1) {
				await Task.Delay(TimeSpan.FromSeconds(Math.Pow(retry, 1.5)), localCancel);
			}
		}

		private async Task DoListFiles() {
			downloadEntries.Clear();
			currentDownloadEntry = 0;
			currentDownloadLen = 0;
			maxDownloadLen = 0;

			await WalkNodes(ItemId, ".", TargetIsFolder);
		}

		/// <summary>
		/// Depth-first: a file becomes one entry under prefix, and a folder adds its child files
		/// and recurses into subfolders with their sanitized names appended. Example: a folder
		/// holding a.txt and sub/b.txt yields ./a.txt and ./sub/b.txt. A missing size counts as 0.
		/// Expects Reporter to be set.
		/// </summary>
		private async Task WalkNodes(string folderOrFileId, string prefix, bool isFolder) {
			var item = await Task.Run(() => mivotoClient.GetFileInfo2(isFolder, folderOrFileId));
			if (item.isFile()) {
				var file = item;

				var downloadTo = $"{prefix}/{FileNameSanitizer.Cleanup(file.name, "_")}";

				downloadEntries.Add(new DownloadEntry { downloadTo = downloadTo, fileId = file.id, size = file.size.GetValueOrDefault() });
				maxDownloadLen += file.size.GetValueOrDefault();
			} else {
				foreach (var child in item.item_collection?.entries) {
					var downloadTo = $"{prefix}/{FileNameSanitizer.Cleanup(child.name, "_")}";
					if (child.isFolder()) {
						await WalkNodes(child.id, downloadTo, true);
					} else if (child.isFile()) {
						downloadEntries.Add(new DownloadEntry { downloadTo = downloadTo, fileId = child.id, size = child.size.GetValueOrDefault() });
						maxDownloadLen += child.size.GetValueOrDefault();
					}
				}
			}

			Reporter.FileSize = GoodNumber.Format(maxDownloadLen);
		}

		private async Task DoDownloadSingleFile() {
			// Math.Max(1, …) keeps an all-empty listing from dividing by zero, and the cap holds
			// Percent at 100.
			Reporter.ReportPrepare(Math.Min(100, (int)(currentDownloadLen * 100f / Math.Max(1, maxDownloadLen))), currentDownloadLen, maxDownloadLen);
			if (currentDownloadEntry >= downloadEntries.Count) {
				return;
			}
			var entry = downloadEntries[currentDownloadEntry];
			var tokenResponse = await mivotoClient.GetTokenAsync(entry.fileId);

			// A folder goes under the directory DirNotToOverwrite.GetConsistentUnique returns for
			// LocalSavePath plus the sanitized DisplayName, and DirNotToOverwrite is saved with
			// the job; a single file goes directly under LocalSavePath.
			var immediateTarget = Path.Combine(TargetIsFolder ? DirNotToOverwrite.GetConsistentUnique(Path.Combine(LocalSavePath, FileNameSanitizer.Cleanup(DisplayName, "_"))) : LocalSavePath, entry.downloadTo);

			// The path is chosen only on the first attempt for this entry, so a retry appends to
			// the partial file instead of picking a new timestamped name.
			entry.allocatedDownloadTo = entry.allocatedDownloadTo ?? NameToNotOverwrite.FromFile(immediateTarget);
			Directory.CreateDirectory(Path.GetDirectoryName(entry.allocatedDownloadTo));

			var currentSynchronizationContext = SynchronizationContext.Current;
			var publisher = new Subject<long>();
			// Progress is throttled to one report per 200 ms and delivered on the synchronization
			// context captured above; leaving the using stops further reports.
			using (publisher.Sample(TimeSpan.FromMilliseconds(200)).ObserveOn(currentSynchronizationContext).Subscribe(recentPosition => {
				Reporter.ReportProgress(Math.Min(100, (int)(recentPosition * 100f / Math.Max(1, maxDownloadLen))), recentPosition, maxDownloadLen);
			})) {
				using (var fileStream = File.Open(entry.allocatedDownloadTo, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read)) {
					// A file already at or past the expected size is cut to exactly that size and
					// counted done without a request; an empty remote file takes this branch too.
					if (fileStream.Length >= entry.size) {
						await Task.Run(() => fileStream.SetLength(entry.size)); // NOTE たまにファイルが壊れてる事象が確認されるため、穴があったらサイズを切り詰めて書きなおしてもらう。
					} else {
						fileStream.Position = fileStream.Length;
						var downloadRequest = (HttpWebRequest)WebRequest.Create(tokenResponse.url);
						// Example: 400 of 1000 bytes on disk requests bytes 400-999.
						downloadRequest.AddRange(fileStream.Position, entry.size - 1);
						try {
							using (var response = await downloadRequest.GetResponseAsync()) {
								var contentRangeResponse = new ContentRangeParser(response.Headers[HttpResponseHeader.ContentRange]);
								// Writing resumes where the server's Content-Range starts; without
								// a valid header the body is taken as the whole file and written
								// from offset 0.
								if (contentRangeResponse.Valid) {
									fileStream.Position = contentRangeResponse.From;
								} else {
									fileStream.Position = 0;
								}

								using (var webStream = response.GetResponseStream()) {
									byte[] buf = new byte[64 * 1024];
									while (true) {
										int ret = await webStream.ReadAsync(buf, 0, buf.Length);
										if (ret == 0)
											break;
										this.cancellation.ThrowIfCancellationRequested();

										publisher.OnNext(currentDownloadLen + fileStream.Position);

										await fileStream.WriteAsync(buf, 0, ret);
									}
								}
							}
						} catch (WebException waex) {
							// A cancelled request surfaces as OperationCanceledException for this
							// job's token; other web errors go on to ProceedInner's retry.
							if (waex.Status == WebExceptionStatus.RequestCanceled) {
								throw new OperationCanceledException(cancellation);
							} else {
								throw;
							}
						}
					}
				}
			}

			// Counts the entry by its listed size, not the bytes written.
			currentDownloadLen += entry.size;
			currentDownloadEntry++;
		}
	}

	/// <summary>
	/// Splits a length into consecutive ranges of 300 MiB, or of 5 GiB once the length reaches
	/// 10000 × 300 MiB, and ranks pairs by Offset, then Length.
	/// </summary>
	public class S3MultipartSizer {
		public class Pair : IComparable<Pair> {
			public long Offset { get; set; }
			public long Length { get; set; }

			public int CompareTo(Pair other) {
				var ret = Offset.CompareTo(other.Offset);
				if (ret == 0) {
					ret = Length.CompareTo(other.Length);
				}
				return ret;
			}
			public override bool Equals(object obj) {
				return CompareTo((Pair)obj) == 0;
			}
			public override int GetHashCode() {
				return ToString().GetHashCode();
			}
			public override string ToString() {
				return string.Format("{0}, {1}", Offset, Length);
			}
		}

		private const long SmallPart = 300L << 20; // 300MiB (大きくしすぎるとリトライの負荷が大きくなる)
		private const long LargePart = 5L << 30; // 5GiB
		private const long MaxPartCount = 10000; // 10000 パートまで

		public static IEnumerable<Pair> Compute(long length) {
			// Example: 700 MiB gives (0, 300 MiB), (300 MiB, 300 MiB) and (600 MiB, 100 MiB).
			var partSize = length >= 10000L * 300L * (1L << 20) ? LargePart : SmallPart;

			var counter = 0L;
			var index = 0;
			if (length == 0) {
				yield return new Pair { Offset = 0, Length = 0 };
				yield break;
			}
			while (counter < length) {
				// The 10000th range runs to the end of the length, so no more than MaxPartCount
				// ranges are produced.
				var nextPos = index + 1 == MaxPartCount ? length : Math.Min(length, counter + partSize);
				yield return new Pair { Offset = counter, Length = nextPos - counter };
				counter = nextPos;
				index++;
			}
		}
	}
}

/*
 * Shows the jobs in the download job manager's list as one status control each in the stacked
 * panel, and keeps the panel in step with the list's change events so that control index matches
 * list index. Each control's Tag holds its job, and GetViewItems reads the jobs back from there;
 * totals, the close prompt, cancel-all and the start timer all work from that view. On each timer
 * tick, at most one unfinished job is started, and only while the manager has no proceeders.
 * Subscriptions are added to the form's components, so they are disposed with the form.
 */
using Autofac.Features.AttributeFilters;
using com.syvidor.mivoto.LibMisc;
using Mivoto;
using Mivoto.Interfaces.Resume;
using Mivoto.Properties;
using Mivoto.Storm;
using Mivoto.Util;
using Mivoto.Util.Resume;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using UIParts;

namespace Mivoto.Storm
{
	public partial class StormMultiDownloadForm : Form
	{
		private readonly MivotoClient mivotoClient;
		private readonly OnBeforeUnload onBeforeDisconnect;
		private readonly FileThumbnailOf fileThumbnailOf;
		/// <summary>
		/// Factory called once for each job the timer starts, giving that job a fresh proceeder
		/// source.
		/// </summary>
		private readonly Func<ProceederSource> proceederSourceCreatorDown;
		private readonly DownloadJobManager downloadJobManager;

		private readonly NLog.ILogger log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Separate named logger so that transfer-speed lines can be routed apart from the class
		/// log.
		/// </summary>
		private readonly NLog.ILogger measureDownloadTime = LogManager.GetLogger("MeasureDownloadTime");

		public StormMultiDownloadForm(MivotoClient mivotoClient, StormUiAction stormUiAction, DownloadJobManager downloadJobManager, FileThumbnailOf fileThumbnailOf, [KeyFilter("download")] Func<ProceederSource> proceederSourceCreatorDown, [KeyFilter("onBeforeDisconnect")] OnBeforeUnload onBeforeDisconnect)
		{
			this.InitializeComponent();
			this.Icon = Resources.FormIco;
			this.mivotoClient = mivotoClient;
			this.onBeforeDisconnect = onBeforeDisconnect;
			this.fileThumbnailOf = fileThumbnailOf;
			this.proceederSourceCreatorDown = proceederSourceCreatorDown;
			this.downloadJobManager = downloadJobManager;

			// ジェクター本体から切断されたらすべてキャンセル
			components.Add(new DisposableComponentWrapper(Observable.FromEventPattern(h => mivotoClient.MivotoDisconn += h, h => mivotoClient.MivotoDisconn -= h).Subscribe(_ =>
			{
				CancelAll();
			})));

			// The callback returns null when nothing is pending; otherwise it returns one
			// formatted line per unfinished item's FileTitle, joined by newlines.
			onBeforeDisconnect.Register(() =>
			{
				var view = this.GetViewItems().Where(one => !one.Done).ToArray();
				var count = view.Count();
				var names = view.Select(item => item.FileTitle);

				if (0 < count)
				{
					return string.Join("\n", names
						.Select(uploadingFileName => LiteStringInterpolationFormatterRuby.RubyFormatter("『#{fileName}』 を転送中です。", new { fileName = uploadingFileName })));
				}
				else
				{
					return null;
				}
			});

			{
				var list = downloadJobManager.List;
				// This subscription only sees later changes, so the jobs already in the list are
				// added by the Reset replayed in Load.
				components.Add(new DisposableComponentWrapper(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h => list.CollectionChanged += h, h => list.CollectionChanged -= h).Subscribe(next =>
				{
					var args = next.EventArgs;
					this.ReflectList(args, list, dlTable, NewControl, Attach, Detach);
				})));
			}
		}

		/// <summary>
		/// Rebuilds or adjusts table children from a collection change; the first switch removes or
		/// moves controls and the second adds them, so that a Reset runs both: clear everything,
		/// then rebuild from list.
		/// </summary>
		private void ReflectList<T>(NotifyCollectionChangedEventArgs e, ObservableCollection<T> list, TopDownStackPanel table, Func<T, StormUploadStatusControl> NewControl, Action<T> Attach, Action<T> Detach)
		{
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Replace:
						{
							// Replacements are rejected, so the list may only add, remove, move or
							// reset.
							throw new NotSupportedException();
						}
					case NotifyCollectionChangedAction.Move:
						{
							var oldIndex = e.OldStartingIndex;
							var newIndex = e.NewStartingIndex;
							var count = e.NewItems.Count;
							// Moving forward, the next item slides into oldIndex, so oldIndex
							// stays put; e.g. old 0, new 2, count 1 moves child 0 to index 2.
							// Moving backward, both indexes advance per item.
							for (var i = 0; i < count; i++)
							{
								if (oldIndex < newIndex)
								{
									table.Controls.SetChildIndex(table.Controls[oldIndex], newIndex + count - 1);
								}
								else
								{
									table.Controls.SetChildIndex(table.Controls[oldIndex], newIndex);

									++oldIndex;
									++newIndex;
								}
							}
						}
						break;
					case NotifyCollectionChangedAction.Reset:
						foreach (var item in table.Controls.Cast<Control>().ToArray())
						{
							table.Controls.Remove(item);
							item.Dispose();
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						{
							var index = e.OldStartingIndex;
							foreach (var item in e.OldItems.Cast<T>())
							{
								var control = table.Controls[index] as StormUploadStatusControl;
								Detach(item);
								table.Controls.RemoveAt(index);
								control.Dispose();
							}
						}
						break;
				}

				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						{
							var first = e.NewStartingIndex;
							foreach (var item in e.NewItems.Cast<T>())
							{
								var control = NewControl(item);
								Attach(item);
								table.Controls.Add(control);
								// Add appends at the end, so the control is then moved to its list
								// position; e.g. items added at index 1 land at 1, 2, and so on.
								table.Controls.SetChildIndex(control, first);
								first++;
							}
						}
						break;
					case NotifyCollectionChangedAction.Reset:
						foreach (var item in list)
						{
							var control = NewControl(item);
							Attach(item);
							table.Controls.Add(control);
						}
						break;
				}
			}
		}

		private void Detach(DownloadJob job)
		{
			job.CurrentModeChanged -= Job_CurrentModeChanged;

			UpdateTotalProgress();
		}

		private void Attach(DownloadJob job)
		{
			job.CurrentModeChanged += Job_CurrentModeChanged;

			UpdateTotalProgress();
		}

		private void Job_CurrentModeChanged(object sender, EventArgs e)
		{
			UpdateTotalProgress();
		}

		/// <summary>
		/// Binds the control's display properties to the job; FilePosition and FileSize show the
		/// placeholder text when their value is null, and bindings never write back to the job.
		/// </summary>
		private StormUploadStatusControl NewControl(DownloadJob job)
		{
			var result = new StormUploadStatusControl
			{
				DataBindings =
				{
					{ "CurrentMode", job, "CurrentMode" },
					{ "Title", job, nameof(job.FileTitle) },
					{ "Percent", job, "Percent" },
					{ "FilePosition", job, nameof(job.FilePosition), false, DataSourceUpdateMode.Never, "準備中" },
					{ "FileSize", job, nameof(job.FileSize), false, DataSourceUpdateMode.Never, "準備中" },
					{ "ErrorDetail", job, "ErrorDetail" }
				},
			};
			result.DataBindings.Add(nameof(result.Icon), job, nameof(job.FileIcon), true).Format += (_, f) =>
			{
				if (f.Value is Image image)
				{
					f.Value = image;
				}

				// A null icon becomes a 1×1 bitmap, so the control always gets an image.
				if (f.Value == null)
				{
					f.Value = new Bitmap(1, 1);
				}
			};
			// GetViewItems and the context-menu handlers read the job back from this Tag.
			result.Tag = job;
			result.Dock = DockStyle.Top;
			result.ContextMenuStrip = this.menu;

			result.CancelClick += (_, __) =>
			{
				job.Cancel();
			};
			result.TrashClick += (_, __) =>
			{
				job.Cancel();
			};
			result.Disposed += (_, __) =>
			{
			};
			return result;
		}

		/// <summary>
		/// Order follows the panel's children, which ReflectList keeps matched to the list order.
		/// </summary>
		private IResumeCommonStatus[] GetViewItems()
		{
			return new Control[] { }.Concat(this.dlTable.Controls.Cast<Control>()).Select(x =>
			{
				return x.Tag;
			}).Cast<IResumeCommonStatus>().ToArray();
		}

		private bool AllDone()
		{
			return this.GetViewItems().All(item => item.Done);
		}

		private bool QueryCanClose()
		{
			// Also true for an empty view, so the user is only asked while some item is
			// unfinished.
			if (AllDone())
			{
				return true;
			}
			else
			{
				var result = MessageBox.Show(this, "転送をすべてキャンセルしますか", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				return result == DialogResult.Yes;
			}
		}

		private void StormMultiForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only user-initiated closes are confirmed; other close reasons go straight through.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = !QueryCanClose();
			}
		}

		private void StormMultiForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Every item is cancelled once the form is gone, whatever its state.
			foreach (var item in GetViewItems())
			{
				item.Cancel();
			}
		}

		private void StormMultiForm_Load(object sender, EventArgs e)
		{
			// ここの this に Attach や Detach が来るので初期化のタイミングまで保留していた。
			this.ReflectList(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), downloadJobManager.List, dlTable, NewControl, Attach, Detach);
		}

		private void UpdateTotalProgress()
		{
			IResumeCommonStatus[] view = this.GetViewItems();
			// An empty view counts as all done. E.g. 3 done, 1 failed shows 2/2 and the close
			// button; 5 items with 2 done shows 2/5 and cancel-all.
			if (view.All(one => one.Done))
			{
				var success = view.Count(one => one.Done && !one.Failed);
				this.totalStatus.Max = success;
				this.totalStatus.Current = success;
				this.cancelAllBtn.Hide();
				this.closeBtn.Show();
			}
			else
			{
				this.totalStatus.Max = view.Count();
				this.totalStatus.Current = view.Count(one => one.Done);
				this.closeBtn.Hide();
				this.cancelAllBtn.Show();
			}
		}

		internal void UserCancelledUploadFilesSelection()
		{
			// Closes only when no item is shown at the time of the call.
			if (!this.GetViewItems().Any())

			{
				// 選択がキャンセルされて表示するアイテムがこの時点で一つもなければフォームを閉じる。
				Close();
			}
		}

		private void CancelAll()
		{
			foreach (var item in this.GetViewItems())
			{
				item.Cancel();
			}
		}

		private void cancelMe_Click(object sender, EventArgs e)
		{
			// SourceControl is the status control the context menu was opened on.
			if ((this.menu?.SourceControl as StormUploadStatusControl) is StormUploadStatusControl r && r.Tag is DownloadJob uc)
			{
				uc.Cancel();
			}
		}

		private void timerUploadStarter_Tick(object sender, EventArgs e)
		{
			var strt = GetViewItems().OfType<DownloadJob>();

			// Starts a job only when some item is unfinished and no proceeder is running, so
			// downloads run one at a time.
			if (strt.Count(item => !item.Done) >= 1 && !downloadJobManager.Proceeders.Any())
			{
				this.downloadJobManager.ClearFinishedJobs();

				foreach (var item in strt.Where(item => !item.Done).Take(1))
				{
					item.Proceeder = item.Job.Proceed(this.proceederSourceCreatorDown());
					// Cancelling the job's token cancels the proceeder source of its running task.
					item.CancellationToken.Register(() => item.Proceeder.ProceederSource.Cancel());

					var timer = new Stopwatch();
					timer.Start();

					item.Proceeder.Task.ContinueWith(t =>
					{
						timer.Stop();
						var tx = item.Job;
						if (tx != null)
						{
							// Elapsed time is counted as at least one second; e.g. 10,485,760
							// bytes over 5,000 ms gives 10485760 / 5 / 1024 / 1024 = 2 MiB/sec.
							var speedMiBSec = tx.BytesTotal / Math.Max(1, timer.ElapsedMilliseconds / 1000.0) / 1024.0 / 1024;
							var status = t.IsFaulted ? "失敗" : "完了";
							// The seconds shown use integer division, so 5,900 ms logs as 5.
							measureDownloadTime.Info($"ファイル \"{tx.DisplayName}\" の ResumeDownload タスク単体 {status}: {tx.BytesTotal} バイト / {timer.ElapsedMilliseconds / 1000} 秒 … {speedMiBSec} MiB/sec");
						}
					});
				}
			}
		}

		private void cancelAllBtn_Click(object sender, EventArgs e)
		{
			// The prompt appears only while items are unfinished; cancel-all is skipped if the
			// user answers No.
			if (QueryCanClose())
			{
				CancelAll();
			}
		}

		private void closeBtn_Click(object sender, EventArgs e)
		{
			if (QueryCanClose())
			{
				CancelAll();

				Close();
			}
		}

		private void prioitizeMe_Click(object sender, EventArgs e)
		{
			if ((this.menu?.SourceControl as StormUploadStatusControl) is StormUploadStatusControl r && r.Tag is DownloadJob uc)
			{
				this.downloadJobManager.Prioritize(uc);
			}
		}
	}
}

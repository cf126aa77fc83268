/*
 * Shows a window listing the upload jobs held by an upload job manager, keeps one status row per
 * job in step with the manager's observable list, and starts queued uploads one at a time. The
 * constructor subscribes to list changes and to the client's disconnect event, and it registers a
 * check that runs before a disconnect. The Load handler then builds the first rows with a Reset
 * pass. ReflectList adds, moves and removes rows. Attach and Detach hook each job's mode change so
 * the total progress and the Cancel All and Close buttons are refreshed. Each row's Tag holds its
 * job, and that is how GetViewItems, cancellation and the timer reach the jobs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using UIParts;
using NLog;
using System.Reactive.Linq;
using com.syvidor.mivoto.LibMisc;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Drawing;
using Mivoto.Util;
using Mivoto.Util.Resume;
using Mivoto.Interfaces.Resume;
using Autofac.Features.AttributeFilters;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Mivoto.Properties;

namespace Mivoto.Storm
{
	public class StormMultiUploadForm : Form
	{
		private readonly NLog.ILogger log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// This separate named logger is used only for the throughput line written when a started
		/// upload task finishes.
		/// </summary>
		private readonly NLog.ILogger measureUploadTime = LogManager.GetLogger("MeasureUploadTime");

		private readonly MivotoClient mivotoClient;
		private readonly OnBeforeUnload onBeforeDisconnect;
		private readonly UpJobManager upJobManager;
		private readonly FileThumbnailOf fileThumbnailOf;
		/// <summary>
		/// This factory is keyed "upload". It is called once for each job the timer starts, so each
		/// started job gets a new proceeder source.
		/// </summary>
		private readonly Func<ProceederSource> proceederSourceCreatorUp;

		private IContainer components;
		private ContextMenuStrip menu;
		private ToolStripMenuItem cancelMe;
		private Timer timerUploadStarter;
		private TableLayoutPanel upper;
		private TotalCountProgressControl totalStatus;
		private Label label1;
		private TableLayoutPanel bottom;
		private Button cancelAllBtn;
		private Label label2;
		private TopDownStackPanel upTable;
		private Button closeBtn;
		private ToolStripMenuItem prioitizeMe;
		private ToolStripSeparator toolStripSeparator1;

		public StormMultiUploadForm(MivotoClient mivotoClient, StormUiAction stormUiAction, UpJobManager upJobManager, FileThumbnailOf fileThumbnailOf, [KeyFilter("upload")] Func<ProceederSource> proceederSourceCreatorUp, [KeyFilter("onBeforeDisconnect")] OnBeforeUnload onBeforeDisconnect)
		{
			InitializeComponent();

			Icon = Resources.FormIco;
			this.mivotoClient = mivotoClient;
			this.onBeforeDisconnect = onBeforeDisconnect;
			this.upJobManager = upJobManager;
			this.fileThumbnailOf = fileThumbnailOf;
			this.proceederSourceCreatorUp = proceederSourceCreatorUp;

			// 切断されたら転送をすべてキャンセルする
			components.Add(new DisposableComponentWrapper(Observable.FromEventPattern(h => mivotoClient.MivotoDisconn += h, h => mivotoClient.MivotoDisconn -= h).Subscribe(_ => this.CancelAll())));

			// The callback returns one line per unfinished row. It returns null when every row is
			// done or when there are no rows.
			onBeforeDisconnect.Register(() =>
			{
				// 未完了を発見したら確認のためのメッセージを返す (null じゃない)。
				var uncompleted = GetViewItems().Where(one => !one.Done).ToArray();
				int count = uncompleted.Count();
				IEnumerable<string> names = uncompleted.Select(item => item.FileTitle);
				return count > 0 ?
					string.Join("\n", names.Select(uploadingFileName => @"『#{fileName}』 を転送中です。".RubyFormatter(new { fileName = uploadingFileName })))
					: null;
			});

			{
				// The subscription goes into components so it is removed when the form is
				// disposed. Rows for jobs already in the list are built later by the Load handler,
				// not here.
				var list = this.upJobManager.List;
				this.components.Add(new DisposableComponentWrapper(
					Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
						h => ((INotifyCollectionChanged)list).CollectionChanged += h,
						h => ((INotifyCollectionChanged)list).CollectionChanged -= h)
					.Subscribe(next =>
					{
						this.ReflectList(next.EventArgs, list, upTable, NewControl, Attach, Detach);
					})));
			}
		}

		// List か Table 操作のみ
		void ReflectList<T>(NotifyCollectionChangedEventArgs e, ObservableCollection<T> list, TopDownStackPanel table, Func<T, StormUploadStatusControl> NewControl, Action<T> Attach, Action<T> Detach)
		{
			// remove と move は、残す内容と消す内容を前段の時点で分けるように書く。
			switch (e.Action)
			{
				// Replace is rejected outright, so the job list may change only by add, remove,
				// move or reset.
				case NotifyCollectionChangedAction.Replace:
					throw new NotSupportedException();
				case NotifyCollectionChangedAction.Move:
					{
						int fromIndex = e.OldStartingIndex;
						int toIndex = e.NewStartingIndex;
						int count = e.NewItems.Count;
						// A forward move puts the control at fromIndex after the target block on
						// each pass. A backward move places it at toIndex and then advances both
						// indices so the next item lands after it.
						for (int i = 0; i < count; i++)
						{
							if (fromIndex < toIndex)
							{
								table.Controls.SetChildIndex(table.Controls[fromIndex], toIndex + count - 1);
							}
							else
							{
								table.Controls.SetChildIndex(table.Controls[fromIndex], toIndex);
								fromIndex++;
								toIndex++;
							}
						}
					}
					break;
				// Reset disposes every existing row here. The second switch then rebuilds the rows
				// from the whole list.
				case NotifyCollectionChangedAction.Reset:
					{
						// 単に消す
						var oldControls = table.Controls.Cast<Control>().ToArray();
						foreach (var control in oldControls)
						{
							table.Controls.Remove(control);
							control.Dispose();
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					{
						// The index is not advanced, because RemoveAt shifts the later rows down,
						// so each old item sits at the same position in turn.
						int index = e.OldStartingIndex;
						foreach (T _ in e.OldItems.Cast<T>())
						{
							var control = table.Controls[index] as StormUploadStatusControl;
							Detach(_);
							table.Controls.RemoveAt(index);
							control.Dispose();
						}
					}
					break;
			}
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Reset:
					foreach (T _ in list)
					{
						var control = NewControl(_);
						Attach(_);
						table.Controls.Add(control);
					}
					break;
				case NotifyCollectionChangedAction.Add:
					{
						// The index advances for each item so an added block keeps its order. For
						// example, two items at NewStartingIndex 3 land at rows 3 and 4.
						int index = e.NewStartingIndex;
						foreach (T _ in e.NewItems.Cast<T>())
						{
							var control = NewControl(_);
							Attach(_);
							table.Controls.Add(control);
							table.Controls.SetChildIndex(control, index);
							index++;
						}
					}
					break;
			}
		}

		void Detach(UpJob job)
		{
			job.CurrentModeChanged -= this.Job_CurrentModeChanged;
			UpdateTotalProgress();
		}

		void Attach(UpJob job)
		{
			job.CurrentModeChanged += Job_CurrentModeChanged;
			UpdateTotalProgress();
		}

		void Job_CurrentModeChanged(object sender, EventArgs e)
		{
			UpdateTotalProgress();
		}

		/// <summary>
		/// FilePosition and FileSize show a placeholder text while the job's value is null. No
		/// binding writes back to the job.
		/// </summary>
		StormUploadStatusControl NewControl(UpJob job)
		{
			var control = new StormUploadStatusControl();
			control.DataBindings.Add("CurrentMode", job, "CurrentMode");
			control.DataBindings.Add("Title", job, "FileTitle");
			control.DataBindings.Add("Percent", job, "Percent");
			control.DataBindings.Add("FilePosition", job, "FilePosition", false, DataSourceUpdateMode.Never, "準備中");
			control.DataBindings.Add("FileSize", job, "FileSize", false, DataSourceUpdateMode.Never, "準備中");
			control.DataBindings.Add("ErrorDetail", job, "ErrorDetail");
			// The file title is turned into a thumbnail at the row's icon size. If the lookup
			// gives null, the icon becomes a 1×1 bitmap.
			control.DataBindings.Add("Icon", job, "FileTitle", true)
				.Format += (_, c) =>
				{
					if (c.Value is string name)
					{
						c.Value = fileThumbnailOf.ResolveAsImageSync(name, control.IconSize);
					}
					if (c.Value == null)
					{
						c.Value = new Bitmap(1, 1);
					}
				};
			// The Tag links the row back to its job. GetViewItems and both context menu handlers
			// rely on it.
			control.Tag = job;
			control.Dock = DockStyle.Top;
			control.ContextMenuStrip = menu;
			control.CancelClick += (_, __) => job.Cancel();
			control.TrashClick += (_, __) => job.Cancel();
			control.Disposed += (_, __) => { };
			return control;
		}

		/// <summary>
		/// Returns the Tag of every row in table order. The cast requires each row's Tag to
		/// implement IResumeCommonStatus.
		/// </summary>
		IResumeCommonStatus[] GetViewItems()
		{
			var viewItems =
				new Control[] { }
				.Concat(upTable.Controls.Cast<Control>())
				.Select(control => control.Tag)
				.Cast<IResumeCommonStatus>()
				.ToArray();
			return viewItems;
		}

		/// <summary>
		/// This is also true when there are no rows, since All on an empty sequence returns true.
		/// </summary>
		bool AllDone()
		{
			return GetViewItems().All(item => item.Done);
		}

		/// <summary>
		/// The window may close without a prompt when all rows are done. Otherwise a Yes/No warning
		/// decides.
		/// </summary>
		bool QueryCanClose()
		{
			return AllDone() || MessageBox.Show(this, "転送をすべてキャンセルしますか", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
		}

		void StormMultiForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only a close started by the user is confirmed; other close reasons pass straight
			// through.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = !QueryCanClose();
			}
		}

		void StormMultiForm_FormClosed(object sender, FormClosedEventArgs __)
		{
			// After the window closes, every listed job is cancelled, including jobs that are
			// already done.
			foreach (var view in GetViewItems())
			{
				view.Cancel();
			}
		}

		private void StormMultiForm_Load(object sender, EventArgs e)
		{
			// This synthetic Reset makes ReflectList build rows for the jobs already in the list
			// when the form loads.
			ReflectList(
				new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset),
				upJobManager.List,
				upTable, NewControl, Attach, Detach);
		}

		void UpdateTotalProgress()
		{
			var items = GetViewItems();
			// When every row is done, the gauge counts only successes: three done with one failed
			// shows 2 of 2, and Close replaces Cancel All. Otherwise it shows done over total, for
			// example 2 of 3.
			if (items.All(one => one.Done))
			{
				int count = items.Count(one => one.Done && !one.Failed);
				totalStatus.Max = count;
				totalStatus.Current = count;
				cancelAllBtn.Hide();
				closeBtn.Show();
			}
			else
			{
				totalStatus.Max = items.Count();
				totalStatus.Current = items.Count(one => one.Done);
				closeBtn.Hide();
				cancelAllBtn.Show();
			}
		}

		internal void UserCancelledUploadFilesSelection()
		{
			// ユーザーが (IE の) アップロードファイル選択をキャンセルしたことを通知される
			// ので、担当 Upload がなければ閉じてよい。
			if (GetViewItems().Any() == false)
			{
				this.Close();
			}
		}

		private void CancelAll()
		{
			foreach (var item in GetViewItems())
			{
				item.Cancel();
			}
		}

		private void cancelMe_Click(object sender, EventArgs e)
		{
			// Cancels the job of the row whose context menu was opened.
			if (menu?.SourceControl is StormUploadStatusControl item)
			{
				(item.Tag as UpJob)?.Cancel();
			}
		}

		/// <summary>
		/// The timer fires every 500 ms. It starts at most one waiting job, and only while the
		/// manager reports no running proceeder, so uploads run one after another.
		/// </summary>
		private void timerUploadStarter_Tick(object sender, EventArgs e)
		{
			var jobs = GetViewItems().OfType<UpJob>();

			if (jobs
				.Count(item => !item.Done) >= 1 // 進行中のがある
				&& !upJobManager.Proceeders.Any() // proceeder が動いていない
				)
			{
				upJobManager.ClearFinishedJobs();

				foreach (var item in
					jobs
					.Where(item => !item.Done) // 待っているものに
					.Take(1) // 一本
					)
				{
					item.Proceeder = item.Job.Proceed(proceederSourceCreatorUp());

					// Cancelling the job's token also cancels its proceeder source.
					item.CancellationToken.Register(() => item.Proceeder.ProceederSource.Cancel());

					// A job already in Canceled mode is cancelled again, and the tick returns
					// before any timing starts.
					if (item.CurrentMode == StormUploadStatusControl.Mode.Canceled)
					{
						item.Cancel();
						return;
					}

					var timer = new Stopwatch();
					timer.Start();
					item.Proceeder.Task.ContinueWith(t =>
					{
						timer.Stop();
						var job = item.Job;
						if (job != null)
						{
							// Computes MiB per second from total bytes over elapsed seconds, with
							// the time floored at one second. For example, 104857600 bytes in 50 s
							// gives 2, and any run under one second divides by 1.
							var mpbs = (job.BytesTotal / Math.Max(1, timer.ElapsedMilliseconds / 1000.0)) / 1024 / 1024;
							var status = t.IsFaulted ? "失敗" : "完了";
							this.measureUploadTime.Info($"ファイル \"{job.SourceFile}\" の ResumeUpload タスク単体 {status}: {job.BytesTotal} バイト / {timer.ElapsedMilliseconds / 1000} 秒 ({job.SplitFiles.Count:#,##0} 分割) … {mpbs} MiB/sec");
						}
					});
				}
			}
		}

		private void cancelAllBtn_Click(object sender, EventArgs e)
		{
			// Cancels every job after confirmation but leaves the window open.
			if (this.QueryCanClose())
			{
				CancelAll();
			}
		}

		private void closeBtn_Click(object sender, EventArgs e)
		{
			// The Close button is only shown once all rows are done, so QueryCanClose normally
			// returns without prompting.
			if (this.QueryCanClose())
			{
				CancelAll();
				Close();
			}
		}

		private void prioitizeMe_Click(object sender, EventArgs e)
		{
			// Moves the right-clicked row's job forward through the manager's Prioritize.
			if (menu?.SourceControl is StormUploadStatusControl item)
			{
				if (item.Tag is UpJob job)
				{
					upJobManager.Prioritize(job);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// components holds the event subscriptions, the timer and the menu, so disposing it
			// ends all of them.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The timer starts enabled here, and the Close button starts hidden until
		/// UpdateTotalProgress shows it.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.menu = new ContextMenuStrip(this.components);
			this.prioitizeMe = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.cancelMe = new ToolStripMenuItem();
			this.timerUploadStarter = new Timer(this.components);
			this.upper = new TableLayoutPanel();
			this.totalStatus = new TotalCountProgressControl();
			this.label1 = new Label();
			this.bottom = new TableLayoutPanel();
			this.cancelAllBtn = new Button();
			this.closeBtn = new Button();
			this.label2 = new Label();
			this.upTable = new TopDownStackPanel();
			this.menu.SuspendLayout();
			this.upper.SuspendLayout();
			this.bottom.SuspendLayout();
			this.SuspendLayout();

			// menu
			this.menu.Items.AddRange(new ToolStripItem[] { this.prioitizeMe, this.toolStripSeparator1, this.cancelMe });
			this.menu.Name = "menu";
			this.menu.Size = new Size(169, 54);

			// prioitizeMe
			this.prioitizeMe.Name = "prioitizeMe";
			this.prioitizeMe.Size = new Size(168, 22);
			this.prioitizeMe.Text = "この転送を優先する";
			this.prioitizeMe.Click += this.prioitizeMe_Click;

			// toolStripSeparator1
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(165, 6);

			// cancelMe
			this.cancelMe.Name = "cancelMe";
			this.cancelMe.Size = new Size(168, 22);
			this.cancelMe.Text = "転送をキャンセル";
			this.cancelMe.Click += this.cancelMe_Click;

			// timerUploadStarter
			this.timerUploadStarter.Enabled = true;
			this.timerUploadStarter.Interval = 500;
			this.timerUploadStarter.Tick += this.timerUploadStarter_Tick;

			// upper
			this.upper.AutoSize = true;
			this.upper.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.upper.ColumnCount = 1;
			this.upper.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.upper.Controls.Add(this.totalStatus, 0, 0);
			this.upper.Dock = DockStyle.Top;
			this.upper.Location = new Point(0, 0);
			this.upper.Name = "upper";
			this.upper.RowCount = 1;
			this.upper.RowStyles.Add(new RowStyle());
			this.upper.Size = new Size(402, 26);
			this.upper.TabIndex = 1;

			// totalStatus
			this.totalStatus.Anchor = AnchorStyles.Right;
			this.totalStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.totalStatus.Current = 0;
			this.totalStatus.Location = new Point(260, 3);
			this.totalStatus.Max = 1;
			this.totalStatus.MinimumSize = new Size(100, 20);
			this.totalStatus.Name = "totalStatus";
			this.totalStatus.Size = new Size(139, 20);
			this.totalStatus.TabIndex = 0;

			// label1
			this.label1.BorderStyle = BorderStyle.Fixed3D;
			this.label1.Dock = DockStyle.Top;
			this.label1.Location = new Point(0, 26);
			this.label1.MinimumSize = new Size(0, 2);
			this.label1.Name = "label1";
			this.label1.Size = new Size(402, 2);
			this.label1.TabIndex = 2;

			// bottom
			this.bottom.AutoSize = true;
			this.bottom.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.bottom.ColumnCount = 3;
			this.bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.bottom.ColumnStyles.Add(new ColumnStyle());
			this.bottom.ColumnStyles.Add(new ColumnStyle());
			this.bottom.Controls.Add(this.cancelAllBtn, 2, 0);
			this.bottom.Controls.Add(this.closeBtn, 1, 0);
			this.bottom.Dock = DockStyle.Bottom;
			this.bottom.Location = new Point(0, 369);
			this.bottom.Name = "bottom";
			this.bottom.RowCount = 1;
			this.bottom.RowStyles.Add(new RowStyle());
			this.bottom.Size = new Size(402, 34);
			this.bottom.TabIndex = 3;

			// cancelAllBtn
			this.cancelAllBtn.Anchor = AnchorStyles.Right;
			this.cancelAllBtn.AutoSize = true;
			this.cancelAllBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.cancelAllBtn.Location = new Point(305, 6);
			this.cancelAllBtn.Margin = new Padding(6);
			this.cancelAllBtn.Name = "cancelAllBtn";
			this.cancelAllBtn.Size = new Size(91, 22);
			this.cancelAllBtn.TabIndex = 0;
			this.cancelAllBtn.Text = "すべてキャンセル";
			this.cancelAllBtn.UseVisualStyleBackColor = true;
			this.cancelAllBtn.Click += this.cancelAllBtn_Click;

			// closeBtn
			this.closeBtn.Anchor = AnchorStyles.Right;
			this.closeBtn.AutoSize = true;
			this.closeBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.closeBtn.Location = new Point(218, 6);
			this.closeBtn.Margin = new Padding(6);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Padding = new Padding(15, 0, 15, 0);
			this.closeBtn.Size = new Size(75, 22);
			this.closeBtn.TabIndex = 0;
			this.closeBtn.Text = "閉じる";
			this.closeBtn.UseVisualStyleBackColor = true;
			this.closeBtn.Visible = false;
			this.closeBtn.Click += this.closeBtn_Click;

			// label2
			this.label2.BorderStyle = BorderStyle.Fixed3D;
			this.label2.Dock = DockStyle.Bottom;
			this.label2.Location = new Point(0, 367);
			this.label2.MinimumSize = new Size(0, 2);
			this.label2.Name = "label2";
			this.label2.Size = new Size(402, 2);
			this.label2.TabIndex = 4;

			// upTable
			this.upTable.AutoScroll = true;
			this.upTable.BackColor = SystemColors.ControlLightLight;
			this.upTable.Dock = DockStyle.Fill;
			this.upTable.Location = new Point(0, 28);
			this.upTable.Name = "upTable";
			this.upTable.Size = new Size(402, 339);
			this.upTable.TabIndex = 5;

			// StormMultiUploadForm
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(402, 403);
			this.Controls.Add(this.upTable);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.bottom);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.upper);
			this.Name = "StormMultiUploadForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Mivoto - アップロード一覧";
			this.FormClosing += this.StormMultiForm_FormClosing;
			this.FormClosed += this.StormMultiForm_FormClosed;
			this.Load += this.StormMultiForm_Load;
			this.menu.ResumeLayout(false);
			this.upper.ResumeLayout(false);
			this.bottom.ResumeLayout(false);
			this.bottom.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

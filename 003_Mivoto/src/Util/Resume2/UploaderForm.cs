/*
 * Shows a window that lists upload roots and uploads them one at a time. The root list arrives
 * through a BehaviorSubject<UpGround> subscription and through Queue. Each change goes to
 * LocalAdapter, which supplies one panel per root, and also refreshes the total counter and the
 * buttons. A 500 ms timer saves the ground whenever no upload task is active, then picks the first
 * root that is not done and starts it through IUploader2; TaskObserver feeds the upload's states
 * into that root's TaskState. A disconnect, closing the form, a row cancel or Cancel All trips the
 * current token source, and the root list is then trimmed or emptied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mivoto.Interfaces.Resume2;
using Mivoto.Util;
using Mivoto.Util.Resume2.UI;
using LibAdapterListBox;
using UIParts;
using Autofac.Features.AttributeFilters;
using NLog;

namespace Mivoto.Util.Resume2
{
    public class UploaderForm : Form
    {
        private class LocalProgressReporter : IProgressReporter
        {
            /// <summary>
            /// Gives the source's token to the uploader. A new reporter is made for each upload, so
            /// cancelling one source reaches only the upload that was handed it.
            /// </summary>
            public CancellationToken UserCancel => Source.Token;
            internal readonly CancellationTokenSource Source = new CancellationTokenSource();
        }

        private readonly MivotoClient mivotoClient;
        private readonly OnBeforeUnload onBeforeDisconnect;
        private readonly FileThumbnailOf fileThumbnailOf;
        private UpGround upGround;
        private readonly IUploader2 uploader;
        private readonly TaskObserver taskObserver;
        private readonly Func<FolderForm.Param, FolderForm> folderFormProvider;
        private readonly Uploader.ISave saveDb;
        private readonly LocalAdapter adapter;

        private readonly ILogger log = LogManager.GetCurrentClassLogger();
        private readonly ILogger measureUploadTime = LogManager.GetLogger("MeasureUploadTime");

        /// <summary>
        /// Replaced with a fresh reporter each time the timer starts an upload, so a cancellation
        /// from an earlier upload does not carry into the next one.
        /// </summary>
        private LocalProgressReporter progressReporter = new LocalProgressReporter();
        /// <summary>
        /// Null until the first upload starts; the timer treats null or completed as idle.
        /// </summary>
        private Task uploaderTask = null;

        /// <summary>
        /// The root being uploaded now; the row cancel callback acts only when its root is this
        /// same instance.
        /// </summary>
        private UpRoot targetUpRoot = null;

        private IContainer components;
        private ToolStripMenuItem cancelMe;
        private System.Windows.Forms.Timer timerUploadStarter;
        private TableLayoutPanel upper;
        private TotalCountProgressControl totalStatus;
        private Label label1;
        private TableLayoutPanel bottom;
        private Button cancelAllBtn;
        private Label label2;
        private Button closeBtn;
        private ToolStripMenuItem prioitizeMe;
        private AdapterListBox adapterList;

        public UploaderForm(MivotoClient mivotoClient, FileThumbnailOf fileThumbnailOf, [KeyFilter("onBeforeDisconnect")] OnBeforeUnload onBeforeDisconnect, BehaviorSubject<UpGround> upGroundPusher, IUploader2 uploader, TaskObserver taskObserver, Func<FolderForm.Param, FolderForm> folderFormProvider, Uploader.ISave saveDb)
        {
            this.InitializeComponent();
            this.Icon = Properties.Resources.FormIco;

            this.mivotoClient = mivotoClient;
            this.onBeforeDisconnect = onBeforeDisconnect;
            this.fileThumbnailOf = fileThumbnailOf;
            this.uploader = uploader;
            this.taskObserver = taskObserver;
            this.folderFormProvider = folderFormProvider;
            this.saveDb = saveDb;

            // The comparison is by reference, so a cancel request for any root other than the one
            // uploading is ignored.
            this.adapterList.Adapter = adapter = new LocalAdapter((UpRoot target) =>
            {
                if (target == this.targetUpRoot)
                {
                    TryCancelAsync(this.targetUpRoot);
                }
            }, folderFormProvider, fileThumbnailOf);
            // The subscriptions are wrapped as components, so disposing the form ends them. Each
            // pushed ground replaces the whole list and restarts the timer.
            this.components.Add(new DisposableComponentWrapper(upGroundPusher.Subscribe(it =>
            {
                this.upGround = it;
                this.RefreshList(this.upGround.Roots);
                timerUploadStarter.Start();
            })));

            this.components.Add(new DisposableComponentWrapper(Observable.FromEventPattern(
                h => mivotoClient.MivotoDisconn += h,
                h => mivotoClient.MivotoDisconn -= h).Subscribe(_ =>
                {
                    // A disconnect cancels the running upload, empties the list and stops the
                    // timer until the next ground is pushed.
                    this.progressReporter.Source.Cancel();
                    this.upGround = new UpGround { Roots = new UpRoot[] { } };
                    this.RefreshList(this.upGround.Roots);
                    timerUploadStarter.Stop();
                })));
        }

        /// <summary>
        /// Cancels the current upload, waits for its task to end, then removes the given root. The
        /// removal is in finally, so it runs even when the awaited task ends cancelled or faulted.
        /// </summary>
        private async Task TryCancelAsync(UpRoot targetUpRoot)
        {
            progressReporter.Source.Cancel();

            try
            {
                await uploaderTask;
            }
            finally
            {
                upGround.Roots = upGround.Roots.Except(new[] { targetUpRoot }).ToArray();
                RefreshList(upGround.Roots);
            }
        }

        /// <summary>
        /// Yields an empty sequence before the first ground arrives, so counts and All work without
        /// a null check.
        /// </summary>
        private IEnumerable<UpRoot> GetRoots() => upGround?.Roots ?? new UpRoot[] { };
        
        private void RefreshList(UpRoot[] next)
        {
            this.adapter.SetData(next);
            UpdateTotalProgress();
        }

        /// <summary>
        /// True for an empty list, so with no roots the form closes without asking.
        /// </summary>
        private bool AllDone() => this.GetRoots().All(item => item.Done);

        /// <summary>
        /// Asks whether to cancel all transfers. While any root is not done, only a Yes answer
        /// allows the close.
        /// </summary>
        private bool QueryCanClose() => AllDone() || MessageBox.Show(this, "転送をすべてキャンセルしますか", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes;


        private void StormMultiForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close started by the user asks; closes for other reasons go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = !this.QueryCanClose();
            }
        }

        private void StormMultiForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the form cancels any upload that is still running.
            this.progressReporter.Source.Cancel();
        }

        private void StormMultiForm_Load(object sender, EventArgs e)
        {
            this.RefreshList(GetRoots().ToArray());
        }

        /// <summary>
        /// When all roots are done, Max and Current both equal the count (3 done gives 3/3).
        /// Otherwise Current is the number done, so 5 roots with 2 done gives Max 5,
        /// Current 2.
        /// </summary>
        private void UpdateTotalProgress()
        {
            var roots = this.GetRoots();
            if (roots.All(one => one.Done))
            {
                var all = roots.Count(one => one.Done);
                
                this.totalStatus.Max = all;
                this.totalStatus.Current = all;

                // With everything done, only the close button shows; otherwise only Cancel All
                // shows.
                this.cancelAllBtn.Hide();
                this.closeBtn.Show();
            }
            else
            {
                this.totalStatus.Max = roots.Count();
                this.totalStatus.Current = roots.Count(one => one.Done);

                this.closeBtn.Hide();
                this.cancelAllBtn.Show();
            }
        }

        /// <summary>
        /// With no upload running, the list is cleared at once. Otherwise it waits for the
        /// cancelled task to finish first, and then clears the list whether the task ends normally
        /// or throws.
        /// </summary>
        private async Task CancelAll()
        {
            progressReporter.Source.Cancel();

            if (uploaderTask == null || uploaderTask.IsCompleted)
            {
                // upGround is still null if no ground has been pushed yet.
                if (upGround != null)
                {
                    this.RefreshList(this.upGround.Roots = new UpRoot[] { });
                }
            }
            else
            {
                try
                {
                    await uploaderTask;
                }
                finally
                {
                    this.RefreshList(this.upGround.Roots = new UpRoot[] { });
                }
            }
        }

        /// <summary>
        /// Runs every 500 ms. A new upload starts only when the previous task is null or completed,
        /// so at most one upload is active at a time.
        /// </summary>
        private void timerUploadStarter_Tick(object sender, EventArgs e)
        {
            if (this.upGround == null)
            {
                return;
            }
            
            if (uploaderTask == null || uploaderTask.IsCompleted)
            {
                // Roots upload in list order. For example, with [done, A, B], A starts now and B
                // starts on a later tick, once A's task has completed.
                var first = this.upGround.Roots.Where(it => !it.Done).ToArray();
                targetUpRoot = null;

                // The ground is saved on each idle tick, before the next root is chosen.
                saveDb.SaveGround(upGround);

                this.UpdateTotalProgress();
                
                if (first.Any())
                {
                    targetUpRoot = first.First();
                    // The state callback reads the targetUpRoot field each time a state arrives.
                    // That field is reassigned only on a tick after this task has completed.
                    uploaderTask = taskObserver.Observe(
                        taskState => targetUpRoot.TaskState.OnNext(taskState),
                        uploader.StartAsync(targetUpRoot, progressReporter = new LocalProgressReporter()));
                }
            }
        }

        /// <summary>
        /// Asks first only while some root is not done. The click returns before CancelAll has
        /// finished waiting for the upload.
        /// </summary>
        private void cancelAllBtn_Click(object sender, EventArgs e)
        {
            if (this.QueryCanClose())
            {
                this.CancelAll();
            }
        }

        /// <summary>
        /// The close button is made visible only when every root is done, and in that case
        /// QueryCanClose returns true without a prompt.
        /// </summary>
        private void closeBtn_Click(object sender, EventArgs e)
        {
            if (this.QueryCanClose())
            {
                this.CancelAll();
                this.Close();
            }
        }
        
        /// <summary>
        /// Feeds the AdapterListBox: Count and GetView describe rows from the array last given to
        /// SetData, and Invalidated asks the list box to redraw.
        /// </summary>
        class LocalAdapter : IAdapter
        {
            private readonly Action<UpRoot> cancel;
            private readonly Func<FolderForm.Param, FolderForm> folderFormProvider;
            private readonly FileThumbnailOf fileThumbnailOf;

            private UpRoot[] list = new UpRoot[] { };
            private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

            public LocalAdapter(Action<UpRoot> cancel, Func<FolderForm.Param, FolderForm> folderFormProvider, FileThumbnailOf fileThumbnailOf)
            {
                this.cancel = cancel;
                this.folderFormProvider = folderFormProvider;
                this.fileThumbnailOf = fileThumbnailOf;
            }

            public int Count => this.list.Length;
            public event EventHandler Changed;
            public event EventHandler Invalidated;

            public ViewSet GetView(int index, Size size)
            {
                // Skip(1).Take(1) ignores the first value each stream yields and reacts once to
                // the next. Amb keeps whichever stream fires first, and after a one-second delay
                // Invalidated is raised once. For example, a state change at t=0 posts Invalidated
                // at t=1s.
                var invalidates = new List<IObservable<string>>
                {
                    this.list[index].TaskState.Skip(1).Take(1).Select(_ => "TaskState"),
                    this.list[index].UploadStartingWith.Skip(1).Take(1).Select(_ => "UploadStartingWith"),
                    this.list[index].FileChanged.Skip(1).Take(1).Select(_ => "FileChanged"),
                };

                var uploadingFile = this.list[index]; // 非同期処理の待ち合わせ中にDataSetし直されると対象が変わってしまうのでキャプチャする. 

                // Captured here because the delayed callback runs on an Rx scheduler thread; Post
                // sends Invalidated back to this context.
                var ui = SynchronizationContext.Current;
                return UploaderPanel.Create(new ViewSet
                {
                    Dispose = invalidates.Amb().Take(1).Delay(TimeSpan.FromSeconds(1.0)).Subscribe(_ =>
                    {
                        ui.Post(b => this.Invalidated?.Invoke(this, EventArgs.Empty), null);
                    })
                }, this.list[index], () => 
                {
                    // The row's cancel button acts only while that root's state is Running.
                    if (uploadingFile.TaskState.Value is TaskStates.TRunning)
                    {
                        this.cancel?.Invoke(uploadingFile);
                    }
                }, size, () => 
                {
                    // The file list opens only for roots with two or more files; a null Files
                    // counts as fewer than two.
                    if (uploadingFile.Files?.Count() >= 2)
                    {
                        this.folderFormProvider(new FolderForm.Param { upFiles = uploadingFile.Files }).Show();
                    }
                }, (Bitmap)this.fileThumbnailOf.ResolveAsImageSync(uploadingFile.RootFilePath, 32));
            }

            /// <summary>
            /// Replaces the whole array and raises Invalidated so the list box redraws from it.
            /// </summary>
            internal void SetData(UpRoot[] next)
            {
                this.list = next;
                this.Invalidated?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void Queue(string[] fileList, string parentId)
        {
            // New roots get fresh GUIDs and the given parent id. Do saves each root as ToArray
            // enumerates it, and the whole ground is saved afterwards. Requires a ground to have
            // been pushed already, since upGround is dereferenced directly.
            var roots = this.upGround.Roots = this.upGround.Roots.Concat(fileList.Select(it => new UpRoot { RootId = Guid.NewGuid(), RootParentId = parentId, RootFilePath = it }).Do(it => this.saveDb.SaveRoot(it))).ToArray();
            this.saveDb.SaveGround(this.upGround);
            this.RefreshList(roots);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the timer and ends the subscriptions added in the
            // constructor.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the timer starts enabled at 500 ms, and the close button starts hidden
        /// until UpdateTotalProgress shows it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.prioitizeMe = new ToolStripMenuItem();
            this.timerUploadStarter = new System.Windows.Forms.Timer(this.components);
            this.upper = new TableLayoutPanel();
            this.totalStatus = new TotalCountProgressControl();
            this.label1 = new Label();
            this.bottom = new TableLayoutPanel();
            this.cancelAllBtn = new Button();
            this.closeBtn = new Button();
            this.label2 = new Label();
            this.adapterList = new AdapterListBox();
            this.upper.SuspendLayout();
            this.bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // prioitizeMe
            // 
            this.prioitizeMe.Name = "prioitizeMe";
            this.prioitizeMe.Size = new Size(32, 19);
            // 
            // timerUploadStarter
            // 
            this.timerUploadStarter.Enabled = true;
            this.timerUploadStarter.Interval = 500;
            this.timerUploadStarter.Tick += new EventHandler(this.timerUploadStarter_Tick);
            // 
            // upper
            // 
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
            // 
            // totalStatus
            // 
            this.totalStatus.Anchor = AnchorStyles.Right;
            this.totalStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.totalStatus.Current = 0;
            this.totalStatus.Location = new Point(260, 3);
            this.totalStatus.Max = 1;
            this.totalStatus.MinimumSize = new Size(100, 20);
            this.totalStatus.Name = "totalStatus";
            this.totalStatus.Size = new Size(139, 20);
            this.totalStatus.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(0, 26);
            this.label1.MinimumSize = new Size(0, 2);
            this.label1.Name = "label1";
            this.label1.Size = new Size(402, 2);
            this.label1.TabIndex = 2;
            // 
            // bottom
            // 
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
            // 
            // cancelAllBtn
            // 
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
            this.cancelAllBtn.Click += new EventHandler(this.cancelAllBtn_Click);
            // 
            // closeBtn
            // 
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
            this.closeBtn.Click += new EventHandler(this.closeBtn_Click);
            // 
            // label2
            // 
            this.label2.BorderStyle = BorderStyle.Fixed3D;
            this.label2.Dock = DockStyle.Bottom;
            this.label2.Location = new Point(0, 367);
            this.label2.MinimumSize = new Size(0, 2);
            this.label2.Name = "label2";
            this.label2.Size = new Size(402, 2);
            this.label2.TabIndex = 4;
            // 
            // adapterList
            // 
            this.adapterList.Adapter = null;
            this.adapterList.AutoScroll = true;
            this.adapterList.AutoScrollMinSize = new Size(1, 0);
            this.adapterList.BackColor = Color.White;
            this.adapterList.Dock = DockStyle.Fill;
            this.adapterList.ForeColor = Color.Black;
            this.adapterList.ItemHeight = 64;
            this.adapterList.Location = new Point(0, 28);
            this.adapterList.Name = "adapterList";
            this.adapterList.Size = new Size(402, 339);
            this.adapterList.TabIndex = 5;
            this.adapterList.Text = "adapterListBox1";
            // 
            // UploaderForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(402, 403);
            this.Controls.Add(this.adapterList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.bottom);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.upper);
            this.Name = "UploaderForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Mivoto - アップロード一覧";
            this.FormClosing += new FormClosingEventHandler(this.StormMultiForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.StormMultiForm_FormClosed);
            this.Load += new EventHandler(this.StormMultiForm_Load);
            this.upper.ResumeLayout(false);
            this.bottom.ResumeLayout(false);
            this.bottom.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

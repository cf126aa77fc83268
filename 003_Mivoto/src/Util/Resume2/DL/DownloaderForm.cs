/*
 * Runs the download queue and its list window, one root at a time. Each DownGround pushed from
 * outside replaces the state, refreshes the list and starts a 500 ms timer. On each tick, if no
 * download task is running, the timer saves the ground and starts the first root that is not Done.
 * It gives each start a fresh progress reporter, whose cancel source is the only stop signal.
 * Cancel, close and disconnect all trigger that source and then shrink or clear the root list.
 * Queue appends roots and persists them for later ticks.
 */
using Autofac.Features.AttributeFilters;
using Mivoto.Util.Resume2.DL.UI;
using LibAdapterListBox;
using LibMisc;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Mivoto.Util.Resume2.DL.DownFolderForm;

namespace Mivoto.Util.Resume2.DL
{
    public partial class DownloaderForm : Form
    {
        /// <summary>
        /// One instance per started download; cancelling its Source sets UserCancel only for the
        /// download that got this instance.
        /// </summary>
        class LocalProgressReporter : Interfaces.Resume2.IProgressReporter
        {
            public CancellationToken UserCancel => Source.Token;
            internal readonly CancellationTokenSource Source = new CancellationTokenSource();
        }

        private readonly NLog.ILogger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly NLog.ILogger measureDownloadTime = NLog.LogManager.GetLogger("MeasureDownloadTime");

        private readonly MivotoClient mivotoClient;
        private readonly OnBeforeUnload onBeforeDisconnect;
        private readonly FileThumbnailOf fileThumbnailOf;

        private DownGround downGround;
        private readonly Interfaces.Resume2.DL.IDownloader2 uploader;
        private readonly TaskObserver taskObserver;
        private readonly Func<DownFolderForm.Param, DownFolderForm> folderFormProvider;
        private readonly Downloader.ISave saveDb;

        private readonly LocalAdapter adapter;

        public DownloaderForm(MivotoClient mivotoClient
            , FileThumbnailOf fileThumbnailOf
            , [KeyFilter("onBeforeDisconnect")] OnBeforeUnload onBeforeDisconnect
            , BehaviorSubject<DownGround> downGroundPusher
            , Interfaces.Resume2.DL.IDownloader2 downloader
            , TaskObserver taskObserver
            , Func<DownFolderForm.Param, DownFolderForm> folderFormProvider
            , Downloader.ISave saveDb
        )
        {
            this.InitializeComponent();
            this.Icon = Properties.Resources.FormIco;

            this.mivotoClient = mivotoClient;
            this.onBeforeDisconnect = onBeforeDisconnect;
            this.fileThumbnailOf = fileThumbnailOf;
            this.uploader = downloader;
            this.taskObserver = taskObserver;
            this.folderFormProvider = folderFormProvider;
            this.saveDb = saveDb;

            // A row's cancel is acted on only when that row is the root now downloading; a queued
            // root that has not started is not removed this way.
            this.adapterList.Adapter = this.adapter = new LocalAdapter(target =>
            {
                if (target == targetDownRoot)
                    TryCancelAsync(targetDownRoot);
            }, folderFormProvider, fileThumbnailOf);
            // Wrapping the subscription in components ties it to the form's Dispose; this needs
            // components to exist, which InitializeComponent above ensures.
            components.Add(new DisposableComponentWrapper(downGroundPusher.Subscribe(it =>
            {
                this.downGround = it;
                RefreshList(this.downGround.Roots);
                this.timerUploadStarter.Start();
            })));

            // On disconnect the running download is cancelled, the list is emptied in memory only,
            // and the timer stops until the next pushed ground restarts it.
            components.Add(new DisposableComponentWrapper(Observable.FromEventPattern(h => mivotoClient.MivotoDisconn += h, h => mivotoClient.MivotoDisconn -= h)
                .Subscribe(_ =>
                {
                    this.progressReporter.Source.Cancel();

                    this.downGround = new DownGround()
                    {
                        Roots = new DownRoot[0],
                    };
                    RefreshList(this.downGround.Roots);
                    this.timerUploadStarter.Stop();
                })));
        }

        /// <summary>
        /// Replaced on every start, so Cancel here always reaches the most recent download only.
        /// </summary>
        private LocalProgressReporter progressReporter = new LocalProgressReporter();
        private Task downloaderTask = null;
        private DownRoot targetDownRoot;
        /// <summary>
        /// Cancels, waits for the download to end, then removes the current target in finally, so
        /// the row goes even if the await throws.
        /// </summary>
        private async Task TryCancelAsync(DownRoot targetUpRoot)
        {
            this.progressReporter.Source.Cancel();
            try
            {
                await downloaderTask;
            }
            finally
            {
                this.downGround.Roots = this.downGround.Roots.Except(new[] { targetDownRoot }).ToArray();
                RefreshList(this.downGround.Roots);
            }
        }


        /// <summary>
        /// Before the first push downGround is null, and the empty array lets the counters and the
        /// close checks work.
        /// </summary>
        private IEnumerable<DownRoot> GetRoots() => this.downGround?.Roots ?? new DownRoot[0];

        private void RefreshList(DownRoot[] next)
        {
            adapter.SetData(next);

            UpdateTotalProgress();
        }


        /// <summary>
        /// All on an empty list is true, so with nothing queued the form closes without a prompt.
        /// </summary>
        private bool AllDone()
        {
            return GetRoots().All(item => item.Done);
        }
        private bool QueryCanClose()
        {
            return AllDone() || MessageBox.Show(this, "転送をすべてキャンセルしますか", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// Only a close started by the user asks; other close reasons go ahead without asking.
        /// </summary>
        private void StormMultiForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = !QueryCanClose();
            }
        }

        /// <summary>
        /// Signals the running download to stop but does not wait for it.
        /// </summary>
        private void StormMultiForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.progressReporter.Source.Cancel();
        }

        private void StormMultiForm_Load(object sender, EventArgs e)
        {
            RefreshList(GetRoots().ToArray());
        }

        /// <summary>
        /// Example: 3 roots with 1 done gives Max 3, Current 1 and shows the cancel button. 2 of 2
        /// done gives 2/2 and shows close. An empty list gives 0/0 and also shows close.
        /// </summary>
        private void UpdateTotalProgress()
        {
            var all = GetRoots();

            if (all.All(one => one.Done))
            {
                var count = all.Count(one => one.Done);
                this.totalStatus.Max = count;
                this.totalStatus.Current = count;

                this.cancelAllBtn.Hide();
                this.closeBtn.Show();
            }
            else
            {
                this.totalStatus.Max = all.Count();
                this.totalStatus.Current = all.Count(one => one.Done);

                this.closeBtn.Hide();
                this.cancelAllBtn.Show();
            }
        }

        /// <summary>
        /// If nothing is running, the list is cleared at once. Otherwise the running task is
        /// awaited and the list cleared in finally. The next tick persists the empty ground through
        /// SaveGround.
        /// </summary>
        private async Task CancelAll()
        {
            this.progressReporter.Source.Cancel();

            if (downloaderTask == null || downloaderTask.IsCompleted)
            {
                if (this.downGround != null)
                {
                    RefreshList(this.downGround.Roots = new DownRoot[0]);
                }
            }
            else
            {
                try
                {
                    await downloaderTask;
                }
                finally
                {
                    RefreshList(this.downGround.Roots = new DownRoot[0]);
                }
            }
        }

        /// <summary>
        /// The WinForms timer ticks on the UI thread, so it shares fields with the click handlers
        /// without locking. A new download starts only after the previous task completes. If a root
        /// is still not Done after a failure, the next tick picks it again.
        /// </summary>
        private void timerUploadStarter_Tick(object sender, EventArgs e)
        {
            if (this.downGround == null) return;

            if (this.downloaderTask == null || this.downloaderTask.IsCompleted)
            {
                var roots = this.downGround.Roots.Where(it => it.Done == false).ToArray();
                this.targetDownRoot = null;
                this.saveDb.SaveGround(this.downGround);
                UpdateTotalProgress();

                if (roots.Any())
                {
                    this.targetDownRoot = roots.First();
                    // Argument order matters: the new reporter is assigned before StartAsync runs,
                    // so an earlier cancel cannot stop this download. Observe forwards each task
                    // state to the root's TaskState subject.
                    this.downloaderTask = TraceRoot(taskObserver.Observe(taskState =>
                    {
                        this.targetDownRoot.TaskState.OnNext(taskState);
                    }, uploader.StartAsync(this.targetDownRoot, progressReporter = new LocalProgressReporter())), this.targetDownRoot);
                }
            }
        }
        /// <summary>
        /// Any exception, cancellation included, is swallowed and counted in NumFailed. As a result
        /// downloaderTask never faults, and the awaits in cancel paths return normally.
        /// </summary>
        private async Task TraceRoot(Task task, DownRoot target)
        {
            try
            {
                await task;
            }
            catch { target.NumFailed++; }
        }

        /// <summary>
        /// CancelAll is not awaited; the list clears once the running download ends.
        /// </summary>
        private void cancelAllBtn_Click(object sender, EventArgs e)
        {
            if (QueryCanClose())
            {
                this.CancelAll();
            }
        }

        /// <summary>
        /// This button is visible only when every root is done, so QueryCanClose normally passes
        /// without a prompt.
        /// </summary>
        private void closeBtn_Click(object sender, EventArgs e)
        {
            if (QueryCanClose())
            {
                this.CancelAll();
                this.Close();
            }
        }

        /// <summary>
        /// Requires that a ground has been pushed, since downGround is dereferenced. Range(0, 1)
        /// yields exactly one root with a new Guid. Do saves it while ToArray enumerates, before
        /// the ground itself is saved. The timer starts it on a later tick.
        /// </summary>
        internal void Queue(string itemId, string displayName,  bool targetIsFolder, string localSavePath)
        {
            var nexts = this.downGround.Roots = this.downGround.Roots.Concat(Enumerable
                .Range(0, 1)
                .Select(_ => new DownRoot()
                {
                    RootId = Guid.NewGuid(),
                    RootParentId = itemId,
                    DisplayName = displayName,
                    TargetIsFolder = targetIsFolder,
                    LocalSavePath = localSavePath,
                })
                .Do(it => saveDb.SaveRoot(it))
                )
            .ToArray();

            this.saveDb.SaveGround(downGround);

            RefreshList(nexts);
        }

        #region LocalAdapter

        private class LocalAdapter : IAdapter
        {
            private DownRoot[] list = new DownRoot[0];
            private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

            private readonly Action<DownRoot> cancel;
            private readonly Func<DownFolderForm.Param, DownFolderForm> folderFormProvider;
            private readonly FileThumbnailOf fileThumbnailOf;

            public LocalAdapter(Action<DownRoot> cancel, Func<DownFolderForm.Param, DownFolderForm> folderFormProvider, FileThumbnailOf fileThumbnailOf)
            {
                this.cancel = cancel;
                this.folderFormProvider = folderFormProvider;
                this.fileThumbnailOf = fileThumbnailOf;
            }
            public int Count => list.Length;

            public event EventHandler Changed;
            public event EventHandler Invalidated;

            /// <summary>
            /// Rows pass the cancel action c, which acts only while the root's TaskState is
            /// TRunning. A non-folder root with files reuses the per-file view, with a thumbnail
            /// taken from the root's save path.
            /// </summary>
            public ViewSet GetView(int index, Size size)
            {
                var upRoot = list[index];
                Action c = () =>
                {
                    if (upRoot.TaskState.Value is TaskStates.TRunning)
                        cancel?.Invoke(upRoot);
                };
                
                if (upRoot.TargetIsFolder == false && upRoot.Files?.Any() == true)
                    return DownFolderForm.LocalAdapter.GetViewOf(upRoot.Files.First(), size, fileThumbnailOf.ResolveAsImageSync(list[index].LocalSavePath, 32), () => Invalidated?.Invoke(this, EventArgs.Empty), c);

                // Amb follows whichever source fires first. The 0.3 s timer ensures a redraw about
                // 0.6 s after the view is built even with no change. Example: a TaskState change
                // at 0.1 s wins, and after the extra 0.3 s delay the redraw comes at about 0.4 s.
                var ui = SynchronizationContext.Current;
                return DownloaderPanel.Create(
                    new ViewSet
                    {
                        Dispose = new[]
                        {
                            upRoot.TaskState.Skip(1).Take(1).Select(_ => nameof(DownRoot.TaskState)),
                            upRoot.DownloadStartingWith.Skip(1).Take(1).Select(_ => nameof(DownRoot.DownloadStartingWith)),
                            upRoot.FileChanged.Skip(1).Take(1).Select(_ => nameof(DownRoot.FileChanged)),
                            Observable.Return("Timer").Delay(TimeSpan.FromSeconds(0.3)),
                        }
                        .Amb()
                        .Take(1)
                        .Delay(TimeSpan.FromSeconds(0.3))
                        .Subscribe(_ =>
                        {
                            ui.Post(state => Invalidated?.Invoke(this, EventArgs.Empty), null);
                        })
                    }
                    , list[index], c, size, () =>
                    {
                        // A null Files gives a null comparison, which is false, so the folder
                        // window opens only for two or more files.
                        if (upRoot.Files?.Count() >= 2)
                            folderFormProvider(new DownFolderForm.Param { upFiles = upRoot.Files }).Show();
                    }
                    , this.fileThumbnailOf.ResolveAsImageSync(upRoot.LocalSavePath, 32)
                );
             }

            /// <summary>
            /// Replaces the whole array and raises Invalidated so the list box redraws with the new
            /// Count.
            /// </summary>
            internal void SetData(DownRoot[] next)
            {
                this.list = next;
                Invalidated?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}

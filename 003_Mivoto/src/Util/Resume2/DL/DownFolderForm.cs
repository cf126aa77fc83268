/*
 * Shows one download's files as a list and builds the row view for a single file, which the
 * download list form also reuses for a root that holds exactly one file. The form hands its
 * parameter's file array to its own list adapter. Each row is made by GetViewOf, which wires a
 * one-shot subscription: the first later change to a file's task state, progress or stage asks the
 * list to redraw. The subscription is stored as the view's Dispose, so it ends with the view.
 */
using LibAdapterListBox;
using LibMisc;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Forms;
using Mivoto.Properties;
using Mivoto.Util.Resume2.DL.UI;

namespace Mivoto.Util.Resume2.DL
{
    public partial class DownFolderForm : Form
    {
        private readonly FileThumbnailOf fileThumbnailOf;

        public DownFolderForm(DownFolderForm.Param param, FileThumbnailOf fileThumbnailOf)
        {
            this.InitializeComponent();
            // The adapter keeps its own references to the array and the thumbnail resolver, so the
            // form's field below is not what the rows read.
            this.adapterList.Adapter = new LocalAdapter(param.upFiles, fileThumbnailOf);

            this.fileThumbnailOf = fileThumbnailOf;
        }

        public class Param
        {
            public DownFile[] upFiles;
        }


        #region LocalAdapter

        internal class LocalAdapter : IAdapter
        {
            public LocalAdapter(DownFile[] upFiles, FileThumbnailOf fileThumbnailOf)
            {
                this.list = upFiles;
                this.fileThumbnailOf = fileThumbnailOf;
            }
            private DownFile[] list;
            private readonly FileThumbnailOf fileThumbnailOf;

            public int Count => list.Count();

            public event EventHandler Changed;
            public event EventHandler Invalidated;

            /// <summary>
            /// Merges three change streams. Skip(1) ignores each stream's first value, so only a
            /// later change counts. Materialize, Where OnNext and SelectMany pass values on but
            /// drop error and completion notices, so a failing progress or stage stream cannot end
            /// the merge. Take(1) makes the redraw happen at most once per view.
            /// </summary>
            internal static ViewSet GetViewOf(DownFile upRoot, Size size, Bitmap icon, Action invalidater, Action cancel)
            {
                var ui = SynchronizationContext.Current;
                return DownloaderPanel.Create(
                    new ViewSet()
                    {
                        Dispose = new[]
                        {
                            upRoot.TaskState.Skip(1).Take(1).Select(_ => Unit.Default),
                            upRoot.DownloadProgress.Skip(1).Take(1).Select(_ => Unit.Default)
                            .Materialize().Where(it => it.Kind == NotificationKind.OnNext).SelectMany(it => it.ToObservable()),
                            upRoot.Stage.Skip(1).Take(1).Select(_ => Unit.Default)
                            .Materialize().Where(it => it.Kind == NotificationKind.OnNext).SelectMany(it => it.ToObservable()),
                        }
                        .Merge()
                        .Take(1)
                        .Subscribe(_ =>
                        {
                            // The streams may fire off the UI thread, so the redraw is posted to
                            // the context captured when the view was built.
                            ui.Post(state => invalidater?.Invoke(), null);
                        })
                    }
                    , upRoot, cancel, size, null
                    , icon
                );
            }

            /// <summary>
            /// The thumbnail is resolved at size 32 from the file's DownloadTo path, synchronously
            /// for every row request. A null cancel action means these rows offer no cancel.
            /// </summary>
            public ViewSet GetView(int index, Size size)
            {
                return GetViewOf(list[index], size, fileThumbnailOf.ResolveAsImageSync(list[index].DownloadTo, 32), () => Invalidated?.Invoke(this, EventArgs.Empty), null);
            }
        }

        #endregion
    }
}

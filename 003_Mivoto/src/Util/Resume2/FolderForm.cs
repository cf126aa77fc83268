/*
 * Shows a window listing the given upload files, one row per UpFile built by UploaderPanel with a
 * 32-pixel thumbnail. LocalAdapter gives each row a subscription that raises Invalidated on the
 * captured UI context the first time that file's task state or progress changes, so the list can
 * redraw the row.
 */
using LibAdapterListBox;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Forms;
using Mivoto.Util.Resume2.UI;

namespace Mivoto.Util.Resume2
{
    public class FolderForm : Form
    {

        public class Param
        {
            public UpFile[] upFiles;
        }
        

        private System.ComponentModel.IContainer components;
        private AdapterListBox adapterList;
        private readonly FileThumbnailOf fileThumbnailOf;

        public FolderForm(Param param, FileThumbnailOf fileThumbnailOf)
        {
            InitializeComponent();

            adapterList.Adapter = new LocalAdapter(param.upFiles, fileThumbnailOf);
            
            this.fileThumbnailOf = fileThumbnailOf;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private class LocalAdapter : IAdapter
        {
            private UpFile[] list;
            private readonly FileThumbnailOf fileThumbnailOf;

            public LocalAdapter(UpFile[] upFiles, FileThumbnailOf fileThumbnailOf)
            {
                list = upFiles;
                this.fileThumbnailOf = fileThumbnailOf;
            }

            public int Count => list.Count();
            public event EventHandler Changed;
            public event EventHandler Invalidated;
            
            /// <summary>
            /// Skip(1).Take(1) keeps only the second value of each stream, and the merged Take(1)
            /// fires once on whichever comes first, so each view invalidates at most once and
            /// watching again needs a new GetView call.
            /// </summary>
            public ViewSet GetView(int index, Size size)
            {
                var observableCollection = new List<IObservable<Unit>>();
                observableCollection.Add(list[index].TaskState
                    .Skip(1)
                    .Take(1)
                    .Select(_ => Unit.Default));
                
                // Materialize and the OnNext filter drop the completion or error of the progress
                // stream, so only a progress value can trigger the redraw; the task-state stream
                // is merged as is.
                observableCollection.Add(list[index].UploadProgress
                        .Skip(1)
                        .Take(1)
                        .Select(_ => Unit.Default)
                        .Materialize()
                        .Where(it => it.Kind == NotificationKind.OnNext)
                        .SelectMany(it => it.ToObservable())
                    );

                var upFile = list[index];
                // The context is captured on the thread calling GetView, so the later Post raises
                // Invalidated there rather than on the thread that changed the file.
                var ui = SynchronizationContext.Current;
                // Disposing the returned ViewSet ends the subscription, so a row dropped before
                // any change raises nothing.
                return UploaderPanel.Create(
                    new ViewSet
                    {
                        Dispose =
                            observableCollection.Merge()
                                .Take(1)
                                .Subscribe(_ =>
                                {
                                    ui.Post(_0 => Invalidated?.Invoke(this, EventArgs.Empty), null);
                                })
                    }, upFile, null, size, null,
                    (Bitmap)fileThumbnailOf.ResolveAsImageSync(upFile.FilePath, 32));
            }
        }

        private void InitializeComponent()
        {
            this.adapterList = new LibAdapterListBox.AdapterListBox();
            this.SuspendLayout();
            // 
            // adapterList
            // 
            this.adapterList.Adapter = null;
            this.adapterList.AutoScroll = true;
            this.adapterList.AutoScrollMinSize = new System.Drawing.Size(1, 0);
            this.adapterList.BackColor = System.Drawing.Color.White;
            this.adapterList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.adapterList.ForeColor = System.Drawing.Color.Black;
            this.adapterList.ItemHeight = 64;
            this.adapterList.Location = new System.Drawing.Point(0, 0);
            this.adapterList.Name = "adapterList";
            this.adapterList.Size = new System.Drawing.Size(415, 535);
            this.adapterList.TabIndex = 6;
            // 
            // FolderForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(415, 535);
            this.Controls.Add(this.adapterList);
            this.Name = "FolderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mivoto - アップロード一覧";
            this.ResumeLayout(false);
        }
    }
}

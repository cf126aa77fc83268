/*
 * Makes one list row for an upload root or a single file. Create sums the sizes and progress,
 * StateText and Ratio turn them into the state text and the bar fill, and Build lays out the views
 * at fixed positions within the given size. DownloaderPanel reuses StateText, Ratio and Build for
 * its rows. The numbers and texts are captured in the paint closures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LibAdapterListBox;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2.UI
{
    /// <summary>
    /// The row of an upload list: icon, name, a progress bar and the state, with a cancel button
    /// when a cancel action is given. The name opens the root's files when openFolder is given.
    /// A row shows the values of when it was made; the lists make it again when they change.
    /// </summary>
    public static class UploaderPanel
    {
        public static ViewSet Create(ViewSet viewSet, UpRoot upRoot, Action cancel, Size size, Action openFolder, Bitmap icon)
        {
            // Folder entries are left out, so the totals and the failed count cover files only; a
            // root not yet listed shows 0 of 0.
            var files = (upRoot.Files ?? new UpFile[0]).Where(it => !it.IsDir).ToArray();
            var done = files.Sum(it => it.Done ? it.FileSize : it.UploadProgress.Value);
            var total = files.Sum(it => it.FileSize);
            return Build(viewSet, Path.GetFileName(upRoot.RootFilePath),
                StateText(upRoot.Done ? TaskStates.Success : upRoot.TaskState.Value, done, total, files.Count(it => it.NumFailed > 0)),
                Ratio(done, total, upRoot.Done), cancel, size, openFolder, icon);
        }

        public static ViewSet Create(ViewSet viewSet, UpFile upFile, Action cancel, Size size, Action openFolder, Bitmap icon)
        {
            var done = upFile.Done ? upFile.FileSize : upFile.UploadProgress.Value;
            return Build(viewSet, Path.GetFileName(upFile.FilePath),
                StateText(upFile.Done ? TaskStates.Success : upFile.TaskState.Value, done, upFile.FileSize, 0),
                Ratio(done, upFile.FileSize, upFile.Done), cancel, size, openFolder, icon);
        }

        /// <summary>
        /// "待機中", "12,345 / 67,890 バイト" while running, "完了", "中断しました" or the error; and how
        /// many files failed, if any did.
        /// </summary>
        internal static string StateText(ITaskState state, long done, long total, int numFailed)
        {
            string text;
            switch (state)
            {
                case TaskStates.TRunning _: text = $"{done:#,0} / {total:#,0} バイト"; break;
                case TaskStates.TSuccess _: text = "完了"; break;
                case TaskStates.TFailure failure:
                    // GetBaseException goes to the innermost cause, so a cancellation wrapped in
                    // an AggregateException still reads as 中断しました and not as an error.
                    var exception = failure.Exception.GetBaseException();
                    text = exception is OperationCanceledException ? "中断しました" : "エラー: " + exception.Message;
                    break;
                default: text = "待機中"; break;
            }
            // For example, 完了 with 2 failed files reads "完了 (2 件失敗)"; the single-file Create
            // methods pass 0, so their rows never show a count.
            return numFailed > 0 ? $"{text} ({numFailed} 件失敗)" : text;
        }

        /// <summary>
        /// The part of the bar to fill; nothing to send counts as all sent once done.
        /// </summary>
        internal static double Ratio(long done, long total, bool finished) => total <= 0 ? (finished ? 1.0 : 0.0) : Math.Min(1.0, (double)done / total);

        internal static ViewSet Build(ViewSet viewSet, string title, string state, double ratio, Action cancel, Size size, Action openFolder, Bitmap icon)
        {
            // The text column starts at x=48, after the 32-pixel icon and its margin. It leaves 44
            // pixels on the right for the cancel button, or an 8-pixel margin without one: a
            // 400-wide row gives 308 or 344.
            var textWidth = size.Width - 48 - (cancel == null ? 8 : 44);
            var views = new List<LiteView>
            {
                new LiteView
                {
                    // Centres the icon vertically: a 64-high row puts it at y=16.
                    Rectangle = new Rectangle(8, (size.Height - 32) / 2, 32, 32),
                    Paint = (_, e) => { if (icon != null) e.Graphics.DrawImage(icon, e.Bounds); },
                },
                new LiteView
                {
                    Rectangle = new Rectangle(48, 6, textWidth, 18),
                    Paint = (_, e) => TextRenderer.DrawText(e.Graphics, title, e.Font, e.Bounds,
                        openFolder == null ? e.ForeColor : SystemColors.HotTrack, TextFormatFlags.EndEllipsis),
                    MouseClick = (_, e) => openFolder?.Invoke(),
                },
                new LiteView
                {
                    Rectangle = new Rectangle(48, 28, textWidth, 10),
                    Paint = (_, e) =>
                    {
                        // Ratio never returns more than 1, so the fill stays inside the frame; the
                        // filled width is truncated toward zero.
                        e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds.X, e.Bounds.Y, (int)(e.Bounds.Width * ratio), e.Bounds.Height);
                        // The frame is drawn after the fill so it stays visible, and one pixel in
                        // from the right and bottom edges so it fits inside the bounds.
                        e.Graphics.DrawRectangle(SystemPens.ControlDark, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
                    },
                },
                new LiteView
                {
                    Rectangle = new Rectangle(48, 42, textWidth, 18),
                    Paint = (_, e) => TextRenderer.DrawText(e.Graphics, state, e.Font, e.Bounds, SystemColors.GrayText, TextFormatFlags.EndEllipsis),
                },
            };
            if (cancel != null)
            {
                views.Add(new LiteView
                {
                    Rectangle = new Rectangle(size.Width - 36, (size.Height - 24) / 2, 24, 24),
                    Paint = (_, e) =>
                    {
                        e.Graphics.DrawRectangle(SystemPens.ControlDark, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
                        TextRenderer.DrawText(e.Graphics, "×", e.Font, e.Bounds, e.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    },
                    MouseClick = (_, e) => cancel(),
                });
            }
            // The ViewSet passed in is filled and returned; no new one is made.
            viewSet.Views = views;
            return viewSet;
        }
    }
}

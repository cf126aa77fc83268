/*
 * Makes the list rows for a download root or a single downloaded file: it works out the byte
 * counts here, then uses UploaderPanel's StateText, Ratio and Build for the text, the bar and the
 * layout.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using LibAdapterListBox;
using Mivoto.Util.Resume2.UI;

namespace Mivoto.Util.Resume2.DL.UI
{
    /// <summary>
    /// The row of a download list, drawn as UploaderPanel draws an upload's.
    /// </summary>
    public static class DownloaderPanel
    {
        public static ViewSet Create(ViewSet viewSet, DownRoot downRoot, Action cancel, Size size, Action openFolder, Bitmap icon)
        {
            var files = downRoot.Files ?? new DownFile[0];
            // A finished file counts its full size even if DownloadProgress stopped short, and
            // others count the bytes written so far; with Files still null both sums are 0, so the
            // bar stays empty until Done fills it.
            var done = files.Sum(it => it.Success ? it.FileSize : it.DownloadProgress.Value);
            var total = files.Sum(it => it.FileSize);
            return UploaderPanel.Build(viewSet, downRoot.DisplayName,
                UploaderPanel.StateText(downRoot.Done ? TaskStates.Success : downRoot.TaskState.Value, done, total, files.Count(it => it.NumFailed > 0)),
                UploaderPanel.Ratio(done, total, downRoot.Done), cancel, size, openFolder, icon);
        }

        public static ViewSet Create(ViewSet viewSet, DownFile downFile, Action cancel, Size size, Action openFolder, Bitmap icon)
        {
            var done = downFile.Success ? downFile.FileSize : downFile.DownloadProgress.Value;
            var state = UploaderPanel.StateText(downFile.Success ? TaskStates.Success : downFile.TaskState.Value, done, downFile.FileSize, 0);
            // A running file in its VerifyHash stage shows 検証中 in place of the byte count.
            return UploaderPanel.Build(viewSet, Path.GetFileName(downFile.DownloadTo),
                downFile.TaskState.Value is TaskStates.TRunning && downFile.Stage.Value == DownStage.VerifyHash ? "検証中" : state,
                UploaderPanel.Ratio(done, downFile.FileSize, downFile.Success), cancel, size, openFolder, icon);
        }
    }
}

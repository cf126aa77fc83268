/*
 * Contract between a Storm download and its progress display: the download reports progress, the
 * file name and errors, checks for user cancellation by polling or by event, and can ask for a
 * download folder.
 */
using System;

namespace Mivoto.Interfaces {
    public interface IStormDownloadReporter {

        /// <summary> 進捗が不定であることを報告します。 </summary>
        void ReportProgressUndetermined();

        /// <summary>ローカルに展開するストレージ名が確定した時に呼んであげるといいんじゃないかな</summary>
        void UserIsDownloadingThisFile(string fileName);

        /// <summary>進捗表示のダイアログを閉じてください。</summary>
        void Terminate();

        /// <summary>
        /// Polling counterpart to the OnUserCancel event.
        /// </summary>
        bool HasUserCancelled();

        /// <summary>ストームLightのダウンロードが進むたびに呼ばれます。</summary>
        void ProgressChanged(int percent, long current, long max, string status);

        /// <summary>ユーザーキャンセル時に呼ばれます。</summary>
        event EventHandler OnUserCancel;

        /// <summary>ダウンロード結果をシェルエクステンション側でなんらかのダイアログにレポートさせます。</summary>
        void ReportErrorAndFinish(Exception ex);

        /// <summary>ダウンロード先のフォルダを選択させます。</summary>
        string SelectDownloadFolder();
    }
}

/*
 * Contract for showing a Storm upload to the user: the uploader names the file, reports progress
 * and post-processing, and has success, cancel, resume-failure and failure reports, while
 * cancellation is exposed as a flag, a token and an event.
 */
using System;
using System.Threading;
using Mivoto.Interfaces.Resume;

namespace Mivoto.Interfaces {
    public interface IStormTransferReporter : IDisposable {

        bool CancellationPending { get; }

        CancellationToken CancellationToken { get; }
        /// <summary>
        /// Wait handle handed to the uploader; which side signals it is left to the implementation.
        /// </summary>
        EventWaitHandle WaitUploadUntil { get; }

        /// <summary>
        /// 転送キャンセル
        /// </summary>
        void Cancel();

        /// <summary> Storm転送状態をシェルエクステンション側でダイアログに表示させます </summary>
        void UserIsUploadingThisFile(string displayName, long? fileSize, string uploadFilePath);
        void ReportSuccess();
        void ReportUserCancelled(bool notify = true);

        void ReportResumeFailed();

        void ReportFailure(Exception ex);
        void ReportUploadIsPostProcessing();
        /// <summary>
        /// プログレスを報告する
        /// </summary>
        /// <param name="percent">進捗率</param>
        /// <param name="current">現在のバイト数</param>
        /// <param name="max">総取得バイト</param>
        /// <param name="message">ステータス(簡略)</param>
        void ReportProgress(int percent, long current, long max, string message);

        event EventHandler OnUserCancel;
        void SetJob(IResumeJob job);
    }
}

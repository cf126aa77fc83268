/*
 * Exception that carries only an action mark string; the base Exception gets no message.
 */
using System;

namespace Mivoto.Exceptions {

    /// <summary> 『Storm転送の巻き戻しを検知した』エラー </summary>
    public class StormTransferResumeFailureException : Exception {
        public StormTransferResumeFailureException(string actionMark) {
            this.actionMark = actionMark;
        }

        public string actionMark { get; }
    }
}

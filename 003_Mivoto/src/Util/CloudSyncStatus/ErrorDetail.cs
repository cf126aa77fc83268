using System;
using System.Collections.Generic;

namespace Mivoto.Util.CloudSyncStatus
{
    /// <summary>
    /// One row of the error list: the item, what was being done, what went wrong and what to do.
    /// Exception is the full text, kept for the CSV export.
    /// </summary>
    public class ErrorDetail
    {
        public string FileName { get; set; }
        public string Action { get; set; }
        public string ErrorSummary { get; set; }
        public string Resolution { get; set; }
        public string Exception { get; set; }

        /// <summary>
        /// The remedies offered for this error, or null when there are none.
        /// </summary>
        public IEnumerable<AntiConflictAction> AntiConflictActions { get; set; }
    }

    /// <summary>
    /// A remedy for a conflict: ImmediateAction runs when it is chosen, AntiConflictAtSync is handed
    /// to the full sync that follows.
    /// </summary>
    public class AntiConflictAction
    {
        public string Message { get; set; }
        public Action ImmediateAction { get; set; }
        public Action AntiConflictAtSync { get; set; }
    }
}

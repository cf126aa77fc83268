using System;

namespace Mivoto.Util.CloudSync
{
    /// <summary>
    /// One line of the sync log that the status window lists; Exception, when set, is shown on a
    /// double click.
    /// </summary>
    public class SynchronizeLog
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }
}

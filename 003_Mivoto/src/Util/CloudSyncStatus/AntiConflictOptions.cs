using System;

namespace Mivoto.Util.CloudSyncStatus
{
    /// <summary>
    /// The remedies chosen in the error list, for the full sync they trigger.
    /// </summary>
    public class AntiConflictOptions
    {
        public Action[] AntiConflictAtSyncs { get; set; }
    }
}

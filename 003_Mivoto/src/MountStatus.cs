/*
 * Two states of a mount: finished, or still in progress.
 */
using System.Runtime.CompilerServices;

namespace Mivoto {
    public enum MountStatus {
#pragma warning disable CS1591
        Done,
        Inprogress
#pragma warning restore CS1591
    }
}

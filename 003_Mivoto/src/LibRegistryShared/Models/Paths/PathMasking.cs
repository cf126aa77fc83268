using System;

namespace LibRegistryShared.Models.Paths
{
    /// <summary>
    /// Which items under a path prefix a PathModel's features apply to: items added into it,
    /// modified or deleted in it; Recursive takes in every level below, not only the next one.
    /// </summary>
    [Flags]
    public enum PathMasking
    {
        ChildAdd = 1,
        ChildModify = 2,
        ChildDelete = 4,
        Recursive = 8,
    }
}

using System;

namespace Mivoto.Util.MivotoSync
{
    /// <summary>
    /// One tenant's sync root, kept in the cloud sync LiteDB (Tenant is the id, "host:login"): the
    /// root is RelativeRootDir (e.g. "MivotoSync2") under SyncRootDir, and NamespaceCLSID names its
    /// folder in Explorer.
    /// </summary>
    public class MivotoSyncConfig
    {
        public string Tenant { get; set; }
        public string SyncRootDir { get; set; }
        public string RelativeRootDir { get; set; }
        public Guid NamespaceCLSID { get; set; }
    }
}

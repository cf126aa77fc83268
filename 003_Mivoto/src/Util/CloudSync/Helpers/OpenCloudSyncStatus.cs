namespace Mivoto.Util.CloudSync.Helpers
{
    /// <summary>
    /// Asks to show the cloud sync status window. Sent through the Subject that the module registers.
    /// </summary>
    public class OpenCloudSyncStatus
    {
    }
}

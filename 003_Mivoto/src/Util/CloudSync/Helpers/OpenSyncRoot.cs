namespace Mivoto.Util.CloudSync.Helpers
{
    /// <summary>
    /// Asks to open the sync root in Explorer. Sent through the Subject that the module registers.
    /// </summary>
    public class OpenSyncRoot
    {
    }
}

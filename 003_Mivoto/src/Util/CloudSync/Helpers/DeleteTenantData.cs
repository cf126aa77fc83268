namespace Mivoto.Util.CloudSync.Helpers
{
    /// <summary>
    /// Asks to delete what is kept locally for a sync tenant. Sent through the Subject that the module registers.
    /// </summary>
    public class DeleteTenantData
    {
    }
}

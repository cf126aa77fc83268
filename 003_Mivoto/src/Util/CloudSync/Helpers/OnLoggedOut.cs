namespace Mivoto.Util.CloudSync.Helpers
{
    /// <summary>
    /// Tells that the user logged out. Sent through the Subject that the module registers.
    /// </summary>
    public class OnLoggedOut
    {
    }
}

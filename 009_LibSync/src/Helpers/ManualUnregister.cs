using Vanara.PInvoke;

namespace LibSync.Helpers
{
    /// <summary>
    /// Unregisters a sync root by its folder, without a connected engine.
    /// </summary>
    public class ManualUnregister
    {
        public void UnregisterManually(string rootDir)
        {
            CldApi.CfUnregisterSyncRoot(rootDir).ThrowIfFailed();
        }
    }
}

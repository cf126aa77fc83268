/*
 * Callback invoked with a tenant and a root when a configuration is detected.
 */
namespace Mivoto.Util.CloudSync.Helpers
{
    public delegate void ConfigDetectedDelegate(string tenant, string root);
}

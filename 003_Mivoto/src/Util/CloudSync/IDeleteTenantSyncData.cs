/*
 * Removes the stored sync data that belongs to one tenant.
 */
namespace Mivoto.Util.CloudSync
{
    public interface IDeleteTenantSyncData
    {
        void DeleteTenantSyncData(string tenant);
    }
}

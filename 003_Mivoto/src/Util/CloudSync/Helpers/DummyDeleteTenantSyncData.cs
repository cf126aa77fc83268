namespace Mivoto.Util.CloudSync.Helpers
{
    /// <summary>
    /// The sync engine keeps no data per tenant besides its config and its sync root, which the
    /// callers remove themselves, so there is nothing more to delete.
    /// </summary>
    public class DummyDeleteTenantSyncData : IDeleteTenantSyncData
    {
        public void DeleteTenantSyncData(string tenant)
        {
        }
    }
}

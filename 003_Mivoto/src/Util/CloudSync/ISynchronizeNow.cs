/*
 * Triggers a re-registration, a cache reset, or a full sync, the last taking optional
 * anti-conflict options.
 */
using Mivoto.Util.CloudSyncStatus;
namespace Mivoto.Util.CloudSync
{
    public interface ISynchronizeNow
    {
        void TriggerReregister();

        void TriggerCacheReset();

        void TriggerFullSync(AntiConflictOptions antiConflictOptions = null);
    }
}

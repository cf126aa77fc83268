/*
 * Ends sync with the service: every tenant's config is removed and its content cleared, then the
 * saved sync settings are reset.
 */
using Mivoto.Usecases.CloudSync;
using Mivoto.Util.CloudSync;
using Mivoto.Usecases;
using Mivoto.Properties;

namespace Mivoto.Usecases
{
    /// <summary>
    /// サービスとの同期を解除する
    /// </summary>
    public class UnlinkMivotoSyncUsecase
    {
        private readonly RemoveTenantContentsUsecase _removeTenantContentsUsecase;
        private readonly ManageMivotoSyncConfigUsecase _manageMivotoSyncConfigUsecase;
        public UnlinkMivotoSyncUsecase
            (
                ManageMivotoSyncConfigUsecase manageMivotoSyncConfigUsecase,
                RemoveTenantContentsUsecase removeTenantContentsUsecase
            )
        {
            _removeTenantContentsUsecase = removeTenantContentsUsecase;
            _manageMivotoSyncConfigUsecase = manageMivotoSyncConfigUsecase;
        }

        /// <summary>
        /// サービスとの同期を解除する
        /// </summary>
        public void Unlink()
        {
            // RemoveTenantContents is passed as the callback for each removed config, so each
            // tenant's root is unregistered and its placeholders deleted.
            _manageMivotoSyncConfigUsecase.RemoveConfigsExceptFor(
                ManageMivotoSyncConfigUsecase.RemoveAllTenants,
                _removeTenantContentsUsecase.RemoveTenantContents);
            // The settings are cleared and saved only after the removal loop returns; the stored
            // user hash is reset along with the sync flag.
            Settings.Default.LastSyncUserHash = null;
            Settings.Default.UseMivotoSync = false;
            Settings.Default.Save();
        }
    }
}

/*
 * Tears down one tenant's sync on this machine. It deletes the tenant's stored sync data,
 * unregisters the sync root whose folder matches the given root, then walks that folder deleting
 * offline placeholder files and any folders left empty. Failures while unregistering or walking
 * are logged as warnings and the method carries on, but an error from deleting the sync data is
 * not caught here.
 */
using System;
using NLog;
using System.IO;
using LibSync.Helpers;
using Vanara.PInvoke;
using Mivoto.Util.CloudSync;
using Mivoto.Util.CloudSync.Helpers;

namespace Mivoto.Usecases.CloudSync
{
    /// <summary>
    /// クラウド同期のファイル・フォルダ群中の中身を削除する
    /// </summary>
    public class RemoveTenantContentsUsecase
    {
        private readonly ComparePathUsecase _comparePathUsecase;
        private readonly Lazy<IDeleteTenantSyncData> _deleteTenantSyncData;
        private readonly Logger _tenantRemovalLogger = LogManager.GetLogger("JM-3034");
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        public RemoveTenantContentsUsecase(Lazy<IDeleteTenantSyncData> deleteTenantSyncData, ComparePathUsecase comparePathUsecase)
        {
            _comparePathUsecase = comparePathUsecase;
            _deleteTenantSyncData = deleteTenantSyncData;
        }

        /// <summary>
        /// クラウド同期のファイル・フォルダ群中の中身を削除する
        /// </summary>
        public void RemoveTenantContents(string tenant, string root)
        {
            _tenantRemovalLogger.Info("ログアウト済みの同期テナント {0} を削除します", tenant);
            _deleteTenantSyncData.Value.DeleteTenantSyncData(tenant);

            // パスが一致する同期ルートの登録を解除する
            try
            {
                // A Compare result of 0 marks a detected sync root whose user root is the same
                // path as root.
                new RemoveSyncRoots().RemoveCloudShellIntegrationIf(detected => _comparePathUsecase.Compare(detected.UserRoot, root) == 0);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "同期ルートの登録解除中にエラーが発生しました: {0}", root);
            }

            // 同期フォルダ群中の中身を削除する
            // offline 属性かどうかを得る
            bool IsFileOffline(string fileOrFolderPath)
            {
                var flags = Kernel32.GetFileAttributes(fileOrFolderPath);
                // -1 (INVALID_FILE_ATTRIBUTES) is the error return from GetFileAttributes, and it
                // is treated as not offline.
                if ((int)flags == -1)
                {
                    return false;
                }
                return (flags & FileFlagsAndAttributes.FILE_ATTRIBUTE_OFFLINE) != 0;
            }
            // 再帰的に辿り、offline のファイルだけを削除する
            void WalkRecursivelyAndDeleteOnlyPlaceholders(string dir)
            {
                // Subfolders are handled first, so a folder is only deleted after its own contents
                // have been dealt with.
                foreach (var child in Directory.GetDirectories(dir))
                {
                    WalkRecursivelyAndDeleteOnlyPlaceholders(child);
                }

                foreach (var f in Directory.GetFiles(dir))
                {
                    try
                    {
                        // Only files with the offline attribute are deleted; files held locally
                        // stay where they are.
                        if (IsFileOffline(f))
                        {
                            File.Delete(f);
                        }
                    }
                    catch (IOException)
                    {
                        // CloudStore をアンインストール中
                    }
                }
                try
                {
                    // This delete is not recursive: a folder that still holds local files or
                    // subfolders fails with IOException and is kept, and the root itself goes once
                    // it is empty.
                    Directory.Delete(dir);
                }
                catch (IOException)
                {
                    // CloudStore をアンインストール中
                }
            }

            try
            {
                if (Directory.Exists(root))
                {
                    // Any exception other than IOException, including one from listing a folder,
                    // ends the whole walk here.
                    WalkRecursivelyAndDeleteOnlyPlaceholders(root);
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, "同期ルートの削除中にエラーが発生しました: {0}", root);
            }
        }
    }
}

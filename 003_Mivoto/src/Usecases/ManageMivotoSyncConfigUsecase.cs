/*
 * Keeps one sync config per tenant in a LiteDB collection keyed by tenant. GetOrCreateConfig
 * returns the stored config, filling in a missing CLSID or root folder, or creates one with a
 * newly made root subfolder. RemoveConfigsExceptFor unregisters and deletes every other tenant's
 * config and reports each removed root to a callback.
 */
using Mivoto.Util.CloudSync;
using Mivoto.Util.CloudSync.Helpers;
using Mivoto.Util.MivotoSync;
using LibSync.Helpers;
using LiteDB;
using NLog;
using System;
using System.IO;
using System.Linq;

namespace Mivoto.Usecases
{
    /// <summary>
    /// MivotoSyncの設定情報の管理
    /// </summary>
    public class ManageMivotoSyncConfigUsecase
    {
        private readonly ManualUnregister _manualUnregister;
        private readonly ILiteCollection<MivotoSyncConfig> _configTable;
        private readonly ManageMivotoSyncRootFolderUsecase _manageMivotoSyncRootFolderUsecase;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        public ManageMivotoSyncConfigUsecase
        (
            ILiteCollection<MivotoSyncConfig> mivotoSyncConfigTable,
            ManualUnregister manualUnregister,
            ManageMivotoSyncRootFolderUsecase manageMivotoSyncRootFolderUsecase
        )
        {
            _manageMivotoSyncRootFolderUsecase = manageMivotoSyncRootFolderUsecase;
            _manualUnregister = manualUnregister;
            _configTable = mivotoSyncConfigTable;
        }

        /// <summary>
        /// Unlink passes this single tab as the tenant to keep, so every config whose tenant
        /// differs from it is removed.
        /// </summary>
        public static string RemoveAllTenants = "\t";


        /// <summary>
        /// テナントの同期設定を取得する。無ければ作成する
        /// </summary>
        internal MivotoSyncConfig GetOrCreateConfig(string tenant)
        {
            var config = _configTable.FindById(tenant);
            if (config == null)
            {
                // A new config gets the next-time root folder, and GetNextRootDir creates a
                // uniquely named subfolder in it before the insert.
                var rootfolder = _manageMivotoSyncRootFolderUsecase.GetNextTimeMivotoSyncRootFolder();
                config = new MivotoSyncConfig
                {
                    Tenant = tenant,
                    SyncRootDir = rootfolder,
                    RelativeRootDir = GetNextRootDir(rootfolder),
                    NamespaceCLSID = Guid.NewGuid(),
                };
                _configTable.Insert(config);
            }
            else
            {
                // Configs stored without a CLSID or with an empty root folder are repaired and
                // saved each time they are read, with one Update for each repair.
                if (config.NamespaceCLSID == default(Guid))
                {
                    config.NamespaceCLSID = Guid.NewGuid();
                    _configTable.Update(config);
                }
                if (string.IsNullOrEmpty(config.SyncRootDir))
                {
                    // The repair takes the default root folder, while new configs take the
                    // next-time one.
                    config.SyncRootDir = _manageMivotoSyncRootFolderUsecase.GetDefaultMivotoSyncRootFolder();
                    _configTable.Update(config);
                }
            }
            return config;
        }

        /// <summary>
        /// 指定したテナント以外の同期設定を削除する
        /// </summary>
        /// <param name="tenant"></param>
        /// <param name="configDetected"></param>
        internal void RemoveConfigsExceptFor(string tenant, ConfigDetectedDelegate configDetected)
        {
            // 指定したテナント以外の設定を削除
            foreach (var config in _configTable.FindAll().Where(one => one.Tenant != tenant).ToArray())
            {
                // The matching configs are copied with ToArray before the loop, so deleting them
                // does not disturb the query. A null SyncRootDir falls back to the next-time root
                // folder.
                var root = Path.Combine(config.SyncRootDir ?? _manageMivotoSyncRootFolderUsecase.GetNextTimeMivotoSyncRootFolder(), config.RelativeRootDir);
                try
                {
                    // A failed unregister is logged, and the config is still deleted.
                    _manualUnregister.UnregisterManually(root);
                    _logger.Debug("クラウド同期エンジン マニュアル登録解除しました: {0}", root);
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "クラウド同期エンジン マニュアル登録解除でエラーが発生しました: {0}", root);
                }

                try
                {
                    // Callback errors are swallowed, so one failing tenant does not stop the rest.
                    configDetected?.Invoke(config.Tenant, root);
                }
                catch
                {
                    // メッセージは送信先で出す
                }
                _configTable.Delete(config.Tenant);
            }
        }

        /// <summary>
        /// The candidates are MivotoSync, then MivotoSync2, MivotoSync3 and so on. A name is
        /// chosen only if it is neither on disk nor used by any config, and the folder is created
        /// before the name is returned.
        /// </summary>
        private string GetNextRootDir(string parent)
        {
            var index = 1;
            while (true)
            {
                var newName = index == 1 ? "MivotoSync" : $"MivotoSync{index}";
                var pathDir = Path.Combine(parent, newName);
                if (!Directory.Exists(pathDir))
                {
                    // Example: with MivotoSync on disk and MivotoSync2 used by a config, the loop
                    // settles on MivotoSync3. The config check covers all configs, whatever their
                    // parent folder.
                    if (_configTable.Count(it => it.RelativeRootDir == newName) == 0)
                    {
                        Directory.CreateDirectory(pathDir);
                        return newName;
                    }
                }
                index += 1;
            }
        }
    }
}

/*
 * Keeps a local sync root folder mirrored with a remote file store by driving a cloud-files
 * engine. ActivateAsync prepares the root folder and starts ActivateCloudEngineAsync, which
 * connects the engine with callbacks for on-demand download, delete, rename and folder listing,
 * then loops. Each pass of the loop waits for a trigger, gathers changed paths from remote events,
 * local change notices and earlier failed uploads, turns them into a path filter and runs the
 * recursive SyncFolderAsync from the root. SyncFolderAsync compares each remote listing with the
 * local directory and creates or updates placeholders, uploads new or changed files and deletes
 * local extras. The loop and the public members share several fields: _syncTrigger, the status
 * stack and the lookup delegates, which are set only while the engine is connected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mivoto.Extensions;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume2;
using Mivoto.Interfaces.Resume2.DL;
using Mivoto.Repositories;
using Mivoto.Usecases;
using Mivoto.Usecases.CloudSync;
using Mivoto.Util.CloudSync;
using Mivoto.Util.CloudSync.Helpers;
using Mivoto.Util.CloudSyncStatus;
using Mivoto.Util.Modify;
using Mivoto.Util.Resume2;
using Mivoto.Util.ShellSpec;
using Libms2.Model;
using LibRegistryShared.Models.Paths;
using LibShellActionShared;
using LibSync;
using LibSync.Helpers;
using LibRegistryShared.Helpers;
using Newtonsoft.Json;
using NLog;
using static System.FormattableString;

using IControlRefreshToken = Mivoto.Interfaces.IControlRefreshToken;
using RecoverMyfolderUsecase = Mivoto.Usecases.RecoverMyfolderUsecase;
using ConfigDetectedDelegate = Mivoto.Util.CloudSync.Helpers.ConfigDetectedDelegate;
using MivotoSettings = Mivoto.Properties.Settings;

// ReSharper disable InconsistentNaming

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// Other code uses this class through GetMivotoObjectInfo, for local path lookups, and through
    /// TriggerFullSync, to request a full pass. TriggerReregister and TriggerCacheReset are empty.
    /// All sync work happens inside the single long-running ActivateCloudEngineAsync call that each
    /// ActivateAsync starts.
    /// </summary>
    public class SyncEngine3: ISynchronizeNow, IGetMivotoObjectInfo
    {
        private readonly Lazy<IControlRefreshToken> _controlRefreshToken;
        private readonly Lazy<IUpdateMivotoShellMenu> _updateMivotoShellMenu;
        private readonly DriveHelper _driveHelper;
        private readonly INotificationWindow _notificationWindow;
        private readonly FileModifier _fileModifier;
        private readonly Lazy<IGetFolderNodesByIdApi> _getFolderNodesByIdApi;
        private readonly RecoverMyfolderUsecase _recoverMyfolderUsecase;
        private readonly Lazy<ICreateFolderWebApi> _createFolderWebApi;
        private readonly Lazy<IMoveRenameFileFolderApi> _moveRenameFileFolderApi;
        private readonly Lazy<IGetEventsApi> _getEventsApi;
        private readonly IObserver<OpenCloudSyncStatus> _toOpenCloudSyncStatus;
        private readonly Lazy<IDeleteFileFolderApi> _deleteFileFolderApi;
        private readonly Lazy<IDownloadWebApi2> _downloadWebApi2;
        private readonly Lazy<IGetFileInfo2Api> _getFileInfo2Api;
        private readonly GetSha1Usecase _getSha1Usecase;
        private readonly Lazy<ISha1HashLowerTextApi> _sha1HashLowerTextApi;
        private readonly Func<IUploader2> _uploaderFactory;
        private readonly FileIdentityConverterUsecase _fileIdentityConverterUsecase;
        private readonly Lazy<ILsApi> _lsApi;
        /// <summary>
        /// This subject and the primary one below receive every status that _cloudSyncStatusStack
        /// raises, but only while an engine loop holds its event subscriptions.
        /// </summary>
        private readonly BehaviorSubject<ISecondaryCloudSyncStatus> _secondaryCloudSyncStatus;
        private readonly BehaviorSubject<IPrimaryCloudSyncStatus> _primaryCloudSyncStatus;
        private readonly GetAppVersionUsecase _getAppVersionUsecase;
        private readonly CloudEngine1 _cloudEngine1;
        private readonly GetUIThreadSynchronizationContextUsecase _getUIThreadSynchronizationContextUsecase;
        private readonly IObservable<OpenSyncRoot> _openSyncRootObservable;
        private readonly RemoveTenantContentsUsecase _removeTenantContentsUsecase;
        private readonly ManageMivotoSyncConfigUsecase _manageMivotoSyncConfigUsecase;
        private readonly Lazy<MivotoClient> _mivotoClient;

        /// <summary>
        /// The buffer size for streaming downloaded ranges into the engine, 1024 × 1024 bytes, so a
        /// 2.5 MiB request is passed on as 1 MiB, 1 MiB and 0.5 MiB.
        /// </summary>
        private const int CHUNKSIZE = 1048576;

        /// <summary>
        /// A fixed provider identifier handed to RegisterAsync. The property builds a new Guid on
        /// every read, but the value is always the same.
        /// </summary>
        public Guid CloudEngineProviderId => new Guid("bba3b471-fbde-483f-8efe-ee8f9e52b654");
        private readonly Logger _logger = LogManager.GetLogger("SyncEngine3");
        /// <summary>
        /// ActivateAsync resets this before each engine start. SyncFolderAsync passes it to
        /// SetTooltips when it writes the tooltips of the root entries.
        /// </summary>
        private readonly MutexSource _mutexSource = new MutexSource();
        private readonly CloudSyncStatusStack _cloudSyncStatusStack = new CloudSyncStatusStack();
        /// <summary>
        /// Both predicates answer false until the root listing in GetRemoteItemsOf replaces them.
        /// They go back to false when the engine scope ends, so GetMivotoObjectInfo reports no home
        /// or project folder while it is offline.
        /// </summary>
        private Func<string, bool> _isHomeFolder = _ => false;
        private Func<string, bool> _isProjectFolder = _ => false;

        /// <summary>
        /// TriggerFullSync completes this source. CreateWaitForTrigger swaps in a new source once
        /// it consumes a result, and the failure path also swaps one in, which drops any trigger
        /// still pending.
        /// </summary>
        private TaskCompletionSource<SyncOpts> _syncTrigger = new TaskCompletionSource<SyncOpts>();
        
        private readonly Logger _cloudSyncLog = LogManager.GetLogger("CloudSync");
        private readonly Logger _cloudSyncStatusLog = LogManager.GetLogger("CloudSyncStatus");

        private static readonly Logger _cloudFileUploader = LogManager.GetLogger("CloudSyncEngine.Upload");
        private static readonly Logger _cloudFileDelete = LogManager.GetLogger("CloudSyncEngine.Delete");
        private static readonly Logger _cloudFileRename = LogManager.GetLogger("CloudSyncEngine.Rename");

        public SyncEngine3(
            Lazy<MivotoClient> mivotoClient,
            ManageMivotoSyncConfigUsecase manageMivotoSyncConfigUsecase,
            RemoveTenantContentsUsecase removeTenantContentsUsecase,
            IObservable<OpenSyncRoot> openSyncRootObservable,
            GetUIThreadSynchronizationContextUsecase getUIThreadSynchronizationContextUsecase,
            CloudEngine1 cloudEngine1,
            GetAppVersionUsecase getAppVersionUsecase,
            BehaviorSubject<IPrimaryCloudSyncStatus> primaryCloudSyncStatus,
            BehaviorSubject<ISecondaryCloudSyncStatus> secondaryCloudSyncStatus,
            Lazy<ILsApi> lsApi,
            FileIdentityConverterUsecase fileIdentityConverterUsecase,
            Func<IUploader2> uploaderFactory,
            Lazy<ISha1HashLowerTextApi> sha1HashLowerTextApi,
            GetSha1Usecase getSha1Usecase,
            Lazy<IGetFileInfo2Api> getFileInfo2Api,
            Lazy<IDownloadWebApi2> downloadWebApi2,
            Lazy<IDeleteFileFolderApi> deleteFileFolderApi,
            IObserver<OpenCloudSyncStatus> toOpenCloudSyncStatus,
            Lazy<IGetEventsApi> getEventsApi,
            Lazy<IMoveRenameFileFolderApi> moveRenameFileFolderApi,
            Lazy<ICreateFolderWebApi> createFolderWebApi,
            RecoverMyfolderUsecase recoverMyfolderUsecase,
            Lazy<IGetFolderNodesByIdApi> getFolderNodesByIdApi,
            FileModifier fileModifier,
            INotificationWindow notificationWindow,
            DriveHelper driveHelper,
            Lazy<IUpdateMivotoShellMenu> updateMivotoShellMenu,
            Lazy<IControlRefreshToken> controlRefreshToken)
        {
            _controlRefreshToken = controlRefreshToken;
            _updateMivotoShellMenu = updateMivotoShellMenu;
            _driveHelper = driveHelper;
            _notificationWindow = notificationWindow;
            _fileModifier = fileModifier;
            _getFolderNodesByIdApi = getFolderNodesByIdApi;
            _recoverMyfolderUsecase = recoverMyfolderUsecase;
            _createFolderWebApi = createFolderWebApi;
            _moveRenameFileFolderApi = moveRenameFileFolderApi;
            _getEventsApi = getEventsApi;
            _toOpenCloudSyncStatus = toOpenCloudSyncStatus;
            _deleteFileFolderApi = deleteFileFolderApi;
            _downloadWebApi2 = downloadWebApi2;
            _getFileInfo2Api = getFileInfo2Api;
            _getSha1Usecase = getSha1Usecase;
            _sha1HashLowerTextApi = sha1HashLowerTextApi;
            _uploaderFactory = uploaderFactory;
            _fileIdentityConverterUsecase = fileIdentityConverterUsecase;
            _lsApi = lsApi;
            _secondaryCloudSyncStatus = secondaryCloudSyncStatus;
            _primaryCloudSyncStatus = primaryCloudSyncStatus;
            _getAppVersionUsecase = getAppVersionUsecase;
            _cloudEngine1 = cloudEngine1;
            _getUIThreadSynchronizationContextUsecase = getUIThreadSynchronizationContextUsecase;
            _openSyncRootObservable = openSyncRootObservable;
            _removeTenantContentsUsecase = removeTenantContentsUsecase;
            _manageMivotoSyncConfigUsecase = manageMivotoSyncConfigUsecase;
            _mivotoClient = mivotoClient;
        }

        /// <summary>
        /// Full syncs the whole tree without a filter and refreshes the remote event anchor. Exit
        /// ends the loop. A new SyncOpts defaults to Partial, the zero value, which means the pass
        /// runs only over the changed paths it collects.
        /// </summary>
        private enum SyncMode
        {
            Partial,
            Full,
            Exit,
            Skip
        }
        private delegate Task FetchRemoteChangesAsyncDelegate(System.Action<string[]> addPath);
        private delegate Task FetchLocalChangesAsyncDelegate(System.Action<string[]> addPath);
        /// <summary>
        /// Given a child name, returns the filter to use for that child's subtree, or null if the
        /// child should be skipped in this pass.
        /// </summary>
        private delegate FilterByObjectNameDelegate FilterByObjectNameDelegate(string objectName);
        /// <summary>
        /// Returns a handle. While the handle is held, local change notices for filePath (and for
        /// everything below it when recursive is true) do not cancel the running pass.
        /// </summary>
        private delegate IDisposable UntrackLocalPlaceholderDelegate(string filePath, bool recursive = false);
        /// <summary>
        /// What one loop iteration should do. A null fetch delegate means that source contributes
        /// no changed paths in this pass.
        /// </summary>
        private class SyncOpts
        {
            public SyncMode SyncMode { get; set; }
            public FetchRemoteChangesAsyncDelegate FetchRemoteChangesAsync { get; set; }
            public FetchLocalChangesAsyncDelegate FetchLocalChangesAsync { get; set; }
        }
        private delegate Task<SyncOpts> WaitForTriggerDelegate(Task fromLocal = null);
        
        /// <summary>
        /// Collects files whose upload hit an IOException, as path segments relative to the root,
        /// so the next iteration can sync just those paths again. With root "C:\R", the file
        /// "C:\R\a\b.txt" is stored as ["a","b.txt"]. Paths outside the root are ignored.
        /// </summary>
        private class RetryLater
        {
            public RetryLater(string rootDir)
            {
                _rootDir = rootDir;
            }
            private readonly string _rootDir;
            private List<string[]> _files = new List<string[]>();
            public void MarkFile(string filePath)
            {
                if (filePath.StartsWith(_rootDir))
                {
                    _files.Add(filePath.Substring(_rootDir.Length).TrimStart('\\').Split('\\')); 
                }
            }

            public bool Any()
            {
                return _files.Any();
            }

            public IEnumerable<string[]> GetElements()
            {
                return _files.AsReadOnly();
            }
        }

        /// <summary>
        /// Connects local change notices to the cancellation of the current sync pass. A notice
        /// cancels the pass unless the path is one the engine is writing itself under an Untrack
        /// handle.
        /// </summary>
        private class PublishCancelWithFilter
        {
            private readonly object _sync = new object();
            private CancellationTokenSource _cts = new CancellationTokenSource();
            private readonly List<Tuple<string, bool>> _untrackedList = new List<Tuple<string, bool>>();

            /// <summary>
            /// Called before each attempt of a pass, so a notice cancels only the source that
            /// belongs to the current attempt.
            /// </summary>
            public void Apply(CancellationTokenSource cts)
            {
                lock (_sync)
                {
                    _cts = cts;
                }
            }

            /// <summary>
            /// An entry matches when its path equals filePath, ignoring case, or, for a recursive
            /// entry, when filePath starts with it. A recursive entry "C:\R\a\" matches
            /// "C:\R\a\x.txt". Only when no entry matches is the current source cancelled.
            /// </summary>
            public void FireWith(string filePath)
            {
                lock (_sync)
                {
                    foreach (var untracked in _untrackedList)
                    {
                        if (string.Compare(untracked.Item1, filePath, StringComparison.InvariantCultureIgnoreCase) == 0
                            || untracked.Item2 && filePath.StartsWith(untracked.Item1, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return;
                        }
                    }
                    _cts.Cancel();
                }
            }

            public IDisposable Untrack(string filePath, bool recursive)
            {
                // A trailing backslash is added to recursive entries so that "C:\R\a" covers
                // "C:\R\a\x" but not the sibling "C:\R\ab".
                var one = Tuple.Create(recursive ? filePath.TrimEnd('\\') + "\\" : filePath, recursive);
                // Tuples compare by value, so Remove takes out one equal entry. If the same path
                // is untracked twice, both handles have to be disposed before notices for it
                // cancel again.
                var untrackOnDispose = new RunOnDisposeOnce(() =>
                {
                    lock (_sync)
                    {
                        _untrackedList.Remove(one);
                    }
                });
                lock (_sync)
                {
                    _untrackedList.Add(one);
                }
                return untrackOnDispose;
            }
        }

        /// <summary>
        /// Starts the engine only when the sync setting is on. Otherwise nothing is connected and
        /// GetMivotoObjectInfo keeps returning null.
        /// </summary>
        public async Task InitializeAsync(CancellationToken onDisconnect)
        {
            if (MivotoSettings.Default.UseMivotoSync)
            {
                await ActivateAsync(onDisconnect);
            }
        }

        /// <summary>
        /// Config and contents are keyed by "host:login". Configs of every other tenant are removed
        /// first, so only the current account keeps a sync root.
        /// </summary>
        public async Task ActivateAsync(CancellationToken onDisconnect)
        {
            var mivotoTenantName = _mivotoClient.Value.Host + ":" + _mivotoClient.Value.Me.login;
            try
            {
                _manageMivotoSyncConfigUsecase.RemoveConfigsExceptFor(mivotoTenantName, _removeTenantContentsUsecase.RemoveTenantContents);

                var config = _manageMivotoSyncConfigUsecase.GetOrCreateConfig(mivotoTenantName);
                var rootDir = Path.Combine(config.SyncRootDir, config.RelativeRootDir);
                var explorerOpenArg = Invariant($"::{config.NamespaceCLSID:B}");

                // The root directory is created if it does not exist and then given the read-only
                // attribute before the engine registers it.
                Directory.CreateDirectory(rootDir);
                File.SetAttributes(rootDir, FileAttributes.ReadOnly);
                _mutexSource.Reset();
                // This call is not awaited. It runs the whole sync loop and catches its own
                // errors, so ActivateAsync returns once the setup steps before and after it are
                // done.
                ActivateCloudEngineAsync(config.NamespaceCLSID, mivotoTenantName, rootDir, onDisconnect);

                // Each request to open the sync root starts Explorer on the UI synchronization
                // context. The argument is "::" followed by the namespace CLSID in braces. The
                // subscription is tied to onDisconnect.
                _openSyncRootObservable.ObserveOn(_getUIThreadSynchronizationContextUsecase.Invoke())
                    .Subscribe(_ => Process.Start(Path.Combine(Environment.SystemDirectory, "..", "explorer.exe"), explorerOpenArg))
                    .RegisterTo(onDisconnect);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "クラウドエンジンでエラーが発生しました。");
            }
        }

        /// <summary>
        /// Registers and connects the engine, installs the lookup delegates and runs the sync loop
        /// until the connection ends. Any escaping error switches the status to offline, and the
        /// status event hooks are always removed on exit.
        /// </summary>
        private async Task ActivateCloudEngineAsync(Guid namespaceGUID, string tenant, string rootDir, CancellationToken disconnected)
        {
            Action<IPrimaryCloudSyncStatus> onPrimary = one => _primaryCloudSyncStatus.OnNext(one);
            Action<ISecondaryCloudSyncStatus> onSecondary = one => _secondaryCloudSyncStatus.OnNext(one);
            _cloudSyncStatusStack.OnPrimary += onPrimary;
            _cloudSyncStatusStack.OnSecondary += onSecondary;
            try
            {
                // Turns a path into its root-relative form for user messages: with root "C:\R",
                // "C:\R\a\b" becomes "a\b". Paths outside the root are returned unchanged.
                string OneLineFileName(string dir)
                {
                    if (dir.StartsWith(rootDir))
                    {
                        return dir.Substring(rootDir.Length).TrimStart('\\');
                    }
                    return dir;
                }

                // RenameAsync reads this variable each time it runs. Until the engine has
                // connected and the real lookup is assigned below, it returns null, which makes a
                // rename take the delete branch.
                var getParentIdOfLocalDir = new Func<string, string>(_ => null);
                using (var cloudShellIntegration = new CloudShellIntegration(namespaceGUID, "Mivoto",
                    rootDir, typeof(Program).Assembly.GetLoadedModules().First().FullyQualifiedName, true,
                    66U, FileAttributes.ReadOnly | FileAttributes.Directory, 40U, 0xF080004D, 1U, true, false))
                {
                    // The engine is registered with the provider id, root and app version, and
                    // then connected with the callbacks below. They run on the engine's requests
                    // while the loop further down is active.
                    var cloudEngine3 = await (await _cloudEngine1.RegisterAsync(CloudEngineProviderId,
                            rootDir,
                            "MivotoSync_3_2",
                            _getAppVersionUsecase.Invoke(),
                            false,
                            true,
                            MivotoSettings.Default.AlwaysFull))
                        .ConnectAsync(new CloudCallback
                        {
                            FetchDataAsync = async arg =>
                            {
                                // Serves a hydration request by downloading the byte range from
                                // FileOffset to FileOffset + Length and passing it on in chunks.
                                // Each pass hands readSize bytes to TransferData, so the loop
                                // relies on EnsureToFillAsync having filled that many. The
                                // downloaded range is disposed after the last chunk.
                                var fileIdentity = _fileIdentityConverterUsecase.Deserialize(arg.FileIdentity);
                                _cloudSyncLog.Debug("FetchDataAsync: {0} {1} {2}", arg.ClientPath, fileIdentity.Size, fileIdentity.Id);
                                using (IDownloadItemResponse resp = await _downloadWebApi2.Value.DownloadItemAsync(fileIdentity.Id, arg.FileOffset, arg.FileOffset + arg.Length)) {
                                    var remainingLength = arg.Length;
                                    var buf = new byte[CHUNKSIZE];
                                    while (0 < remainingLength) {
                                        var readSize = (int)Math.Min(CHUNKSIZE, remainingLength);
                                        await StreamHelper.EnsureToFillAsync(resp.WebStream, buf, 0, readSize, disconnected);
                                        arg.TransferData(buf.AsMemory(0, readSize));
                                        remainingLength -= readSize;
                                    }
                                }
                                _cloudSyncLog.Debug("FetchDataAsync 完了");
                            },
                            DeleteAsync = async arg =>
                            {
                                // Runs when the user deletes an item locally. With delete
                                // permission the remote object is deleted, but DeleteRemoteObject
                                // logs and swallows remote errors. Without permission the user
                                // gets a balloon message and the thrown exception leaves the
                                // callback.
                                var fileIdentity = _fileIdentityConverterUsecase.Deserialize(arg.FileIdentity);
                                if (fileIdentity.Constraint.CanDelete)
                                {
                                    _cloudFileDelete.Info("オブジェクト削除を実行 (ユーザーによる削除) {0}", arg.FilePath);
                                    await DeleteRemoteObject(fileIdentity.Id, fileIdentity.IsFolder);
                                }
                                else
                                {
                                    var message = string.Format(Strings2.削除する権限がありません, OneLineFileName(arg.FilePath));
                                    _cloudFileDelete.Warn(message);
                                    _notificationWindow.ShowBalloonTip(3000, Strings2.このファイルは削除できません, message, ToolTipIcon.Error);
                                    throw new UnauthorizedAccessException();
                                }
                            },
                            RenameAsync = async arg =>
                            {
                                // A local rename or move is applied remotely when the destination
                                // folder is known to the engine. If the destination directory has
                                // no identity (for example, it lies outside the root), the remote
                                // object is deleted instead. A missing rename permission is
                                // handled the same way as a missing delete permission.
                                var fileIdentity = _fileIdentityConverterUsecase.Deserialize(arg.FileIdentity);
                                if (fileIdentity.Constraint.CanRename)
                                {
                                    var parentIdOfDestDir = getParentIdOfLocalDir(Path.GetDirectoryName(arg.FilePath));
                                    if (parentIdOfDestDir != null)
                                    {
                                        await RenameRemoteObject(fileIdentity.Id, fileIdentity.IsFolder, arg.SourceFilePath, arg.FilePath, parentIdOfDestDir);
                                    }
                                    else
                                    {
                                        _cloudFileDelete.Info("オブジェクト削除を実行 (同期ルート外への移動) {0}", arg.SourceFilePath);
                                        await DeleteRemoteObject(fileIdentity.Id, fileIdentity.IsFolder);
                                    }
                                }
                                else
                                {
                                    var message = string.Format(Strings2.リネームする権限がありません, OneLineFileName(arg.FilePath));
                                    _cloudFileDelete.Warn(message);
                                    _notificationWindow.ShowBalloonTip(3000, Strings2.このファイルはリネームできません, message, ToolTipIcon.Error);
                                    throw new UnauthorizedAccessException();
                                }
                            },
                            RenameCompletionAsync = arg =>
                            {
                                // Nothing needs to happen after a rename finishes, so this
                                // completes at once.
                                _ = arg;
                                return Task.CompletedTask;
                            },
                            FetchPlaceholdersAsync = async arg =>
                            {
                                // Lists the children of a folder the engine is filling in. The
                                // root gets the top-level entries with read-only constraints, and
                                // a folder identity gets that folder's children. A file identity
                                // or a missing identity yields an empty list.
                                var remoteItems = new List<RemoteItemConstraint>();
                                if (arg.FilePath == rootDir) {
                                    remoteItems.AddRange((await GetRemoteItemsOf(MivotoClient.ProjectsFolderId, rootDir, FileConstraint.ReadOnly)).Item2);
                                }
                                else if (arg.FileIdentity?.Length >=1) {
                                    var fileIdentity = _fileIdentityConverterUsecase.Deserialize(arg.FileIdentity);
                                    if (fileIdentity.IsFolder) {
                                        var m = await GetRemoteItemsOf(fileIdentity.Id, arg.FilePath, fileIdentity.Constraint);
                                        remoteItems.AddRange(m.Item2);
                                    }
                                    else {
                                        // ファイルパスの指定には未対応
                                    }
                                }
                                else {
                                    _cloudSyncLog.Debug("FileIdentity がありません: {0}", arg.FilePath);
                                }

                                // Each remote child is turned into a placeholder whose serialized
                                // identity carries id, size, time, constraint and folder flag. A
                                // missing size counts as 0. Root entries carry the current local
                                // time as modified_at, because GetRemoteItemsOf sets it that way.
                                var placeholderFiles = remoteItems.Select(one => new CloudFileEntity
                                {
                                    RelativePath = one.name,
                                    FileIdentity = _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                    {
                                        Id = one.id,
                                        Size = one.size ?? 0,
                                        ModifiedAt = one.modified_at,
                                        Constraint=one.Constraint,
                                        IsFolder = one.IsFolder
                                    }),
                                    LastWriteTime = DateTime.Parse(one.modified_at),
                                    FileAttributes = one.IsFolder ? FileAttributes.Directory : FileAttributes.Normal,
                                    FileSize = one.size ?? 0
                                }).ToArray();
                                
                                // The whole listing goes back in one batch marked as complete, so
                                // the engine does not ask for more.
                                var result = new TransferPlaceholdersResult
                                                 {
                                                         Files = placeholderFiles,
                                                         EntriesProcessed = Convert.ToUInt32(remoteItems.Count()),
                                                         PlaceholderTotalCount = remoteItems.Count(),
                                                         NoMoreFiles = true
                                                 };

                                return result;
                            }
                        });
                    // A task that completes when the connection is cancelled. The trigger wait
                    // uses it to end the loop.
                    var remoteShutdown = ToTask(disconnected);
                    // Leaving this scope resets GetMivotoObjectInfo and the home and project
                    // predicates, so no lookups use a disposed engine.
                    using (cloudEngine3)
                    using (new RunOnDisposeOnce(() =>
                    {
                        GetMivotoObjectInfo = _ => null;
                        _isHomeFolder = _ => false;
                        _isProjectFolder = _ => false;
                    }))
                    {
                        // Returns the remote id stored on the given local directory itself, which
                        // is the parent of the item that is being renamed into it. It returns null
                        // when the directory has no identity.
                        getParentIdOfLocalDir = localDir =>
                        {
                            var localItemInfo = cloudEngine3.GetFileOrFolder(localDir);
                            if (localItemInfo.FileIdentity != null)
                            {
                                var parentFileIdentity = _fileIdentityConverterUsecase.Deserialize(localItemInfo.FileIdentity);
                                return parentFileIdentity.Id;
                            }

                            return null;
                        };

                        // Builds object info from the placeholder identity of a local path. The
                        // home and project flags come from the predicates set by the latest root
                        // listing. It returns null for paths the engine has no identity for.
                        GetMivotoObjectInfo = localPath =>
                        {
                            var localItemInfo = cloudEngine3.GetFileOrFolder(localPath);
                            if (localItemInfo.FileIdentity != null)
                            {
                                var fileIdentity = _fileIdentityConverterUsecase.Deserialize(localItemInfo.FileIdentity);
                                return new MivotoObjectInfo
                                {
                                    IsDir = fileIdentity.IsFolder,
                                    IsFile = !fileIdentity.IsFolder,
                                    IsHome = _isHomeFolder(fileIdentity.Id),
                                    IsProject = _isProjectFolder(fileIdentity.Id),
                                    Id = fileIdentity.Id,
                                    Size = fileIdentity.Size,
                                    FilePath = localPath
                                };
                            }
                            return null;
                        };

                        // Local change notices go through this filter. A notice that is not
                        // untracked cancels the running SyncFolderAsync attempt, and the attempt
                        // restarts.
                        var localChangedIndir = new PublishCancelWithFilter();
                        // Completed by the local tracker's callback. The trigger wait races
                        // against it, and getLocalChanged replaces it when it consumes local
                        // changes.
                        var localChanged = new TaskCompletionSource<Unit>();
                        var localChangeTracker = new LocalChangeTracker1(rootDir,
                            () => localChanged.TrySetResult(Unit.Default),
                            TimeSpan.FromSeconds(5),
                            disconnected, localChangedIndir.FireWith);

                        // Anchor for remote event queries. It starts null, each fetch advances it,
                        // and a Full pass resets it to the newest event before syncing, so events
                        // already covered by that pass are not fetched again.
                        var nextKey = null as RemoteChangeTracker1.NextKey;
                        // One of the two path mappings puts the localized personal folder name in
                        // front of the event path segments; the other leaves them unchanged.
                        var remoteChangeTracker = new RemoteChangeTracker1(() => _getEventsApi.Value, elements =>
                        {
                            return new[] { Strings2.マイフォルダ }.Concat(elements).ToArray();
                        }, elements =>
                        {
                            return elements;
                        });
                        // The first iteration is always a full pass.
                        var syncOpts = new SyncOpts {
                            SyncMode = SyncMode.Full
                        };
                        // Root-relative paths of files that failed to upload. Each iteration adds
                        // them to the changed paths once and then clears the list.
                        var filesRetryLater = new List<string[]>();

                        // The wait ends on a full-sync trigger, a disconnect, a local change or a
                        // 15-second timer. The timer leads to a remote event poll.
                        var waitForTrigger = CreateWaitForTrigger(remoteShutdown, TimeSpan.FromSeconds(15),
                            getRemoteChanged: () => new SyncOpts {
                                FetchRemoteChangesAsync = async addPath =>
                                {
                                    var forChanged = await remoteChangeTracker.GetRemoteChangesSinceAsync(nextKey);
                                    nextKey = forChanged.NextKey;
                                    foreach (var one in forChanged.RemoteChangesList)
                                    {
                                        addPath(one);
                                    }
                                }
                            },
                            getLocalChanged: () => {
                                // A new source is installed before the tracked changes are read,
                                // so notices that arrive during the coming pass wake the next
                                // wait.
                                localChanged = new TaskCompletionSource<Unit>();

                                return new SyncOpts {
                                    FetchLocalChangesAsync = async addPath =>  {
                                        foreach (var changed in localChangeTracker.GetLocalChangesAndClear()) {
                                            addPath(changed.Split('\\'));
                                        }
                                    }
                                };
                            });

                        // One iteration fetches changed paths, syncs (filtered or full) and then
                        // waits for the next trigger. Cancellation at the top escapes to the outer
                        // catch, which sets the offline status.
                        while (syncOpts.SyncMode != SyncMode.Exit)
                        {
                            disconnected.ThrowIfCancellationRequested();

                            var changed = new List<string[]>();

                            if (syncOpts.FetchRemoteChangesAsync != null)
                            {
                                _cloudSyncStatusStack.Reset(new RequestingRemoteEvents());
                                try
                                {
                                    // If fetching remote events fails, the iteration waits 8
                                    // seconds and starts over with the same syncOpts, so the same
                                    // fetch is tried again. Paths collected so far are dropped.
                                    await syncOpts.FetchRemoteChangesAsync(elements =>
                                    {
                                        // The "*" segment marks a whole subtree at that node.
                                        // ["a","b"] becomes ["a","b","*"], so everything under a\b
                                        // passes the filter.
                                        changed.Add(elements.Concat(new[] { "*" }).ToArray());
                                    });
                                }
                                catch (Exception ex)
                                {
                                    _logger.Warn(ex, "リモートからの変更点の確認中にエラーが発生しました。");
                                    _cloudSyncStatusStack.Reset(new WaitingForRetry());
                                    await Task.Delay(8000, disconnected);
                                    continue;
                                }
                            }
                            
                            foreach (var retry in filesRetryLater) {
                                changed.Add(retry.Concat(new[] { "*" }).ToArray());
                            }
                            filesRetryLater.Clear();

                            disconnected.ThrowIfCancellationRequested();
                            _cloudSyncStatusStack.Reset(new InProgress(0, null, true));
                            if (syncOpts.FetchLocalChangesAsync != null)
                            {
                                await syncOpts.FetchLocalChangesAsync(elements =>
                                    changed.Add(elements.Concat(new[] { "*" }).ToArray())
                                );
                            }

                            try
                            {
                                FilterByObjectNameDelegate filterByObjectName = PassAll;

                                // A Full pass keeps PassAll, because the short-circuit skips
                                // TryToSetFilter. Otherwise, if no paths changed, no folder is
                                // synced and the status simply turns to successful.
                                if (syncOpts.SyncMode == SyncMode.Full || TryToSetFilter(changed, out filterByObjectName))
                                {
                                    if (syncOpts.SyncMode == SyncMode.Full)
                                    {
                                        nextKey = await remoteChangeTracker.GetLastRemoteChangesAsync();
                                    }
                                    _cloudSyncLog.Debug("SyncFolderAsync を実行します。");
                                    var retryLater = new RetryLater(rootDir);
                                    // Each attempt gets its own source linked with the disconnect
                                    // token. If a local change cancels it, the whole pass restarts
                                    // from the root after 5 seconds. A disconnect does not match
                                    // the filter, so it reaches the catch further down.
                                    while (true)
                                    {
                                        var localWanag = new CancellationTokenSource();
                                        localChangedIndir.Apply(localWanag);

                                        try
                                        {
                                            await SyncFolderAsync(MivotoClient.ProjectsFolderId, rootDir, CancellationTokenSource.CreateLinkedTokenSource(disconnected, localWanag.Token).Token, cloudEngine3, GetRootProgressSplitter(), Strings2.同期ルート, filterByObjectName, FileConstraint.ReadOnly, retryLater.MarkFile, localChangedIndir.Untrack);
                                            break;
                                        }
                                        catch (OperationCanceledException) when (!disconnected.IsCancellationRequested)
                                        {
                                            _cloudSyncStatusStack.Reset(new InProgress(0, null, true));
                                            await Task.Delay(5000);
                                        }
                                    }

                                    // Files that failed in this pass are queued for the next
                                    // iteration. They are retried only when some trigger wakes the
                                    // loop.
                                    if (retryLater.Any()) {
                                        filesRetryLater.AddRange(retryLater.GetElements());
                                        _cloudSyncLog.Info("SyncFolderAsync が完了しました。使用中のファイルがあります。再試行します");
                                    } else {
                                        _cloudSyncLog.Info("SyncFolderAsync が完了しました。同期エラーはありません。");
                                    }
                                }

                                _cloudSyncStatusStack.Reset(new Successful());
                                // The wait also watches localChanged, so a local edit starts a
                                // partial pass without waiting for the timer.
                                syncOpts = await waitForTrigger(localChanged.Task);
                            }
                            catch (OperationCanceledException)
                            {
                                // A cancellation outside the retry loop, such as a disconnect
                                // during the wait, ends the sync loop normally.
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Any other error opens the status window and shows a failure
                                // status. The wait then leaves out local changes, so only a
                                // trigger, a disconnect or the 15-second remote poll starts the
                                // next attempt.
                                _cloudSyncLog.Error(ex, "SyncFolderAsync 同期中に回復できないエラーが発生しました。");
                                _toOpenCloudSyncStatus.OnNext(new OpenCloudSyncStatus());
                                _syncTrigger = new TaskCompletionSource<SyncOpts>();
                                _cloudSyncStatusStack.Reset(new Failure(new[] { new ErrorDetail
                                {
                                    FileName = Strings2.内部エラー,
                                    Action = Strings2.同期,
                                    ErrorSummary = ex.Message,
                                    Resolution = Strings2.同期の再実行を試してください,
                                    Exception = ex?.ToString() ?? ""
                                } }));
                                syncOpts = await waitForTrigger(null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors during registration, during connection or from the loop leave the engine
                // scope and end in the offline status.
                _logger.Warn(ex, "エラー発生につき、オフラインへ移行しました");
                _cloudSyncStatusStack.Reset(new InOffline());
            }
            finally
            {
                // Unsubscribing stops later status changes from reaching the shared subjects once
                // this engine run is over.
                _cloudSyncStatusStack.OnPrimary -= onPrimary;
                _cloudSyncStatusStack.OnSecondary -= onSecondary;
            }
        }

        /// <summary>
        /// Splits the local change into a move call and a rename call. The names and the parent
        /// folders are compared ignoring case, and a call is skipped when its part did not change.
        /// Renaming "C:\R\a\x.txt" to "C:\R\a\y.txt" gives only a rename to "y.txt"; moving it to
        /// "C:\R\b\x.txt" gives only a move to the destination's id.
        /// </summary>
        private async Task RenameRemoteObject(string id, bool isFolder, string sourceFilePath, string destinationFilePath, string parentIdOfDestDir)
        {
            if (parentIdOfDestDir == null) {
                throw new Exception("Cannot rename");
            }

            var source = Path.GetFileName(sourceFilePath);
            var dest = Path.GetFileName(destinationFilePath);
            var newName = StringComparer.InvariantCultureIgnoreCase.Compare(source, dest) == 0 ? null : dest;
            var sourceParentDir = Path.GetDirectoryName(sourceFilePath);
            var destParentDir = Path.GetDirectoryName(destinationFilePath);
            var reasonableParentId = StringComparer.InvariantCultureIgnoreCase.Compare(sourceParentDir, destParentDir) == 0 ? null : parentIdOfDestDir;

            if (isFolder)
            {
                if (reasonableParentId != null) {
                    await _moveRenameFileFolderApi.Value.MoveRenameFolderAsync(id, reasonableParentId, null);
                }
                if (newName != null) {
                    await _moveRenameFileFolderApi.Value.MoveRenameFolderAsync(id, null, newName);
                }
            }
            else
            {
                if (reasonableParentId != null) {
                    await _moveRenameFileFolderApi.Value.MoveRenameFileAsync(id, reasonableParentId, null);
                }
                if (newName != null) {
                    await _moveRenameFileFolderApi.Value.MoveRenameFileAsync(id, null, newName);
                }
            }
        }

        /// <summary>
        /// The filter walks the changed-path tree one name at a time. For changed
        /// [["p","docs","*"]], the root filter maps "p" to a nested filter, that filter maps "docs"
        /// to PassAll, and the root filter maps "q" to null, so q is skipped.
        /// </summary>
        private FilterByObjectNameDelegate CreateFilterByTree(PathNode node)
        {
            return key =>
            {
                var find = node.Find(key);
                if (find != null) {
                    if (find.Find("*") != null) {
                        return PassAll;
                    }
                    else {
                        return CreateFilterByTree(find);
                    }
                }
                else {
                    return null;
                }
            };
        }

        /// <summary>
        /// Returns false when nothing changed. The caller then skips syncing, and the out filter
        /// rejects every name.
        /// </summary>
        private bool TryToSetFilter(List<string[]> changed, out FilterByObjectNameDelegate filterByObjectName)
        {
            if (changed.Any()) {
                PathNode spuraTree = PathNode.CreateTree(changed, StringComparer.InvariantCultureIgnoreCase);
                filterByObjectName = CreateFilterByTree(spuraTree);
                return true;
            }
            else {
                filterByObjectName = _ => null;
                return false;
            }
        }

        /// <summary>
        /// The blocking delete call runs on the thread pool. Failures are only logged, so callers
        /// such as DeleteAsync and RenameAsync finish normally even when the remote object still
        /// exists.
        /// </summary>
        private async Task DeleteRemoteObject(string id, bool isFolder)
        {
            _logger.Debug(string.Format(Strings2.Jectorの何々を削除, isFolder ? Strings2.フォルダ : Strings2.ファイル, id));
            try
            {
                await Task.Run(() => {
                    if (isFolder)
                    {
                        _deleteFileFolderApi.Value.DeleteFolder(id);
                    }
                    else
                    {
                        _deleteFileFolderApi.Value.DeleteFile(id);
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "MIVOTO " + (isFolder ? "フォルダ" : "ファイル") + "削除でエラーが発生: " + id);
            }
        }

        /// <summary>
        /// Every progress update replaces the whole status stack with an in-progress status. A
        /// fraction of 0.425 is shown as 42 percent.
        /// </summary>
        private IProgressSplitter GetRootProgressSplitter()
        {
            return new ProgressSplitterImpl(self =>
            {
                var text = self.ToString();
                _cloudSyncStatusStack.Reset(new InProgress((int)(self.GetPercent() * 100f), text, false));
                _cloudSyncStatusLog.Debug(text);
            });
        }

        /// <summary>
        /// Syncs one folder level and recurses into subfolders. First the remote and local listings
        /// are matched by name, ignoring case. Next each remote entry is handled: it becomes a
        /// placeholder, its placeholder is updated, its file is uploaded, or it is recursed into.
        /// Then local entries without a remote match are uploaded or deleted. Finally the folder is
        /// marked in sync, and root entries get role tooltips. Cancelling the token, whether by
        /// disconnect or by an untracked local change, aborts the pass.
        /// </summary>
        private async Task SyncFolderAsync(string mivotoFolderId, string localDir, CancellationToken disconnected, CloudEngine3 cloudEngine3, IProgressSplitter progressSplitter, string thisDisplay, FilterByObjectNameDelegate filterBy, FileConstraint thisConstraint, Action<string> retryLater, UntrackLocalPlaceholderDelegate untrackLocalPlaceholder)
        {
            // Pushes an upload status for the duration of the upload and removes it again in
            // finally, even when the upload fails.
            async Task<LsItem> uploadFileAsync(string filePath, long size, CancellationToken cancellationToken)
            {
                var display = Path.GetFileName(filePath) + " (" + GoodNumber.Format(size) + ")";
                _cloudSyncStatusStack.Push(new UploadInProgress(0, display, false));
                try
                {
                    return await UploadFileAsync(
                        _recoverMyfolderUsecase.RecoverMyfolder(mivotoFolderId),
                        filePath,
                        percent => _cloudSyncStatusStack.ReplaceLast(new UploadInProgress(percent, display, false)),
                        cancellationToken);
                }
                finally
                {
                    _cloudSyncStatusStack.Pop();
                }
            }

            disconnected.ThrowIfCancellationRequested();
            // isRoot is true only for the top-level folder list, and only that case collects role
            // tooltips.
            var (isRoot, remoteItems) = await GetRemoteItemsOf(mivotoFolderId, localDir, thisConstraint);

            // Local names are keyed ignoring case. If a folder and a file have the same name in
            // different case, the file entry replaces the folder entry, because files are added
            // second.
            var localItems = new Dictionary<string, LocalItem>(StringComparer.InvariantCultureIgnoreCase);
            var localDirInfo = new DirectoryInfo(localDir);
            foreach (var dir in localDirInfo.GetDirectories())
            {
                localItems[dir.Name] = new LocalItem { FullPath = dir.FullName, FileName = dir.Name, IsFolder = true };
            }
            foreach (var file in localDirInfo.GetFiles())
            {
                localItems[file.Name] = new LocalItem { FullPath = file.FullName, FileName = file.Name, IsFolder = false, FileSize = file.Length };
            }

            var pathAndRoleList = new List<(string, RoleWrapper)>();
            using (var subProgress = progressSplitter.Split(thisDisplay))
            {
                // The total counts both listings. A local item that matches a remote one is
                // counted through an extra PreAdd when it is removed. With 3 remote items, 2 local
                // items and 1 match, the total is 5: 3 remote steps, 1 match step and 1 extra.
                subProgress.SetCount(remoteItems.Count + localItems.Count);

                foreach (var remoteItem in remoteItems)
                {
                    subProgress.PreAdd(null);
                    var localItemPath = Path.Combine(localDir, remoteItem.name);
                    // Root entries get a tooltip even when the filter skips them in this pass.
                    if (isRoot)
                    {
                        pathAndRoleList.Add((localItemPath, remoteItem.Role));
                    }

                    var filterResult = filterBy?.Invoke(remoteItem.name);
                    if (filterResult == null)
                    {
                        continue;
                    }

                    if (remoteItem.IsFile)
                    {
                        var size = remoteItem.size ?? 0;
                        // The file exists on both sides. It leaves localItems so that the loop
                        // over local extras does not upload or delete it.
                        if (localItems.TryGetValue(remoteItem.name, out _))
                        {
                            if (localItems.Remove(remoteItem.name))
                            {
                                subProgress.PreAdd(null);
                            }

                            var localItemInfo = cloudEngine3.GetFileOrFolder(localItemPath);
                            // When the placeholder is in sync, the remote side wins and only
                            // differing metadata is refreshed. When it is not in sync, the local
                            // content was changed: it is compared by SHA-1 with the remote file
                            // and uploaded only if the hashes differ.
                            if (localItemInfo.IsPlaceholder)
                            {
                                if (localItemInfo.InSync == true)
                                {
                                    var fileIdentity = _fileIdentityConverterUsecase.Deserialize(localItemInfo.FileIdentity);
                                    if (size != fileIdentity.Size || remoteItem.modified_at != fileIdentity.ModifiedAt)
                                    {
                                        // Writing to a placeholder raises local change notices.
                                        // Untracking the path keeps those notices from cancelling
                                        // this pass.
                                        using (untrackLocalPlaceholder(localItemPath))
                                        {
                                            cloudEngine3.UpdateInSyncFilePlaceholderAndSetInSync(localItemPath,
                                                _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                                {
                                                    Id = remoteItem.id,
                                                    Size = size,
                                                    ModifiedAt = remoteItem.modified_at,
                                                    Constraint = remoteItem.Constraint
                                                }),
                                                size,
                                                DateTime.Parse(remoteItem.modified_at));
                                            await Task.Delay(100);
                                        }
                                    }
                                }
                                else
                                {
                                    var sha1Remote = await GetRemoteFileSha1Async(remoteItem.id);
                                    if (await _getSha1Usecase.GetSha1HashAsync(localItemPath) != sha1Remote)
                                    {
                                        try
                                        {
                                            _cloudFileUploader.Info("同期履歴ありのファイル CFS 変更: {0}", localItemPath);
                                            var replaced = await ReplaceNowAsync(localItemPath, remoteItem.id, mivotoFolderId, localItemInfo.FileLength, disconnected);
                                            using (untrackLocalPlaceholder(localItemPath))
                                            {
                                                cloudEngine3.UpdateFilePlaceholderAndSetInSync(localItemPath,
                                                    _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                                    {
                                                        Id = replaced.id,
                                                        Size = replaced.size ?? 0,
                                                        ModifiedAt = replaced.modified_at,
                                                        Constraint = remoteItem.Constraint
                                                    }),
                                                    replaced.size ?? 0,
                                                    DateTime.Parse(replaced.modified_at));
                                                await Task.Delay(100);
                                            }
                                        }
                                        catch (IOException ex)
                                        {
                                            _logger.Debug(ex, "アップロードでエラーが発生しました: {0}", localItemPath);
                                            // An IOException, for example from a file that is in
                                            // use, does not stop the pass. The file is queued for
                                            // the next iteration.
                                            retryLater(localItemPath);
                                        }
                                    }
                                    else
                                    {
                                        // Identical content only needs the in-sync mark again;
                                        // nothing is uploaded.
                                        cloudEngine3.UpdateInSync(localItemPath, true);
                                    }
                                }

                                // A pinned file that is not yet local gets its content fetched on
                                // the thread pool, so the pass does not block on it.
                                if (localItemInfo.Offline && localItemInfo.PinStatus == PinStatus.Pinned)
                                {
                                    await Task.Run(() => cloudEngine3.Hydrate(localItemPath));
                                }
                            }
                            else
                            {
                                // The local file has the remote name but is not a placeholder yet.
                                // Its content replaces the remote file without any hash
                                // comparison, and then it becomes an in-sync placeholder.
                                try
                                {
                                    _cloudFileUploader.Info("同期履歴なしのファイル CFS 変更: {0}", localItemPath);
                                    var replaced = await ReplaceNowAsync(localItemPath, remoteItem.id, mivotoFolderId, localItemInfo.FileLength, disconnected);
                                    using (untrackLocalPlaceholder(localItemPath))
                                    {
                                        cloudEngine3.ConvertFileToPlaceholderAndSetInSync(localItemPath,
                                            _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                            {
                                                Id = replaced.id,
                                                Size = replaced.size ?? 0,
                                                ModifiedAt = replaced.modified_at,
                                                Constraint = remoteItem.Constraint
                                            }),
                                            replaced.size ?? 0,
                                            DateTime.Parse(replaced.modified_at));
                                        await Task.Delay(100);
                                    }
                                }
                                catch (IOException ex)
                                {
                                    _logger.Debug(ex, "アップロードでエラーが発生しました: {0}", localItemPath);
                                    retryLater(localItemPath);
                                }
                            }
                        }
                        else
                        {
                            // A file that exists only remotely becomes an in-sync placeholder. Its
                            // bytes come later through FetchDataAsync.
                            using (untrackLocalPlaceholder(localItemPath))
                            {
                                cloudEngine3.CreateInSyncFilePlaceholder(localItemPath,
                                    _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                    {
                                        Id = remoteItem.id,
                                        Size = size,
                                        ModifiedAt = remoteItem.modified_at,
                                        Constraint = remoteItem.Constraint
                                    }),
                                    size,
                                    DateTime.Parse(remoteItem.modified_at));
                                await Task.Delay(100);
                            }
                        }
                    }
                    else
                    {
                        // Entries whose type is not "file" take this folder branch.
                        var syncThisFolder = true;
                        if (localItems.TryGetValue(remoteItem.name, out _))
                        {
                            if (localItems.Remove(remoteItem.name))
                            {
                                subProgress.PreAdd(null);
                            }

                            var localFolderInfo = cloudEngine3.GetFileOrFolder(localItemPath);
                            if (localFolderInfo.IsPlaceholder)
                            {
                                // An offline placeholder folder is not recursed into unless
                                // AlwaysFull is set, so its contents are left out of this pass.
                                if (localFolderInfo.Offline && !MivotoSettings.Default.AlwaysFull)
                                {
                                    syncThisFolder = false;
                                }
                            }
                            else
                            {
                                // A plain local folder with a remote match becomes a not-in-sync
                                // placeholder and is then recursed into.
                                using (untrackLocalPlaceholder(localItemPath))
                                {
                                    cloudEngine3.ConvertFolderToPlaceholderNotInSync(localItemPath,
                                        _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                        {
                                            Id = remoteItem.id,
                                            ModifiedAt = remoteItem.modified_at,
                                            IsFolder = true,
                                            Constraint = remoteItem.Constraint
                                        }));
                                    await Task.Delay(100);
                                }
                            }
                        }
                        else
                        {
                            using (untrackLocalPlaceholder(localItemPath))
                            {
                                cloudEngine3.CreateNotInSyncFolderPlaceholder(localItemPath,
                                    _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                    {
                                        Id = remoteItem.id,
                                        ModifiedAt = remoteItem.modified_at,
                                        IsFolder = true,
                                        Constraint = remoteItem.Constraint
                                    }),
                                    DateTime.Parse(remoteItem.modified_at),
                                    !MivotoSettings.Default.AlwaysFull);
                                await Task.Delay(100);
                            }
                            // A new remote-only folder is recursed into only when AlwaysFull is
                            // set. Otherwise it stays an empty placeholder.
                            if (!MivotoSettings.Default.AlwaysFull)
                            {
                                syncThisFolder = false;
                            }
                        }

                        if (syncThisFolder)
                        {
                            // The child gets the filter returned for its name and the constraint
                            // derived from its own. Its progress is a share of this folder's
                            // progress.
                            await SyncFolderAsync(remoteItem.id, localItemPath, disconnected, cloudEngine3, subProgress, remoteItem.name, filterResult, GetChild(remoteItem.Constraint), retryLater, untrackLocalPlaceholder);
                        }
                    }
                }

                var thisFolderInfo = cloudEngine3.GetFileOrFolder(localDir);
                if (thisFolderInfo.FileIdentity != null)
                {
                    _fileIdentityConverterUsecase.Deserialize(thisFolderInfo.FileIdentity);
                }

                // The local entries left here have no remote counterpart. They still go through
                // the same filter as the remote entries.
                foreach (var extra in localItems.Values)
                {
                    subProgress.PreAdd(null);
                    var filterResult = filterBy?.Invoke(extra.FileName);
                    if (filterResult == null)
                    {
                        continue;
                    }

                    var extraPath = extra.FullPath;
                    var extraInfo = cloudEngine3.GetFileOrFolder(extraPath);
                    // Where adding is allowed, a local item that is not a placeholder is new and
                    // gets uploaded. Otherwise the item is deleted locally: either the folder does
                    // not allow additions, or it is a placeholder whose remote object has
                    // disappeared.
                    if (thisConstraint.CanAdd && !extraInfo.IsPlaceholder)
                    {
                        if (extra.IsFolder)
                        {
                            // The folder is created remotely first, so its new id can be stored on
                            // the local folder. The recursion then uses CanAll for its contents,
                            // while the folder's own identity keeps the derived constraint.
                            var createdFolder = await _createFolderWebApi.Value.CreateFolderAsync(extra.FileName, _recoverMyfolderUsecase.RecoverMyfolder(mivotoFolderId), disconnected);
                            using (untrackLocalPlaceholder(extraPath))
                            {
                                cloudEngine3.ConvertFolderToPlaceholderNotInSync(extraPath,
                                    _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                    {
                                        Id = createdFolder.id,
                                        ModifiedAt = createdFolder.modified_at,
                                        IsFolder = true,
                                        Constraint = GetChild(thisConstraint)
                                    }));
                            }
                            await SyncFolderAsync(createdFolder.id, extraPath, disconnected, cloudEngine3, subProgress, createdFolder.name, filterResult, FileConstraint.CanAll, retryLater, untrackLocalPlaceholder);
                        }
                        else
                        {
                            try
                            {
                                _cloudFileUploader.Info("新規ファイル CFS アップロード: {0}", extraPath);
                                var uploaded = await uploadFileAsync(extraPath, extra.FileSize, disconnected);
                                using (untrackLocalPlaceholder(extraPath))
                                {
                                    cloudEngine3.ConvertFileToPlaceholderAndSetInSync(extraPath,
                                        _fileIdentityConverterUsecase.Serialize(new FileIdentity
                                        {
                                            Id = uploaded.id,
                                            Size = uploaded.size ?? 0,
                                            ModifiedAt = uploaded.modified_at,
                                            Constraint = GetChild(thisConstraint)
                                        }),
                                        uploaded.size ?? 0,
                                        DateTime.Parse(uploaded.modified_at));
                                    // As after the other placeholder writes: the notices of this
                                    // one are still filtered out, and cancel no upload that follows.
                                    await Task.Delay(100);
                                }
                            }
                            catch (IOException ex)
                            {
                                _logger.Debug(ex, "アップロードでエラーが発生しました: {0}", extraPath);
                                retryLater(extraPath);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            _cloudFileDelete.Info("ローカル削除を実行 (読み取り専用フォルダーへの書き込み、あるいは、リモートでの削除につき) {0}", extra.FullPath);
                            // A recursive untrack covers the notices from every item deleted under
                            // the path.
                            using (untrackLocalPlaceholder(extra.FullPath, true))
                            {
                                await Task.Run(async () => await cloudEngine3.DeleteRecursivelyAsync(extra.FullPath));
                                await Task.Delay(100);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed local delete is logged and not retried; the next pass that
                            // reaches this folder sees the item again.
                            _logger.Debug(ex, "削除でエラーが発生: {0}", extra.FullPath);
                        }
                    }
                }

                // The folder is marked in sync only after all its children are handled. An
                // exception before this point leaves it marked not in sync.
                using (untrackLocalPlaceholder(localDir))
                {
                    cloudEngine3.UpdateInSync(localDir, true);
                }
            }

            if (pathAndRoleList.Any())
            {
                _driveHelper.SetTooltips(pathAndRoleList.Select(pair =>
                    (pair.Item1, string.Format(Strings2.Tooltip, Path.GetFileName(pair.Item1), ConvertRoleToString(pair.Item2)))), _mutexSource);
            }
        }

        /// <summary>
        /// FileSize is set only for files and is used for the upload progress text.
        /// </summary>
        private class LocalItem
        {
            public string FullPath { get; internal set; }
            public string FileName { get; internal set; }
            public bool IsFolder { get; internal set; }
            public long FileSize { get; internal set; }
        }
        /// <summary>
        /// The role number is looked up as a resource key suffix. None (-1) marks non-root items,
        /// and Owner (0) is used for the personal folder.
        /// </summary>
        private class RoleWrapper
        {
            public RoleWrapper(int role)
            {
                Value = role;
            }
            public static readonly RoleWrapper None = new RoleWrapper(-1);
            public static readonly RoleWrapper Owner = new RoleWrapper(0);
            public int Value { get; }
        }
        /// <summary>
        /// Pairs a listing entry with the constraint and role that apply to it. IsFolder and IsFile
        /// compare the type text exactly, so any other type counts as neither.
        /// </summary>
        private class RemoteItemConstraint
        {
            private readonly LsItem _lsItem;

            public RemoteItemConstraint(LsItem lsItem, FileConstraint fileConstraint, RoleWrapper role)
            {
                _lsItem = lsItem;
                Constraint = fileConstraint;
                Role = role;
            }

            public FileConstraint Constraint { get; }
            public string id => _lsItem.id;
            public string name => _lsItem.name;
            public string type => _lsItem.type;
            public string modified_at => _lsItem.modified_at;
            public long? size => _lsItem.size;
            public bool IsFolder => (type == "folder");
            public bool IsFile => (type == "file");

            public RoleWrapper Role { get; }
        }

        /// <summary>
        /// For the top-level folder id, builds the root entries (personal folder plus projects)
        /// and, as side effects, updates shell menu rules and the home and project predicates. Any
        /// other folder id is listed with the derived constraint, names are normalized, and entries
        /// whose names are equal ignoring case are reduced to the one with the lowest id:
        /// "Report.txt" with id "b2" and "report.txt" with id "a1" keep only "a1".
        /// </summary>
        private async Task<(bool,List<RemoteItemConstraint>)> GetRemoteItemsOf(string mivotoFolderId, string localDir, FileConstraint thisConstraint)
        {
            var remoteItems = new List<RemoteItemConstraint>();

            if (mivotoFolderId == MivotoClient.ProjectsFolderId)
            {
                var rootFolderItems = await _getFolderNodesByIdApi.Value.GetFolderNodesById(MivotoClient.ProjectListId);
                var idToPermissions = new Dictionary<string, Permissions>();

                if (!_mivotoClient.Value.IsVisitorOrPartner) {
                    // Visitors and partners get no personal folder entry. For everyone else it
                    // goes first, with default permissions and the current time as modified_at.
                    remoteItems.Insert(0, new RemoteItemConstraint(lsItem: new LsItem
                        {
                            id = MivotoClient.MyFolderId,
                            name = Strings2.マイフォルダ,
                            type = "folder",
                            modified_at = DateTime.Now.ToString(CultureInfo.InvariantCulture)
                        },
                        fileConstraint: FileConstraint.MyFolder,
                        role: RoleWrapper.Owner));

                    idToPermissions[MivotoClient.MyFolderId] = Permissions.DefaultPermissions;
                }

                // Project entries take their constraint from the user's role in the project, and
                // they also carry the current time as modified_at.
                remoteItems.AddRange(rootFolderItems.Select(node => new RemoteItemConstraint(lsItem: new LsItem
                    {
                        id = node.id,
                        name = node.name,
                        type = node.type,
                        modified_at = DateTime.Now.ToString(CultureInfo.InvariantCulture)
                    }, fileConstraint: ConvertRoleToFileConstraint(node.my_role), role: new RoleWrapper(node.my_role))
                    ));

                Array.ForEach(rootFolderItems, node =>
                    {
                        idToPermissions[node.id] = node.my_permissions;
                    }
                );

                var updateMivotoShellMenu = _updateMivotoShellMenu.Value;
                
                // Each root entry gets three path rules, one each for add, modify and delete,
                // built from its permissions. One more rule removes the upload feature recursively
                // from the root itself. With 4 entries, 13 rules are sent.
                updateMivotoShellMenu.UpdateMivotoShellMenu(remoteItems.SelectMany(remoteItem =>
                {
                    return new[]
                    {
                        PathMasking.ChildAdd,
                        PathMasking.ChildModify,
                        PathMasking.ChildDelete
                    }.Select(pathMasking => new PathModel
                        {
                            PathPrefix = Path.Combine(localDir, remoteItem.name),
                            Features = updateMivotoShellMenu.GetFeaturesOfPathModel(
                                idToPermissions.TryGetValue(remoteItem.id, out var permissions) ? permissions : Permissions.DefaultPermissions,
                                pathMasking
                            ),
                            PathMasking = pathMasking
                        });
                }).Concat(new PathModel[] {
                    new PathModel {
                        PathPrefix = localDir,
                        Features = "-" + MivotoFeatures.Upload.Method,
                        PathMasking = PathMasking.ChildModify | PathMasking.ChildAdd | PathMasking.Recursive
                    },
                }).ToArray());
                {
                    // Each root listing replaces the predicates with a snapshot of the current
                    // project ids.
                    var projectIdList = rootFolderItems.Select(it => it.id).ToArray();

                    _isHomeFolder = id => id == MivotoClient.MyFolderId;
                    _isProjectFolder = id => projectIdList.Contains(id);
                }

                return (true, remoteItems);
            }
            else
            {
                var itemsInFolder = await _lsApi.Value.LsAllAsync(mivotoFolderId);

                remoteItems.AddRange(itemsInFolder
                    .Select(NormalizeItemName)
                    .Select(remoteItem => new RemoteItemConstraint(remoteItem, GetChild(thisConstraint), RoleWrapper.None))
                    .GroupBy(it => it.name.ToLowerInvariant())
                    .Select(group => group.OrderBy(one => one.id).First()));
                
                return (false, remoteItems);
            }
        }

        private LsItem NormalizeItemName(LsItem item)
        {
            return new LsItem
            {
                id = item.id,
                name=NormalizeFileName(item.name),
                type = item.type,
                modified_at = item.modified_at,
                size = item.size
            };
        }

        /// <summary>
        /// Replaces the characters that Windows does not allow in names with underscores and trims
        /// trailing dots and spaces: "a:b?. " becomes "a_b_". Names that differ only in these
        /// characters end up equal and are then reduced to one entry.
        /// </summary>
        private string NormalizeFileName(string name)
        {
            return name
                .Replace("\\", "_")
                .Replace("/", "_")
                .Replace(":", "_")
                .Replace("*", "_")
                .Replace("?", "_") // NOT full-width
                .Replace("\"", "_")
                .Replace("<", "_")
                .Replace(">", "_")
                .Replace("|", "_")
                .TrimEnd('.',' ');
        }


        /// <summary>
        /// Ignores the name and returns a filter that, when called, gives PassAll again. It never
        /// returns null, so every descendant passes.
        /// </summary>
        private static FilterByObjectNameDelegate PassAll(string any) => (a) => PassAll(a);

        /// <summary>
        /// Looks up the "Role" resource plus the number, so role 2 uses "Role2". If there is none,
        /// "RoleElse" is used, and if that is missing too, the text is empty.
        /// </summary>
        private string ConvertRoleToString(RoleWrapper role)
        {
            return (Strings2.ResourceManager.GetObject($"Role{role.Value}") as string
                ?? Strings2.ResourceManager.GetObject("RoleElse")?.ToString()
                ?? "");
        }

        /// <summary>
        /// A child gets the parent's DescendantFlags as both its own flags and its descendant
        /// flags. Below the first level, the constraint stays the same all the way down.
        /// </summary>
        private FileConstraint GetChild(FileConstraint constraint)
        {
            return new FileConstraint {
                Flags = constraint.DescendantFlags,
                DescendantFlags = constraint.DescendantFlags,
            };
        }

        /// <summary>
        /// Roles 0 to 2 can edit, role 5 can upload, and every other value, 3 and 4 included, is
        /// view-only.
        /// </summary>
        private FileConstraint ConvertRoleToFileConstraint(int my_role)
        {
            switch (my_role)
            {
                case 0:
                case 1:
                case 2:
                    return FileConstraint.EditorOrGreater;
                case 5:
                        return FileConstraint.Uploader;
                case 3:
                case 4:
                default:
                    return FileConstraint.Viewer;
            }
        }

        private async Task<string> GetRemoteFileSha1Async(string id)
        {
            var sha1HashText = await _sha1HashLowerTextApi.Value.Sha1HashLowerTextAsync(id);
            return sha1HashText;
        }

        /// <summary>
        /// The returned task completes when the token is cancelled. If the token is already
        /// cancelled, Register runs the callback at once.
        /// </summary>
        private static Task ToTask(CancellationToken disconnected)
        {
            TaskCompletionSource<Unit> cts = new TaskCompletionSource<Unit>();
            disconnected.Register(() => { cts.SetResult(Unit.Default); });
            return cts.Task;
        }

        /// <summary>
        /// Uploads new content for an existing remote file through FileModifier. All part readers
        /// share one open stream under a lock, and each reader seeks to its own position before it
        /// reads. Resume data is neither supplied nor stored, so each call starts the upload from
        /// the beginning. The upload status stays pushed until the call ends.
        /// </summary>
        private async Task<LsItem> ReplaceNowAsync(string filePath, string fileId, string parentId, long size, CancellationToken cancellationToken)
        {
            var display = Path.GetFileName(filePath) + " (" + GoodNumber.Format(size) + ")";
            _cloudSyncStatusStack.Push(new UploadInProgress(0, display, false));
            try
            {
                using (var file = File.OpenRead(filePath)) {
                    var fileLock = new Object();

                    // A reader for the window that starts at partOffset and is partLength long.
                    // With offset 0, length 10 and count 8192, the first read returns at most 10
                    // bytes. After that the window is empty, so a read asks for 0 bytes and
                    // returns 0, which ends the part.
                    FileModifier.ForwardReader ForwardReaderOf(long partOffset, long partLength)
                    {
                        var fileMin = partOffset;
                        var fileMax = fileMin + partLength;
                        return new FileModifier.ForwardReader
                        {
                            Close = () => { },
                            Read = (buffer, offset, count) =>
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                var length = Convert.ToInt32(Math.Min(fileMax - fileMin, (long)count));

                                lock (fileLock) {
                                    file.Position = fileMin;
                                    var read = Math.Max(0, file.Read(buffer, offset, length));
                                    fileMin = file.Position;
                                    return read;
                                }
                            }
                        };
                    }
                    var fileModifiedResult = await _fileModifier.ModifyFileAsync(new FileModifier.Arg
                    {
                        FileId = fileId,
                        FileName = Path.GetFileName(filePath),
                        FileSize = size,
                        OnProgress = percent=> _cloudSyncStatusStack.ReplaceLast(new UploadInProgress((int)(100F * percent), display, false)),
                        ParentId = _recoverMyfolderUsecase.RecoverMyfolder(parentId),
                        GetS3KeyAsync = async () => null,
                        SetS3KeyAsync = async it => { },
                        GetPartsAsync = async () => null,
                        SetPartsAsync = async it => { },
                        GetMD5HashAsync = async (offset, length) => {
                            // Each part's MD5 is computed over its own window on the thread pool
                            // and returned as Base64.
                            return await Task.Run(() => Convert.ToBase64String(ComputeMd5Hash(ForwardReaderOf(offset, length))));
                        },
                        GetForwardReader = part => ForwardReaderOf(part.PartOffset, part.PartLength),
                        UserCancel = cancellationToken
                    });
                    return new LsItem
                    {
                        id = fileModifiedResult.id,
                        name = fileModifiedResult.name,
                        modified_at = fileModifiedResult.modified_at,
                        size = fileModifiedResult.size,
                        type = fileModifiedResult.type,
                    };
                }
            }
            finally
            {
                _cloudSyncStatusStack.Pop();
            }
        }

        /// <summary>
        /// Hashes the reader's bytes until a read returns 0 or less, then finishes the hash. The
        /// reader is closed even if a read throws.
        /// </summary>
        private static byte[] ComputeMd5Hash(FileModifier.ForwardReader forwardReader)
        {
            const int BUFFERSIZE = 8192;
            var buf = new byte[BUFFERSIZE];

            try
            {
                using (var md5 = MD5.Create()) {
                    while (true) {
                        var n = forwardReader.Read(buf, 0, BUFFERSIZE);
                        if (n <= 0) {
                            md5.TransformFinalBlock(buf, 0, 0);
                            return md5.Hash;
                        }
                        else {
                            md5.TransformBlock(buf, 0, n, null, 0);
                        }
                    }
                }
            }
            finally
            {
                forwardReader.Close();
            }
        }

        /// <summary>
        /// Runs one upload into the given folder while a poller reports progress every 333 ms. The
        /// poller stops when the upload is done or when the source is cancelled in finally.
        /// Progress is the uploaded byte count over the file size: 50 MB of 200 MB gives 25. A size
        /// of 0 is treated as 1, so no division by zero occurs. Afterwards the created id of the
        /// first file is used to fetch the stored file info.
        /// </summary>
        private async Task<LsItem> UploadFileAsync(string folderId, string filePath, Action<int> progress, CancellationToken cancellationToken)
        {
            var uploader = _uploaderFactory();
            var upRoot = new UpRoot
            {
                RootId = Guid.NewGuid(),
                RootParentId = folderId,
                RootFilePath = filePath
            };
            var cts = new CancellationTokenSource();
            Task.Run(async () =>
                {
                    while (true)
                    {
                        await Task.Delay(333);
                        if (upRoot.Done || cts.IsCancellationRequested)
                        {
                            break;
                        }

                        var upFiles = upRoot.UploadStartingWith.Value;

                        if (upFiles.Any())
                        {
                            var upFile = upFiles.First();
                            progress((int)(upFile.UploadProgress.Value * 100f / Math.Max(1, upFile.FileSize)));
                        }
                    }
                }
            );
            try
            {
                await uploader.StartAsync(upRoot, new ProgressReporter { UserCancel = cancellationToken });
            }
            finally
            {
                cts.Cancel();
            }

            var itemId = upRoot.Files[0].FileIdCreated.Value;
            var fileInfo = await Task.Run(() => _getFileInfo2Api.Value.GetFileInfo2(false, itemId));

            return new LsItem
            {
                id = fileInfo.id,
                name = fileInfo.name,
                modified_at = fileInfo.modified_at,
                size = fileInfo.size,
                type = fileInfo.type
            };
        }
        /// <summary>
        /// Returns null until the engine connects, and again after the engine scope ends.
        /// </summary>
        public Func<string, MivotoObjectInfo> GetMivotoObjectInfo { get; private set; } = 
            (_ => null);

        /// <summary>
        /// Has no effect on this engine.
        /// </summary>
        public void TriggerReregister()
        {
        }

        /// <summary>
        /// Has no effect on this engine.
        /// </summary>
        public void TriggerCacheReset()
        {
        }

        /// <summary>
        /// Because TrySetResult is used, repeated calls before the loop consumes the trigger count
        /// as one full pass. A request made during a pass waits until the next trigger wait.
        /// antiConflictOptions is not used.
        /// </summary>
        public void TriggerFullSync(AntiConflictOptions antiConflictOptions = null)
        {
            _syncTrigger.TrySetResult(new SyncOpts { SyncMode = SyncMode.Full });
        }

        /// <summary>
        /// Each call races the trigger, the disconnect, the optional local task and a new timer.
        /// The checks run in that order: a trigger yields its options, a disconnect yields Exit, a
        /// local change yields a local-changes pass, and otherwise the timer yields a remote-events
        /// poll.
        /// </summary>
        private WaitForTriggerDelegate CreateWaitForTrigger(Task onDisconnected,
            TimeSpan timeout,
            Func<SyncOpts> getRemoteChanged,
            Func<SyncOpts> getLocalChanged)
        {
            return async fromLocal =>
            {
                var fromTrigger = _syncTrigger.Task;
                var timerTick = Task.Delay(timeout);
                var any = (await Task.WhenAny(new Task[] { fromTrigger, onDisconnected, fromLocal, timerTick }.Where(it => it != null).ToArray()));
                if (any == fromTrigger)
                {
                    // A new source is installed before returning, so the next wait needs a new
                    // TriggerFullSync call.
                    _syncTrigger = new TaskCompletionSource<SyncOpts>();
                    return fromTrigger.Result;
                }
                else if (any == onDisconnected)
                {
                    return new SyncOpts { SyncMode = SyncMode.Exit };
                }
                else if (any == fromLocal)
                {
                    return getLocalChanged();
                }
                else {
                    return getRemoteChanged();
                }
            };
        }
        
        /// <summary>
        /// Keeps one primary status at the bottom and secondary statuses (uploads) pushed on top.
        /// Publish reports the top entry as primary if it is one; otherwise it reports the newest
        /// primary together with the top secondary. Example: Reset(in progress) and then
        /// Push(upload) gives in progress plus upload; Pop gives in progress with no secondary.
        /// </summary>
        class CloudSyncStatusStack
        {
            public event Action<IPrimaryCloudSyncStatus> OnPrimary;
            public event Action<ISecondaryCloudSyncStatus> OnSecondary;

            private readonly List<ICloudSyncStatus> _list = new List<ICloudSyncStatus>();

            /// <summary>
            /// Clears any pushed statuses and announces the new primary with an empty secondary.
            /// </summary>
            public void Reset(IPrimaryCloudSyncStatus one)
            {
                _list.Clear();
                _list.Add(one);
                OnPrimary?.Invoke(one);
                OnSecondary?.Invoke(null);
            }
            private void Publish()
            {
                if (_list.Any())
                {
                    if (_list.Last() is IPrimaryCloudSyncStatus primary)
                    {
                        OnPrimary?.Invoke(primary);
                        OnSecondary?.Invoke(null);
                    }
                    else if (_list.Last() is ISecondaryCloudSyncStatus secondary)
                    {
                        OnPrimary?.Invoke(_list.OfType<IPrimaryCloudSyncStatus>().Last());
                        OnSecondary?.Invoke(secondary);
                    }
                }
            }

            public void Push(ICloudSyncStatus one)
            {
                _list.Add(one);
                Publish();
            }

            /// <summary>
            /// Pop and ReplaceLast require a non-empty list; on an empty one the index access
            /// throws ArgumentOutOfRangeException.
            /// </summary>
            public void Pop()
            {
                _list.RemoveAt(_list.Count - 1);
                Publish();
            }

            public void ReplaceLast(ICloudSyncStatus one)
            {
                _list[_list.Count - 1] = one;
                Publish();
            }
        }
    }
}

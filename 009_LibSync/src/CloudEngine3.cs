/*
 * Manages placeholder files and folders under one connected Windows Cloud Files sync root. It
 * creates, converts, updates, pins, hydrates, dehydrates, reverts and deletes them, and reads
 * their state back as LocalFileItem objects. Most operations open a handle with GetHFILE or
 * GetHFILE3, hand it to a Cf* call, throw on a failed HRESULT, and then notify the shell with
 * SHChangeNotify so Explorer refreshes the path. The connection key, root path, cancellation
 * source and held object are fixed by the constructor and shared by every call. Dispose cancels
 * the source and disconnects the sync root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LibSync.Helpers;
using NLog;
using Vanara.Extensions;
using Vanara.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;
using static Vanara.PInvoke.Kernel32;
using static Vanara.PInvoke.Shell32;

namespace LibSync
{
    /// <summary>
    ///     Cloud Files API 3回目の挑戦
    /// </summary>
    public class CloudEngine3 : IDisposable
    {
        /// <summary>
        /// Key of the sync-root connection this engine works against; in this class it is read only
        /// by Dispose, which passes it to CfDisconnectSyncRoot.
        /// </summary>
        private readonly CF_CONNECTION_KEY _connectionKey;
        /// <summary>
        /// Prefix that the three placeholder-creating methods require every target path to start
        /// with; the test is a plain string comparison, not a resolved-folder check.
        /// </summary>
        private readonly string _rootDir;
        private readonly Guid _providerId;
        /// <summary>
        /// Holds a reference to the caller's object so it stays reachable while the engine is
        /// connected; Dispose drops it only after a successful disconnect.
        /// </summary>
        private object _antiGcHolder;
        /// <summary>
        /// Cancelled by Dispose before the disconnect, so anything observing its token sees
        /// cancellation even if the disconnect then fails.
        /// </summary>
        private readonly CancellationTokenSource _cancelSource;
        private ILogger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only at the very end of Dispose, so a failed disconnect leaves it false and a later
        /// Dispose call retries the cancel and disconnect.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Fixed at construction and exposed read-only.
        /// </summary>
        public bool AlwaysFull { get; }

        /// <summary>
        /// Only stores the arguments; no native call is made here, so the connection key must
        /// already belong to a connected sync root.
        /// </summary>
        public CloudEngine3(CF_CONNECTION_KEY connectionKey, string rootDir, Guid providerId, object antiGcHolder, CancellationTokenSource cancelSource, bool alwaysFull)
        {
            this._connectionKey = connectionKey;
            this._rootDir = rootDir;
            this._providerId = providerId;
            this._antiGcHolder = antiGcHolder;
            this._cancelSource = cancelSource;
            this.AlwaysFull = alwaysFull;
        }


        public void Dispose()
        {
            // A second Dispose after a successful one returns at once without touching the
            // connection again.
            if (this._disposed)
                return;
            // Cancellation comes first so that pending work stops before the connection it depends
            // on is torn down.
            _cancelSource.Cancel();


            // On failure the HRESULT is logged in eight-digit hex and rethrown, which leaves
            // _disposed false and the held object still referenced.
            var hr = CldApi.CfDisconnectSyncRoot(this._connectionKey);
            if (hr.Failed)
            {
                this._log.Warn(hr.GetException(), $"CldApi.CfDisconnectSyncRoot エラー 0x{(int)hr:X8}");
                throw hr.GetException();
            }

            this._antiGcHolder = null;
            this._disposed = true;
        }


     
        /// <summary>
        /// Opens a path for the Cf* calls, choosing the API by attribute: directories go through
        /// CfOpenFileWithOplock, files through CreateFile with no access rights and no sharing.
        /// UpdatePlaceholder, UpdatePinStatus, Hydrate, Dehydrate, the convert methods and the
        /// delete helpers all use it.
        /// </summary>
        private FileOrDir GetHFILE(string path)
        {
            var hr = Kernel32.GetFileAttributes(path);
            // The directory branch throws on a failed open instead of returning an invalid handle,
            // so callers' IsInvalid checks only ever see a failed file open.
            if ((hr & FileFlagsAndAttributes.FILE_ATTRIBUTE_DIRECTORY) != 0)
            {
                CldApi.CfOpenFileWithOplock(path, CF_OPEN_FILE_FLAGS.CF_OPEN_FILE_FLAG_NONE, out var connectionKey1).ThrowIfFailed();
                return new FileOrDir(connectionKey1);
            }

            // CreateFile failure is not thrown here; the returned wrapper is invalid and callers
            // check IsInvalid themselves.
            return new FileOrDir(Kernel32.CreateFile(path,
                default(Kernel32.FileAccess),
                FileShare.None, null,
                FileMode.Open,
                FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL));

        }


        /// <summary>
        ///     Vanaraの<see cref="CldApi.CfUpdatePlaceholder" /> にバグがあるので。
        /// </summary>
        // HRESULT CfUpdatePlaceholder(
        //     [in] HANDLE FileHandle,
        //     [optional] const CF_FS_METADATA *FsMetadata,
        //     [optional] LPCVOID FileIdentity,
        //     DWORD FileIdentityLength,
        //     [optional] const CF_FILE_RANGE *DehydrateRangeArray,
        //     DWORD DehydrateRangeCount,
        //     [in] CF_UPDATE_FLAGS UpdateFlags,
        //     [optional] USN *UpdateUsn,
        //     [optional] LPOVERLAPPED Overlapped
        // );
        [DllImport("cldapi.dll", EntryPoint = "CfUpdatePlaceholder", ExactSpelling = true), PInvokeData("cfapi.h", MSDNShortId = "13F2BF9A-505F-4CFB-B008-7DDE85A3C581")]
        public static extern HRESULT CfUpdatePlaceholderVar2(HFILE FileHandle, [Optional] IntPtr FsMetadata, [Optional] IntPtr FileIdentity, uint FileIdentityLength, [Optional] IntPtr DehydrateRangeArray, uint DehydrateRangeCount, CF_UPDATE_FLAGS UpdateFlags, [Optional] IntPtr UpdateUsn, [Optional] IntPtr Overlapped);


        /// <summary>
        /// ファイルまたはフォルダーのオブジェクトを得ます。
        /// ファイルが見つからない場合は Nullを返します。
        /// </summary>
        /// <param name="fileHandle">ファイルハンドル</param>
        /// <param name="filePath">ファイルのパス (ファイルハンドルのファイルパス)</param>
        /// <returns></returns>
        private LocalFileItem GetFileOrFolderOf(FileOrDir fileHandle, string filePath)
        {
            // An unopened handle means the path could not be opened, and null is returned;
            // GetFilesAsync relies on this to skip such entries.
            if (fileHandle.IsInvalid)
                return null;

            // A failed information query throws from the thread's last Win32 error instead of
            // returning a partial item.
            if (!GetFileInformationByHandle(fileHandle, out var info))
            {
                GetLastError().ThrowIfFailed();
            }

            var fileIndex = GetFileIndexOf(info);
            // The reparse-point bit only marks a candidate placeholder; CfGetPlaceholderInfo below
            // confirms it, and a non-cloud reparse point falls through to the plain-file result.
            var isPlaceholder = (info.dwFileAttributes & FileFlagsAndAttributes.FILE_ATTRIBUTE_REPARSE_POINT) != 0;
            var isOffline = (info.dwFileAttributes & FileFlagsAndAttributes.FILE_ATTRIBUTE_OFFLINE) != 0;
            // Combines the two 32-bit halves of the size; nFileSizeHigh = 1 and nFileSizeLow = 16
            // give (1 << 32) | 16 = 4,294,967,312 bytes.
            var fileLength = (long)info.nFileSizeHigh << 32 | info.nFileSizeLow;

            if (isPlaceholder)
            {
                try
                {
                    // Reads the basic placeholder record to obtain the file identity, pin state
                    // and in-sync state in one call.
                    var placeholderInfo = CfGetPlaceholderInfo<CF_PLACEHOLDER_BASIC_INFO>(fileHandle);
                    // InSync is tri-state: IN_SYNC maps to true, NOT_IN_SYNC to false, and any
                    // other state to null.
                    return new LocalFileItem
                    {
                        FilePath = filePath,
                        FileLength = fileLength,
                        IsPlaceholder = true,
                        FileIdentity = placeholderInfo.FileIdentity,
                        PinStatus = placeholderInfo.PinState,
                        InSync = placeholderInfo.InSyncState == CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC ? true :
                            placeholderInfo.InSyncState == CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_NOT_IN_SYNC ? false : (bool?)null,
                        Offline = isOffline,
                    };
                }
                // ERROR_NOT_A_CLOUD_FILE (0x8007017C) 無効なクラウド フィルター役を使用しようとしました。
                // このWin32例外はReparse attributeがセットされていても、クラウドファイルではない(0xC000 IO_REPARSE_TAG_RESERVED_ZERO)場合に発生する
                catch (Win32Exception e) when (e.NativeErrorCode == WinErrors.ERROR_NOT_A_CLOUD_FILE)
                {
                }
            }

            // Without placeholder data, pin status is derived from attribute bits: both bits give
            // Excluded, only PINNED gives Pinned, only UNPINNED gives Unpinned, neither gives
            // Unspecified. IsPlaceholder and FileIdentity keep their defaults in this result.
            var isPinned = (info.dwFileAttributes & FileFlagsAndAttributes.FILE_ATTRIBUTE_PINNED) != 0;
            var isUnpinned = (info.dwFileAttributes & FileFlagsAndAttributes.FILE_ATTRIBUTE_UNPINNED) != 0;

            return new LocalFileItem
            {
                FilePath = filePath,
                FileLength = fileLength,
                PinStatus = isPinned && isUnpinned ? PinStatus.Excluded :
                isPinned ? PinStatus.Pinned :
                isUnpinned ? PinStatus.Unpinned :
                PinStatus.Unspecified,
                Offline = isOffline
            };
        }


        /// <summary>
        /// ファイルまたはフォルダーのオブジェクトを得ます。
        /// ファイルが見つからない場合は Nullを返します。
        /// </summary>
        /// <param name="fileOrFolderPath"></param>
        /// <returns></returns>
        public LocalFileItem GetFileOrFolder(string fileOrFolderPath)
        {
            // 256文字以上の場合は func GetHFILEが失敗してしまう

            using (var fileHandle = GetHFILE3(fileOrFolderPath))
            {
                // The handle is closed as soon as the item is built; the returned LocalFileItem
                // holds no open handle.
                return GetFileOrFolderOf(fileHandle, fileOrFolderPath);
            }
        }


        /// <summary>
        /// フォルダー、ファイルを開き、ファイルハンドルを取得する。
        /// フォルダー内のすべてのファイルを列挙するとき、他のファイルがロックされて、動作が中断されないように
        /// する。 
        /// アクセス権を要求せずに開く。
        /// </summary>
        /// <param name="path">フォルダーやファイルのパス、256文字以上の場合失敗する。</param>
        /// <returns>ロックしているアプリケーションがあっても、大体成功する。</returns>
        private FileOrDir GetHFILE3(string path)
        {
            // Requests no access rights and shares read, write and delete, so the open succeeds
            // while other processes or the cloud filter hold the item. FILE_FLAG_BACKUP_SEMANTICS
            // is what lets CreateFile open a directory, which makes this helper work for folders
            // and files alike. On failure it returns an invalid handle rather than throwing.
            return new FileOrDir(Kernel32.CreateFile(path,
                default(Kernel32.FileAccess),
                    // クラウド処理が続けて動作するときのため、開ける
                FileShare.ReadWrite | FileShare.Delete,
                null,
                FileMode.Open,
                FileFlagsAndAttributes.FILE_FLAG_BACKUP_SEMANTICS,
                default));
        }

        /// <summary>
        /// GetFileInformationByHandle で渡されたBY_HANDLE_FILE_INFORMATION からファイルIndexを得ます。
        /// </summary>
        /// <param name="fileInfo">ファイル情報</param>
        /// <returns></returns>
        private static long GetFileIndexOf(BY_HANDLE_FILE_INFORMATION fileInfo)
        {
            // Joins the two halves of the file index into one 64-bit value; nFileIndexHigh = 2 and
            // nFileIndexLow = 5 give 0x0000000200000005, which is 8,589,934,597.
            return (fileInfo.nFileIndexLow & 0x00000000FFFFFFFF) | ((long)fileInfo.nFileIndexHigh << 32);
        }

        /// <summary>
        /// ファイル更新を示さないので、これを使用する。
        /// </summary>
        /// <param name="fileHandle"></param>
        /// <returns></returns>
        private static long GetUsn(FileOrDir fileHandle)
        {
            // FSCTL_READ_FILE_USN_DATA fills a USN_RECORD_V2 for the open handle, and its Usn
            // field is returned; ConvertToPlaceholder falls back to this when conversion reports a
            // USN of 0.
            var res = DeviceIoControl<USN_RECORD_V2>(fileHandle, IOControlCode.FSCTL_READ_FILE_USN_DATA, out var usn);
            return usn.Usn;
        }


        /// <summary>
        /// 指定したフォルダー直下のファイルを取得する。
        /// </summary>
        /// <param name="dir">スキャンするフォルダー</param>
        /// <returns>ファイルリスト</returns>
        public async Task<List<LocalFileItem>> GetFilesAsync(string dir)
        {
            // The blocking enumeration and handle opens run on a pool thread so the caller is not
            // blocked.
            return await Task.Run(async () =>
            {
                var files = new List<LocalFileItem>();
                // Lists only the immediate children, subfolders first and then files, so the
                // result keeps that order.
                foreach (var fileRecord in Directory.GetDirectories(dir).Concat(Directory.GetFiles(dir)))
                {

                    // フォルダー、ファイルを開く。
                    using (var fileHandle = GetHFILE3(fileRecord))
                    {
                        // ファイルメタデータ取得
                        var fileMeta = GetFileOrFolderOf(fileHandle, fileRecord);

                        // An entry that cannot be opened is skipped, but an exception raised after
                        // the open, for example by the information query, still fails the whole
                        // listing.
                        if (fileMeta != null)
                        {
                            files.Add(fileMeta);
                        }
                    }
                }

                return files;
            });
        }


        /// <summary>
        /// ローカルの read-only 仮想ファイルを作ります。
        /// </summary>
        /// <param name="fileOrFolderPath">フルパス</param>
        /// <param name="fileIdentity">ファイルIdentity</param>
        /// <param name="fileSize">ファイルのサイズ</param>
        /// <param name="attributes">フォルダーやファイル属性 Directoryの場合はフォルダー</param>
        /// <param name="changeTime">ファイル変更時刻</param>
        /// <param name="inSync">InSync状態にする場合はTrue。</param>
        /// <exception cref="T:System.ComponentModel.Win32Exception"></exception>
        public void CreatePlaceholder(string fileOrFolderPath, byte[] fileIdentity, long fileSize, FileAttributes attributes, DateTime changeTime, bool inSync)
        {
            // Rejects paths outside the sync root before any native call is made.
            if (!(fileOrFolderPath.StartsWith(this._rootDir)))
            {
                throw new Exception($"\"{fileOrFolderPath}\" must start with \"{this._rootDir}\"");
            }

            // Only size, attributes and last write time are filled; ConvertAttributes keeps just
            // the Normal and Directory bits.
            var meta = new CF_FS_METADATA
            {
                FileSize = fileSize,
                BasicInfo = new FILE_BASIC_INFO
                {
                    FileAttributes = ConvertAttributes(attributes),
                    LastWriteTime = changeTime.ToFileTimeStruct(),
                }
            };

            // The using scope covers the native call below, which reads the pointer and length
            // taken from fileId.
            using (var fileId = new BytesHere(fileIdentity))
            {
                _log.Debug($"CreatePlaceholder: {fileOrFolderPath}");

                // Flags are chosen per case: inSync adds MARK_IN_SYNC, and a Directory attribute
                // adds DISABLE_ON_DEMAND_POPULATION. For example, a folder with inSync true gets
                // both flags, while a file with inSync false gets none.
                var flags = (inSync ? CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC : default) |
                    ((attributes & FileAttributes.Directory) != 0 ? CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION : default);

                // A single entry is passed; the parent directory is the base path and
                // RelativeFileName is only the leaf name, so the placeholder lands directly inside
                // that parent.
                var createInfo = new CF_PLACEHOLDER_CREATE_INFO[]
                {
                    new CF_PLACEHOLDER_CREATE_INFO
                    {
                        FileIdentity = fileId.Ptr,
                        FileIdentityLength = (uint)fileId.Length,
                        RelativeFileName = Path.GetFileName(fileOrFolderPath),
                        FsMetadata = meta,
                        Flags = flags,
                    },
                };

                // Requests creation of exactly one entry and discards the processed-entry count.
                var hr = CfCreatePlaceholders(Path.GetDirectoryName(fileOrFolderPath), createInfo, 1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out _);

                if (hr.Succeeded)
                {
                    _log.Debug($"CreatePlaceholder に成功しました。");
                    // Tells the shell about the new item only after a successful create.
                    SHChangeNotify(SHCNE.SHCNE_CREATE, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, fileOrFolderPath);
                    return;
                }

                // The failure is logged with its hex code before being thrown, so the log keeps
                // the HRESULT even if the caller swallows the exception.
                this._log.Warn(hr.GetException(), $"CldApi.CfCreatePlaceholders エラー 0x{(int)hr:X8}");
                hr.ThrowIfFailed();
            }
        }


        /// <summary>
        /// 属性情報をWin32 API互換の内容へ変換する。
        /// </summary>
        /// <param name="attributes">属性情報</param>
        /// <returns></returns>
        private static FileFlagsAndAttributes ConvertAttributes(FileAttributes attributes)
        {
            // Every bit other than Normal and Directory is dropped; Directory | Hidden becomes
            // FILE_ATTRIBUTE_DIRECTORY alone, and ReadOnly alone becomes 0.
            var res = default(FileFlagsAndAttributes);
            if ((attributes & FileAttributes.Normal) != 0)
                res |= FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL;
            if ((attributes & FileAttributes.Directory) != 0)
                res |= FileFlagsAndAttributes.FILE_ATTRIBUTE_DIRECTORY;
            return res;
        }


        /// <summary>
        /// ファイルを削除する。
        /// </summary>
        /// <param name="filePath">ファイルのフルパス</param>
        public void DeleteFile(string filePath)
        {
            // Deletes by path without reverting the placeholder first, then notifies the shell.
            File.Delete(filePath);
            SHChangeNotify(SHCNE.SHCNE_DELETE, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
        }


        /// <summary>
        /// フォルダーを削除する。
        /// </summary>
        /// <param name="folderPath">フォルダーのフルパス</param>
        public void DeleteFolder(string folderPath)
        {
            // Non-recursive, so Directory.Delete throws for a folder that still has contents;
            // DeleteRecursivelyAsync handles populated trees.
            Directory.Delete(folderPath);
            SHChangeNotify(SHCNE.SHCNE_DELETE, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, folderPath);
        }


        /// <summary>
        /// Applies new size, write time and optionally a new identity to an existing placeholder,
        /// with in-sync, dehydrate and verify behaviour chosen by the arguments. The single
        /// CfUpdatePlaceholder call both writes the metadata and applies the flags.
        /// </summary>
        public void UpdatePlaceholder(string filePath, long fileSize, DateTime changeTime, bool dehydrate, bool? inSync, bool verifyInSync, byte[] fileIdentity = null)
        {
            using (var fileId = new BytesHere(fileIdentity))
            {
                using (var hFile = this.GetHFILE(filePath))
                {
                    using (SafeCoTaskMemStruct<CF_PLACEHOLDER_BASIC_INFO> placeholderInfo = new SafeCoTaskMemStruct<CF_PLACEHOLDER_BASIC_INFO>(0x1400))
                    {
                        // Only a failed file open reaches this check, because a folder open
                        // already throws inside GetHFILE.
                        if (hFile.IsInvalid)
                        {
                            throw new ArgumentException("File not found");
                        }

                        var usn = 0L;
                        // inSync is tri-state: true adds MARK_IN_SYNC, false adds CLEAR_IN_SYNC,
                        // and null adds neither. For example, inSync = null with dehydrate = true
                        // sends NONE | DEHYDRATE.
                        var flags = CF_UPDATE_FLAGS.CF_UPDATE_FLAG_NONE |
                            (inSync == true ? CF_UPDATE_FLAGS.CF_UPDATE_FLAG_MARK_IN_SYNC : 0) |
                            (inSync == false ? CF_UPDATE_FLAGS.CF_UPDATE_FLAG_CLEAR_IN_SYNC : 0) |
                            (dehydrate ? CF_UPDATE_FLAGS.CF_UPDATE_FLAG_DEHYDRATE : 0) |
                            (verifyInSync ? CF_UPDATE_FLAGS.CF_UPDATE_FLAG_VERIFY_IN_SYNC : 0);

                        var metaOffset = (uint)Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
                        // A null identity is sent as a zero pointer with zero length rather than
                        // as the wrapper's pointer.
                        var fileIdIntPtr = fileIdentity == null ? IntPtr.Zero : fileId.Ptr;
                        var fileIdentityLen = fileIdentity == null ? 0U : (uint)fileId.Length;


                        // FileAttributes is 0 here, so only size and write time are supplied by
                        // this metadata.
                        var meta = new CF_FS_METADATA
                        {
                            FileSize = fileSize,
                            BasicInfo = new FILE_BASIC_INFO
                            {
                                FileAttributes = 0,
                                LastWriteTime = changeTime.ToFileTimeStruct(),
                            }
                        };

                        // ファイルのidentityを変更し, 変更を適用する
                        var hr = CldApi.CfUpdatePlaceholder(
                            hFile,
                            in meta,
                            fileIdIntPtr,
                            fileIdentityLen,
                            null,
                            0,
                            flags,
                            ref usn,
                            IntPtr.Zero);
                        // The USN written into usn by the call is not returned; a failure throws
                        // before the shell is notified.
                        hr.ThrowIfFailed();

                        SHChangeNotify(SHCNE.SHCNE_UPDATEITEM, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
                    }
                }
            }
        }


        /// <summary>
        /// Placeholderの固定情報を更新します。
        /// </summary>
        /// <param name="filePath">対象ファイルのパス</param>
        /// <param name="pinStatus">ステータス</param>
        public void UpdatePinStatus(string filePath, PinStatus pinStatus)
        {
            // Opens through GetHFILE, so a folder is opened with the oplock path and a file with
            // an unshared handle.
            using (var hFile = GetHFILE(filePath))
            {
                if (hFile.IsInvalid)
                    throw new ArgumentException("File not found");
                // With CF_SET_PIN_FLAG_NONE the pin state applies to this item only and not to the
                // children of a folder.
                CfSetPinState(hFile, pinStatus, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_NONE).ThrowIfFailed();
                SHChangeNotify(SHCNE.SHCNE_UPDATEITEM, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
            }
        }


        /// <summary>
        ///     InSyncを更新します。
        /// </summary>
        /// <param name="filePath">対象ファイルのパス</param>
        /// <param name="inSync">InSync</param>
        /// <returns></returns>
        public void UpdateInSync(string filePath, bool inSync)
        {
            var bytes = Encoding.UTF8.GetBytes(filePath);
            using (var bytesHere = new BytesHere(bytes))
            {
                // Uses the shared, backup-semantics handle so the in-sync state can be set on
                // files and folders that other processes have open.
                using (var hFile = GetHFILE3(filePath))
                {
                    if (hFile.IsInvalid)
                    {
                        // Reports the Win32 error recorded by the failed open instead of the
                        // ArgumentException used by the other update methods.
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // A bool maps to one of two states only; there is no way to pass an unknown
                    // state here.
                    var inSyncv = inSync ? CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC : CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_NOT_IN_SYNC;

                    var usn = 0L;
                    // The USN filled into usn is discarded; only the HRESULT is checked.
                    var result = CldApi.CfSetInSyncState(hFile, inSyncv, CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE, ref usn);
                    result.ThrowIfFailed();

                    SHChangeNotify(SHCNE.SHCNE_UPDATEITEM, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
                }
            }
        }


        /// <summary>
        ///     Placeholderをダウンロードします。
        /// </summary>
        /// <param name="filePath">対象ファイルのパス</param>
        public void Hydrate(string filePath)
        {
            // Offset 0 with length -1 asks for the whole file, from the start to its end, to be
            // hydrated.
            using (var hFile = GetHFILE(filePath))
            {
                CfHydratePlaceholder(hFile, 0, -1, CF_HYDRATE_FLAGS.CF_HYDRATE_FLAG_NONE, IntPtr.Zero).ThrowIfFailed();
            }
        }


        /// <summary>
        ///     Placeholderをオフライン化します。
        /// </summary>
        /// <param name="filePath">対象ファイルのパス</param>
        public void Dehydrate(string filePath)
        {
            // Same range as Hydrate: offset 0 with length -1 drops local data for the entire file.
            using (var hFile = GetHFILE(filePath))
            {
                CfDehydratePlaceholder(hFile, 0, -1, CF_DEHYDRATE_FLAGS.CF_DEHYDRATE_FLAG_NONE, IntPtr.Zero).ThrowIfFailed();
            }
        }


        /// <summary>
        ///     既存ファイルをPlaceholderに変換します。
        /// </summary>
        /// <param name="filePath">対象ファイルのパス</param>
        /// <param name="fileIdentity">FileIdentity</param>
        /// <param name="inSync">InSync状態か</param>
        /// <returns>UpdateUsn 更新されない可能性が有る</returns>
        public long ConvertToPlaceholder(string filePath, byte[] fileIdentity, bool inSync)
        {
            // Turns a regular file or folder into a placeholder carrying the given identity,
            // marked in sync when requested, and returns the USN afterwards.
            using (var fileId = new BytesHere(fileIdentity))
            {
                using (var hFile = GetHFILE(filePath))
                {
                    CfConvertToPlaceholder(hFile, fileId.Ptr, Convert.ToUInt32(fileId.Length), inSync ? CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC : CF_CONVERT_FLAGS.CF_CONVERT_FLAG_NONE, out var updateUsn, IntPtr.Zero)
                        .ThrowIfFailed();
                    // When the conversion reports a USN of 0, the current USN is read from the
                    // handle instead, so the caller still receives a value.
                    if (updateUsn == 0)
                        updateUsn = GetUsn(hFile);

                    return updateUsn;
                }
            }
        }


        /// <summary>
        /// ファイルがオフライン（サーバ上のみ）かどうかを判定します。
        /// </summary>
        /// <param name="fileOrFolderPath">ファイルまたはフォルダーのパス</param>
        /// <returns>オフラインの場合True</returns>
        public bool IsFileOffline(string fileOrFolderPath)
        {
            // uint.MaxValue is INVALID_FILE_ATTRIBUTES, so a missing or unreadable path reports
            // false instead of throwing.
            var r = GetFileAttributes(fileOrFolderPath);
            if ((uint)r == uint.MaxValue)
                return false;
            return (r & FileFlagsAndAttributes.FILE_ATTRIBUTE_OFFLINE) != 0;
        }


        /// <summary>
        /// Deletes depth first: each subfolder is handled by a recursive call, then the folder's
        /// files, then the folder itself. For a/b/x.txt, x.txt goes first, then b, then a's own
        /// files, then a. Each level catches and logs its own errors, so one failing subfolder does
        /// not stop its siblings or parent.
        /// </summary>
        public async Task DeleteRecursivelyAsync(string localPath)
        {
            try
            {
                if (Directory.Exists(localPath))
                {
                    // フォルダーのとき
                    var dirs = Directory.GetDirectories(localPath);
                    foreach (var d in dirs)
                    {
                        await DeleteRecursivelyAsync(d);
                    }

                    var files = Directory.GetFiles(localPath);
                    foreach (var fp in files)
                    {
                        // Each file is reverted from placeholder state and deleted; errors are
                        // logged inside the helper.
                        this.DeleteFileRecused(fp);
                    }

                    // Removal is recursive, so anything left after a failed child deletion is
                    // removed together with the folder.
                    this.DeleteFolderRecursed(localPath);
                }
                else
                {
                    // ファイルのとき
                    if (File.Exists(localPath))
                    {
                        // A path that is neither an existing folder nor an existing file is
                        // ignored silently.
                        this.DeleteFileRecused(localPath);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn(ex, "削除中にエラーが発生しました。");
            }
        }


        /// <summary>
        /// FO_DELETE with FOF_ALLOWUNDO sends the item to the Recycle Bin, and the other flags
        /// suppress confirmation and error dialogs. A nonzero result becomes a Win32Exception
        /// carrying that code. The shell call completes before the method returns.
        /// </summary>
        public async Task<bool> RecycleAsync(string localPath)
        {
            // SHFileOperation reads pFrom as a list that ends with a double null, so explicit
            // terminators follow the single path.
            var file = new SHFILEOPSTRUCT
            {
                wFunc = ShellFileOperation.FO_DELETE,
                pFrom = $"{localPath}\0\0",
                fFlags =
                    FILEOP_FLAGS.FOF_ALLOWUNDO | FILEOP_FLAGS.FOF_NOCONFIRMATION | FILEOP_FLAGS.FOF_NOERRORUI,
            };

            var result = SHFileOperation(ref file);
            if (result != 0)
                throw new Win32Exception(result);

            return true;
        }

        /// <summary>
        /// Moves a file or folder, marks the destination in sync, then reads its state back. The
        /// move and the in-sync update run on a pool thread, and the final read runs after that
        /// task completes.
        /// </summary>
        public async Task<LocalFileItem> MoveAsync(string fullMoveFrom, string fullMoveTo)
        {
            await Task.Run(() =>
            {
                // move from中に配置されているファイル、フォルダーを移動する。
                if (File.Exists(fullMoveFrom))
                {
                    // Any path that is not an existing file is treated as a folder, so a missing
                    // source makes Directory.Move throw.
                    File.Move(fullMoveFrom, fullMoveTo);
                }
                else
                {
                    Directory.Move(fullMoveFrom, fullMoveTo);
                }

                // InSync = 0 になっている可能性があるので、修正
                this.UpdateInSync(fullMoveTo, true);

                return;
            });
            // The returned item is read from the destination after the in-sync update, so it
            // reflects the state just set.
            return this.GetFileOrFolder(fullMoveTo);
        }

        /// <summary>
        /// Turns a placeholder back into a regular item; unlike the delete helpers, a failure here
        /// is thrown.
        /// </summary>
        public void RevertPlaceholder(string fileOrFolderPath)
        {
            using (var hFile = GetHFILE(fileOrFolderPath))
            {
                CfRevertPlaceholder(hFile, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE, IntPtr.Zero).ThrowIfFailed();
            }
        }


        /// <summary>
        ///  Identity情報付きで、InSync状態のファイルプレースホルダーを作成する
        /// </summary>
        /// <param name="filePath">フルパス</param>
        /// <param name="fileIdentity"></param>
        /// <param name="fileSize"></param>
        /// <param name="changeTime"></param>
        /// <exception cref="Win32Exception"></exception>
        public void CreateInSyncFilePlaceholder(string filePath, byte[] fileIdentity, long fileSize, DateTime changeTime)
        {
            // Same flow as CreatePlaceholder but fixed to a normal file that is always marked in
            // sync, with nothing logged on success.
            if (!(filePath.StartsWith(this._rootDir)))
            {
                throw new Exception($"\"{filePath}\" must start with \"{this._rootDir}\"");
            }

            var meta = new CF_FS_METADATA
            {
                FileSize = fileSize,
                BasicInfo = new FILE_BASIC_INFO
                {
                    FileAttributes = FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL,
                    LastWriteTime = changeTime.ToFileTimeStruct(),
                }
            };

            using (var fileId = new BytesHere(fileIdentity))
            {
                var createInfo = new CF_PLACEHOLDER_CREATE_INFO[]
                {
                        new CF_PLACEHOLDER_CREATE_INFO
                        {
                            FileIdentity = fileId.Ptr,
                            FileIdentityLength = (uint)fileId.Length,
                            RelativeFileName = Path.GetFileName(filePath),
                            FsMetadata = meta,
                            Flags = CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC, // ファイルプレースホルダー
                        },
                };

                var hr = CfCreatePlaceholders(Path.GetDirectoryName(filePath), createInfo, 1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out uint entriesProcessed);
                if (hr.Succeeded)
                {
                    SHChangeNotify(SHCNE.SHCNE_CREATE, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
                    return;
                }

                this._log.Warn(hr.GetException(), $"CldApi.CfCreatePlaceholders エラー 0x{(int)hr:X8}");
                hr.ThrowIfFailed();
            }
        }

        /// <summary>
        /// Not in syncフォルダーのプレースホルダー作成します。
        /// </summary>
        /// <param name="filePath">フルパス</param>
        /// <param name="fileIdentity"></param>
        /// <param name="changeTime"></param>
        /// <param name="disableOnDemandPopulation">デマンド ホール機能を無効化する</param>
        public void CreateNotInSyncFolderPlaceholder(string filePath, byte[] fileIdentity, DateTime changeTime, bool disableOnDemandPopulation)
        {
            // Creates a folder placeholder of size 0 with the directory attribute, never marked in
            // sync.
            if (!(filePath.StartsWith(this._rootDir)))
            {
                throw new Exception($"\"{filePath}\" must start with \"{this._rootDir}\"");
            }

            var meta = new CF_FS_METADATA
            {
                FileSize = 0L,
                BasicInfo = new FILE_BASIC_INFO
                {
                    FileAttributes = FileFlagsAndAttributes.FILE_ATTRIBUTE_DIRECTORY,
                    LastWriteTime = changeTime.ToFileTimeStruct(),
                }
            };

            using (var fileId = new BytesHere(fileIdentity))
            {
                var createInfo = new CF_PLACEHOLDER_CREATE_INFO[]
                {
                        new CF_PLACEHOLDER_CREATE_INFO
                        {
                            // disableOnDemandPopulation chooses DISABLE_ON_DEMAND_POPULATION;
                            // otherwise no flag is set, so the folder's contents may be requested
                            // on demand.
                            FileIdentity = fileId.Ptr,
                            FileIdentityLength = (uint)fileId.Length,
                            RelativeFileName = Path.GetFileName(filePath),
                            FsMetadata = meta,
                            Flags = disableOnDemandPopulation // フォルダープレースホルダー
                            ? CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION
                            : CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_NONE,
                        },
                };

                var hr = CfCreatePlaceholders(Path.GetDirectoryName(filePath), createInfo, 1, CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out _);
                if (hr.Succeeded)
                {
                    SHChangeNotify(SHCNE.SHCNE_CREATE, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
                    return;
                }

                this._log.Warn(hr.GetException(), $"CldApi.CfCreatePlaceholders エラー 0x{(int)hr:X8}");
                hr.ThrowIfFailed();
            }
        }

        /// <summary>
        /// プレースホルダー情報を更新し、同期状態を向上させる。
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="fileIdentity">ファイルIdentity</param>
        /// <param name="fileSize">ファイルサイズ</param>
        /// <param name="changeTime">更新時刻</param>
        /// <exception cref="ArgumentException">ファイルが見つからない</exception>
        /// <exception cref="Win32Exception">Win32API操作失敗</exception>
        public void UpdateInSyncFilePlaceholderAndSetInSync(string filePath, byte[] fileIdentity, long fileSize, DateTime changeTime)
        {
            using (var fileId = new BytesHere(fileIdentity))
            {
                using (var hFile = GetHFILE(filePath))
                {
                    using (SafeCoTaskMemStruct<CF_PLACEHOLDER_BASIC_INFO> placeholderInfo = new SafeCoTaskMemStruct<CF_PLACEHOLDER_BASIC_INFO>(0x1400))
                    {
                        // As in UpdatePlaceholder, a failed folder open already threw inside
                        // GetHFILE, so this check guards file opens only.
                        if (hFile.IsInvalid)
                        {
                            throw new ArgumentException("File not found");
                        }

                        // On-demand population is re-enabled and the item is marked in sync in a
                        // single update; the file's old data is dropped, so that the next open
                        // fetches the changed one.
                        var flags = CF_UPDATE_FLAGS.CF_UPDATE_FLAG_ENABLE_ON_DEMAND_POPULATION |
                                    CF_UPDATE_FLAGS.CF_UPDATE_FLAG_MARK_IN_SYNC |
                                    CF_UPDATE_FLAGS.CF_UPDATE_FLAG_DEHYDRATE;

                        var metaOffset = (uint)Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
                        var fileIdentityLen = (uint)fileId.Length;

                        var meta = new CF_FS_METADATA
                        {
                            FileSize = fileSize,
                            BasicInfo = new FILE_BASIC_INFO
                            {
                                FileAttributes = 0,
                                LastWriteTime = changeTime.ToFileTimeStruct(),
                            }
                        };

                        var usn = 0L;
                        // The identity pointer and length are always sent, so the placeholder's
                        // identity is replaced on every call.
                        var hr = CfUpdatePlaceholder(
                            hFile,
                            meta,
                            fileId.Ptr,
                            fileIdentityLen,
                            null,
                            0,
                            flags,
                            ref usn);
                        // A failed update throws before the shell is notified, so Explorer is only
                        // told about applied changes.
                        hr.ThrowIfFailed();

                        SHChangeNotify(SHCNE.SHCNE_UPDATEITEM, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
                    }
                }
            }
        }

        /// <summary>
        /// 既存ファイルをプレースホルダー化して同期状態を設定する。
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="fileIdentity">ファイルIdentity</param>
        /// <param name="fileSize">ファイルサイズ</param>
        /// <param name="changeTime">更新時刻</param>
        /// <exception cref="Win32Exception">Win32API操作失敗</exception>
        public void ConvertFileToPlaceholderAndSetInSync(string filePath, byte[] fileIdentity, long fileSize, DateTime changeTime)
        {
            // Converts an existing file to a placeholder marked in sync after stamping its last
            // write time.
            using (var fileId = new BytesHere(fileIdentity))
            {
                using (var hFile = GetHFILE(filePath))
                {
                    // The write time is set through the path while the handle from GetHFILE is
                    // still held, and before conversion, so the converted placeholder carries the
                    // new time.
                    File.SetLastWriteTimeUtc(filePath, changeTime);
                    CfConvertToPlaceholder(hFile, fileId.Ptr, (uint)fileId.Length, CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC, out _)
                        .ThrowIfFailed();
                }
            }
        }

        /// <summary>
        /// ファイルのプレースホルダーを更新し、同期状態を維持する。
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="fileIdentity">ファイルIdentity</param>
        /// <param name="fileSize">ファイルサイズ</param>
        /// <param name="changeTime">更新時刻</param>
        /// <exception cref="ArgumentException">ファイルが見つからない</exception>
        /// <exception cref="Win32Exception">Win32API操作失敗</exception>
        public void UpdateFilePlaceholderAndSetInSync(string filePath, byte[] fileIdentity, long fileSize, DateTime changeTime)
        {
            // Like UpdateInSyncFilePlaceholderAndSetInSync but with only MARK_IN_SYNC: no
            // dehydrate and no population change, so local file data is kept.
            using (var fileId = new BytesHere(fileIdentity))
            {
                using (var hFile = GetHFILE(filePath))
                {
                    using (SafeCoTaskMemStruct<CF_PLACEHOLDER_BASIC_INFO> placeholderInfo = new SafeCoTaskMemStruct<CF_PLACEHOLDER_BASIC_INFO>(0x1400))
                    {
                        if (hFile.IsInvalid)
                        {
                            throw new ArgumentException("File not found");
                        }

                        var flags = CF_UPDATE_FLAGS.CF_UPDATE_FLAG_MARK_IN_SYNC;

                        var metaOffset = (uint)Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
                        var fileIdentityLen = (uint)fileId.Length;

                        var meta = new CF_FS_METADATA
                        {
                            FileSize = fileSize,
                            BasicInfo = new FILE_BASIC_INFO
                            {
                                FileAttributes = 0,
                                LastWriteTime = changeTime.ToFileTimeStruct(),
                            }
                        };

                        var usn = 0L;
                        var hr = CfUpdatePlaceholder(
                            hFile,
                            meta,
                            fileId.Ptr,
                            fileIdentityLen,
                            null,
                            0,
                            flags,
                            ref usn);
                        hr.ThrowIfFailed();

                        SHChangeNotify(SHCNE.SHCNE_UPDATEITEM, SHCNF.SHCNF_PATH | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, filePath);
                    }
                }
            }
        }

        /// <summary>
        /// フォルダーをプレースホルダー化し、ファイル識別情報を関連付ける。
        /// </summary>
        /// <param name="filePath">フォルダーパス</param>
        /// <param name="fileIdentity">ファイルIdentity</param>
        /// <exception cref="Win32Exception">Win32API操作失敗</exception>
        public void ConvertFolderToPlaceholderNotInSync(string filePath, byte[] fileIdentity)
        {
            // Converts a folder with CF_CONVERT_FLAG_NONE, so it becomes a placeholder that is not
            // marked in sync.
            using (var fileId = new BytesHere(fileIdentity))
            {
                using (var hFile = GetHFILE(filePath))
                {
                    CfConvertToPlaceholder(hFile, fileId.Ptr, (uint)fileId.Length, CF_CONVERT_FLAGS.CF_CONVERT_FLAG_NONE, out _)
                        .ThrowIfFailed();
                }
            }
        }

        /// <summary>
        /// ファイルの識別情報を更新する。
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="fileIdentity">ファイルIdentity</param>
        /// <exception cref="ArgumentException">ファイルが見つからない</exception>
        /// <exception cref="Win32Exception">Win32API操作失敗</exception>
        public void UpdateFileIdentity(string filePath, byte[] fileIdentity)
        {
            // Replaces only the identity blob of a placeholder, leaving metadata, ranges and sync
            // flags alone.
            using (var fileId = new BytesHere(fileIdentity))
            {
                using (var hFile = GetHFILE(filePath))
                {
                    if (hFile.IsInvalid)
                    {
                        throw new ArgumentException("File not found");
                    }

                    var flags = CF_UPDATE_FLAGS.CF_UPDATE_FLAG_NONE;

                    var ptr = fileId.Ptr;
                    var len = (uint)fileId.Length;
                    // Goes through the CfUpdatePlaceholderVar2 import so metadata, ranges, USN and
                    // overlapped can each be passed as a zero pointer with no flags.
                    CfUpdatePlaceholderVar2(hFile, IntPtr.Zero, ptr, len, IntPtr.Zero, 0, flags, IntPtr.Zero, IntPtr.Zero).ThrowIfFailed();
                }
            }
        }

        /// <summary>
        /// Turns on-demand population of a placeholder folder on or off through a single update
        /// call.
        /// </summary>
        public void ControlPopulation(string filePath, bool enable)
        {
            using (var hFile = GetHFILE(filePath))
            {
                if (hFile.IsInvalid)
                {
                    throw new ArgumentException("File not found");
                }

                // enable = true selects ENABLE_ON_DEMAND_POPULATION and enable = false selects
                // DISABLE_ON_DEMAND_POPULATION; the two are never combined.
                var flags = enable ? CF_UPDATE_FLAGS.CF_UPDATE_FLAG_ENABLE_ON_DEMAND_POPULATION : CF_UPDATE_FLAGS.CF_UPDATE_FLAG_DISABLE_ON_DEMAND_POPULATION;
                // FsMetadata, FileIdentity, DehydrateRangeArray を指定しないこと
                CfUpdatePlaceholderVar2(hFile, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero, 0, flags, IntPtr.Zero, IntPtr.Zero).ThrowIfFailed();
            }
        }

        #region private

        /// <summary>
        /// Reverts the file from placeholder state, then deletes it; every exception is logged and
        /// swallowed.
        /// </summary>
        private void DeleteFileRecused(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    // The using block closes the unshared handle before File.Delete runs, so the
                    // delete does not conflict with this class's own open.
                    using (var hFile = GetHFILE(filePath))
                    {
                        CfRevertPlaceholder(hFile, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE, IntPtr.Zero);
                        // 不要なファイルのため、削除に失敗してもなにもしない
                    }

                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the path and not rethrown, so DeleteRecursivelyAsync
                // carries on with the next entry.
                _log.Warn(ex, $"ファイルの削除中にエラーが発生しました: {filePath}");
            }
        }

        /// <summary>
        /// Reverts the folder through an oplock handle, then deletes it recursively; every
        /// exception is logged and swallowed.
        /// </summary>
        private void DeleteFolderRecursed(string folderPath)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    using (var hFile = GetHFILE(folderPath))
                    {
                        CfRevertPlaceholder(hFile, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE, IntPtr.Zero);
                        // 不要なファイルのため、削除に失敗してもなにもしない
                    }

                    // Recursive delete removes any contents left behind by earlier failed child
                    // deletions.
                    Directory.Delete(folderPath, true);
                }
            }
            catch (Exception ex)
            {
                // The folder path is logged with the error, and the caller continues.
                _log.Warn(ex, $"フォルダーの削除中にエラーが発生しました: {folderPath}");
            }
        }

        #endregion
    }
}

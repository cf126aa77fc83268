// The emulated Cloud Files platform behind the CldApi stand-in (see Core.cs).
// - A sync root is a folder recorded by CfRegisterSyncRoot: its provider name and population policy
//   are kept beside it (an extended attribute of the folder), and the root is itself a placeholder.
// - A placeholder is a plain file or folder; its identity, in-sync, pin, offline and populated state
//   are kept beside it in another extended attribute, so they follow it through moves. A new file
//   placeholder is a sparse file of its size, offline until hydrated.
// - A connection holds the provider's callback table. Hydrate, list (CloudFilter.Enumerate), delete
//   and rename call the matching callback on a pool thread with a new transfer key and wait (up to a
//   minute, as Windows does) until CfExecute answers that key; delete and rename act only when the
//   answer is success, and a rename is followed by NOTIFY_RENAME_COMPLETION. A write
//   (CloudFilter.Write) takes a placeholder out of sync, as the filter does on Windows.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using static Vanara.PInvoke.CldApi;

namespace Vanara.PInvoke
{
    /// <summary>
    /// The program-side file operations that the cloud filter of Windows intercepts in a sync root,
    /// as calls: open (hydrates a dehydrated file), list a folder, delete and rename.
    /// </summary>
    public static class CloudFilter
    {
        /// <summary>Opening a file for its data: a dehydrated placeholder is hydrated first.</summary>
        public static void Open(string path)
        {
            var native = CloudFiles.Native(path);
            if (CloudFiles.StateOf(native)?.Offline == true)
                CloudFiles.Hydrate(native).ThrowIfFailed();
        }

        /// <summary>Writing a file's whole content: a placeholder is opened (hydrated) first and is no longer in sync after.</summary>
        public static void Write(string path, byte[] content)
        {
            Open(path);
            var native = CloudFiles.Native(path);
            File.WriteAllBytes(native, content);
            var usn = 0L;
            if (CloudFiles.StateOf(native) != null)
                CloudFiles.Change(native, s => s.InSync = false, ref usn).ThrowIfFailed();
        }

        /// <summary>Lists a folder; a placeholder folder not yet populated is first filled by the provider (FETCH_PLACEHOLDERS).</summary>
        public static string[] Enumerate(string dir)
        {
            var native = CloudFiles.Native(dir);
            var root = CloudFiles.FindRoot(native);
            var state = CloudFiles.StateOf(native);
            if (root != null && root.Population != CF_POPULATION_POLICY_PRIMARY.CF_POPULATION_POLICY_ALWAYS_FULL && state?.Populated == false)
            {
                // The pattern is always "*" here, while Windows passes on the pattern that the
                // program searched with.
                var status = CloudFiles.Ask(native, CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS,
                    new CF_CALLBACK_PARAMETERS { FetchPlaceholders = { Pattern = "*" } });
                if (status != null && !status.Value.Succeeded)
                    throw new IOException($"The provider failed to list {dir} ({status})");
            }
            return Directory.GetFileSystemEntries(native);
        }

        /// <summary>Deletes a file or folder (with its contents) once the provider acknowledges NOTIFY_DELETE with success.</summary>
        public static void Delete(string path)
        {
            var native = CloudFiles.Native(path);
            // No NOTIFY_DELETE_COMPLETION follows the delete in this stub, unlike Windows, which
            // sends it to a registered callback.
            var status = CloudFiles.Ask(native, CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE, default);
            if (status != null && !status.Value.Succeeded)
                throw new IOException($"The provider refused to delete {path} ({status})");
            if (Directory.Exists(native))
                Directory.Delete(native, true);
            else
                File.Delete(native);
        }

        /// <summary>Moves a file or folder once the provider acknowledges NOTIFY_RENAME with success, then sends NOTIFY_RENAME_COMPLETION.</summary>
        public static void Rename(string from, string to)
        {
            string source = CloudFiles.Native(from), target = CloudFiles.Native(to);
            var status = CloudFiles.Ask(source, CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME,
                new CF_CALLBACK_PARAMETERS { Rename = { TargetPath = target } });
            if (status != null && !status.Value.Succeeded)
                throw new IOException($"The provider refused to rename {from} ({status})");
            if (Directory.Exists(source))
                Directory.Move(source, target);
            else
                File.Move(source, target);
            if (status != null)
                CloudFiles.Notify(target, CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION,
                    new CF_CALLBACK_PARAMETERS { RenameCompletion = { SourcePath = source } });
        }
    }

    internal static class CloudFiles
    {
        internal const int ERROR_NOT_A_CLOUD_FILE = 376, ERROR_CLOUD_FILE_NOT_IN_SYNC = 377,
            ERROR_CLOUD_FILE_PROVIDER_NOT_RUNNING = 362, ERROR_CLOUD_FILE_UNSUCCESSFUL = 389,
            ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT = 390, ERROR_CLOUD_FILE_REQUEST_TIMEOUT = 426;
        private const string StateAttr = "user.cfapi.placeholder", RootAttr = "user.cfapi.syncroot";
        private static readonly TimeSpan CallbackTimeout = TimeSpan.FromSeconds(60);
        private static readonly HRESULT E_INVALIDARG = new HRESULT(unchecked((int)0x80070057));

        internal static HRESULT FromWin32(int error) => HRESULT.HRESULT_FROM_WIN32(new Win32Error((uint)error));

        /// <summary>Windows paths as given by the code (with backslashes) name the same item here.</summary>
        internal static string Native(string path) =>
            path == null || Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', '/');

        // ---- handles: each names an item by its path ----
        private static readonly ConcurrentDictionary<IntPtr, string> s_handles = new ConcurrentDictionary<IntPtr, string>();
        private static long s_lastHandle = 0x100;

        internal static IntPtr Open(string path)
        {
            var handle = new IntPtr(Interlocked.Add(ref s_lastHandle, 4));
            s_handles[handle] = path;
            return handle;
        }

        internal static bool Close(IntPtr handle) => s_handles.TryRemove(handle, out _);

        internal static string PathOf(HFILE handle) => s_handles.TryGetValue(handle, out var path) ? path : null;

        internal static byte[] Bytes(IntPtr ptr, uint length)
        {
            if (ptr == IntPtr.Zero || length == 0)
                return null;
            var bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            return bytes;
        }

        // ---- state kept beside each item (extended attributes) ----
        internal class State
        {
            public byte[] Identity;
            public bool InSync, Offline, Populated;
            public CF_PIN_STATE Pin;
            public long Usn;
        }

        internal class Root
        {
            public string Path, ProviderName;
            public CF_POPULATION_POLICY_PRIMARY Population;
        }

        /// <summary>
        /// USNs here come from one counter for the whole process, seeded with the current time in
        /// ticks and raised on every save, not from the volume's change journal as on Windows.
        /// </summary>
        private static long s_usn = DateTime.UtcNow.Ticks;

        internal static State StateOf(string path)
        {
            var bytes = path == null ? null : GetAttr(path, StateAttr);
            if (bytes == null)
                return null;
            using (var r = new BinaryReader(new MemoryStream(bytes)))
            {
                var length = r.ReadInt32();
                return new State
                {
                    Identity = length == 0 ? null : r.ReadBytes(length),
                    InSync = r.ReadBoolean(), Offline = r.ReadBoolean(), Populated = r.ReadBoolean(),
                    Pin = (CF_PIN_STATE)r.ReadInt32(), Usn = r.ReadInt64(),
                };
            }
        }

        private static void Save(string path, State state)
        {
            state.Usn = Interlocked.Increment(ref s_usn);
            var m = new MemoryStream();
            using (var w = new BinaryWriter(m))
            {
                w.Write(state.Identity?.Length ?? 0);
                w.Write(state.Identity ?? new byte[0]);
                w.Write(state.InSync); w.Write(state.Offline); w.Write(state.Populated);
                w.Write((int)state.Pin); w.Write(state.Usn);
            }
            SetAttr(path, StateAttr, m.ToArray());
        }

        /// <summary>The registered root that holds the path (the path itself or a folder above it).</summary>
        internal static Root FindRoot(string path)
        {
            for (var dir = path == null ? null : Path.GetFullPath(path); !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
            {
                var bytes = Directory.Exists(dir) ? GetAttr(dir, RootAttr) : null;
                if (bytes != null)
                    using (var r = new BinaryReader(new MemoryStream(bytes)))
                        return new Root { Path = dir, ProviderName = r.ReadString(), Population = (CF_POPULATION_POLICY_PRIMARY)r.ReadUInt16() };
            }
            return null;
        }

        internal static FileFlagsAndAttributes Attributes(string path)
        {
            var attributes = (FileFlagsAndAttributes)(uint)File.GetAttributes(path);
            var state = StateOf(path);
            if (state != null)
            {
                attributes |= FileFlagsAndAttributes.FILE_ATTRIBUTE_REPARSE_POINT;
                if (state.Offline)
                    attributes |= FileFlagsAndAttributes.FILE_ATTRIBUTE_OFFLINE;
                if (state.Pin == CF_PIN_STATE.CF_PIN_STATE_PINNED || state.Pin == CF_PIN_STATE.CF_PIN_STATE_EXCLUDED)
                    attributes |= FileFlagsAndAttributes.FILE_ATTRIBUTE_PINNED;
                if (state.Pin == CF_PIN_STATE.CF_PIN_STATE_UNPINNED || state.Pin == CF_PIN_STATE.CF_PIN_STATE_EXCLUDED)
                    attributes |= FileFlagsAndAttributes.FILE_ATTRIBUTE_UNPINNED;
            }
            return attributes;
        }

        // ---- sync roots ----
        internal static HRESULT Register(string rootPath, CF_SYNC_REGISTRATION registration, CF_SYNC_POLICIES policies)
        {
            var path = Native(rootPath);
            if (!Directory.Exists(path))
                return FromWin32(3); // ERROR_PATH_NOT_FOUND
            var m = new MemoryStream();
            using (var w = new BinaryWriter(m))
            {
                w.Write(registration.ProviderName ?? "");
                w.Write((ushort)policies.Population.Primary);
            }
            SetAttr(path, RootAttr, m.ToArray());
            if (StateOf(path) == null)
                Save(path, new State { Identity = Bytes(registration.FileIdentity, registration.FileIdentityLength) });
            return HRESULT.S_OK;
        }

        internal static HRESULT Unregister(string rootPath)
        {
            var path = Native(rootPath);
            if (!Directory.Exists(path) || GetAttr(path, RootAttr) == null)
                return FromWin32(ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT);
            RemoveAttr(path, RootAttr);
            RemoveAttr(path, StateAttr);
            return HRESULT.S_OK;
        }

        // ---- placeholders ----
        internal static HRESULT CreatePlaceholder(string dir, CF_PLACEHOLDER_CREATE_INFO info)
        {
            var path = Path.Combine(dir, info.RelativeFileName);
            if (File.Exists(path) || Directory.Exists(path))
                return FromWin32(183); // ERROR_ALREADY_EXISTS
            var isDir = (info.FsMetadata.BasicInfo.FileAttributes & FileFlagsAndAttributes.FILE_ATTRIBUTE_DIRECTORY) != 0;
            var state = new State
            {
                Identity = Bytes(info.FileIdentity, info.FileIdentityLength),
                InSync = (info.Flags & CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC) != 0,
                Offline = !isDir,
                Populated = (info.Flags & CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION) != 0,
            };
            if (isDir)
                Directory.CreateDirectory(path);
            else
                using (var f = new FileStream(path, FileMode.CreateNew))
                    f.SetLength(info.FsMetadata.FileSize);
            SetWriteTime(path, info.FsMetadata.BasicInfo.LastWriteTime);
            Save(path, state);
            return HRESULT.S_OK;
        }

        /// <summary>Changes the state of a placeholder; ERROR_NOT_A_CLOUD_FILE for any other item.</summary>
        internal static HRESULT Change(string path, Action<State> change, ref long usn)
        {
            if (path == null)
                return FromWin32(6); // ERROR_INVALID_HANDLE
            var state = StateOf(path);
            if (state == null)
                return FromWin32(ERROR_NOT_A_CLOUD_FILE);
            change(state);
            Save(path, state);
            usn = state.Usn;
            return HRESULT.S_OK;
        }

        internal static HRESULT Update(string path, CF_FS_METADATA meta, byte[] identity, CF_UPDATE_FLAGS flags, ref long usn)
        {
            if ((flags & CF_UPDATE_FLAGS.CF_UPDATE_FLAG_VERIFY_IN_SYNC) != 0 && StateOf(path)?.InSync == false)
                return FromWin32(ERROR_CLOUD_FILE_NOT_IN_SYNC);
            return Change(path, s =>
            {
                if (identity != null)
                    s.Identity = identity;
                if ((flags & CF_UPDATE_FLAGS.CF_UPDATE_FLAG_MARK_IN_SYNC) != 0)
                    s.InSync = true;
                if ((flags & CF_UPDATE_FLAGS.CF_UPDATE_FLAG_CLEAR_IN_SYNC) != 0)
                    s.InSync = false;
                if ((flags & CF_UPDATE_FLAGS.CF_UPDATE_FLAG_ENABLE_ON_DEMAND_POPULATION) != 0)
                    s.Populated = false;
                if ((flags & CF_UPDATE_FLAGS.CF_UPDATE_FLAG_DISABLE_ON_DEMAND_POPULATION) != 0)
                    s.Populated = true;
                if (File.Exists(path) && ((flags & CF_UPDATE_FLAGS.CF_UPDATE_FLAG_DEHYDRATE) != 0 || s.Offline))
                    Dehydrate(path, s, meta.FileSize);
                SetWriteTime(path, meta.BasicInfo.LastWriteTime);
            }, ref usn);
        }

        /// <summary>Drops the data of a file, which keeps its size and goes offline.</summary>
        internal static void Dehydrate(string path, State state, long size)
        {
            if (!File.Exists(path))
                return;
            var time = File.GetLastWriteTimeUtc(path);
            using (var f = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                f.SetLength(0);
                f.SetLength(size);
            }
            File.SetLastWriteTimeUtc(path, time);
            state.Offline = true;
        }

        /// <summary>A plain item becomes a placeholder with its data in place (a folder counts as populated).</summary>
        internal static HRESULT Convert(string path, byte[] identity, bool inSync, out long usn)
        {
            usn = 0;
            if (path == null)
                return FromWin32(6);
            if (FindRoot(path) == null)
                return FromWin32(ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT);
            var state = StateOf(path) ?? new State { Populated = true };
            state.Identity = identity;
            state.InSync = inSync;
            Save(path, state);
            usn = state.Usn;
            return HRESULT.S_OK;
        }

        internal static HRESULT Revert(string path)
        {
            if (StateOf(path) == null)
                return FromWin32(ERROR_NOT_A_CLOUD_FILE);
            RemoveAttr(path, StateAttr);
            return HRESULT.S_OK;
        }

        private static void SetWriteTime(string path, System.Runtime.InteropServices.ComTypes.FILETIME time)
        {
            var ticks = ((long)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime;
            if (ticks == 0)
                return;
            if (Directory.Exists(path))
                Directory.SetLastWriteTimeUtc(path, DateTime.FromFileTimeUtc(ticks));
            else
                File.SetLastWriteTimeUtc(path, DateTime.FromFileTimeUtc(ticks));
        }

        // ---- connections and callbacks ----
        private class Connection
        {
            public string Root;
            public CF_CALLBACK_REGISTRATION[] Table;
        }

        private class Transfer
        {
            public string Path;
            public long Remaining;
            public readonly TaskCompletionSource<NTStatus> Done = new TaskCompletionSource<NTStatus>();
        }

        private static readonly ConcurrentDictionary<long, Connection> s_connections = new ConcurrentDictionary<long, Connection>();
        private static readonly ConcurrentDictionary<long, Transfer> s_transfers = new ConcurrentDictionary<long, Transfer>();
        private static long s_lastKey;

        internal static HRESULT Connect(string rootPath, CF_CALLBACK_REGISTRATION[] table, out CF_CONNECTION_KEY key)
        {
            key = default;
            var root = FindRoot(Native(rootPath));
            if (root == null)
                return FromWin32(ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT);
            key.Value = Interlocked.Increment(ref s_lastKey);
            s_connections[key.Value] = new Connection { Root = root.Path, Table = table };
            return HRESULT.S_OK;
        }

        internal static HRESULT Disconnect(CF_CONNECTION_KEY key) => s_connections.TryRemove(key.Value, out _) ? HRESULT.S_OK : E_INVALIDARG;

        private static CF_CALLBACK CallbackFor(string path, CF_CALLBACK_TYPE type, out long connectionKey)
        {
            connectionKey = 0;
            var root = FindRoot(path)?.Path;
            foreach (var one in s_connections)
            {
                if (one.Value.Root != root)
                    continue;
                connectionKey = one.Key;
                return one.Value.Table.FirstOrDefault(r => r.Type == type).Callback;
            }
            return null;
        }

        /// <summary>
        /// Calls the provider's callback for the item and waits for the answer to its transfer key.
        /// Null when no provider has a callback of that type for the item's sync root.
        /// </summary>
        internal static NTStatus? Ask(string path, CF_CALLBACK_TYPE type, CF_CALLBACK_PARAMETERS parameters, long remaining = 0)
        {
            var callback = CallbackFor(path, type, out var connectionKey);
            if (callback == null || StateOf(path) == null)
                return null;
            var transferKey = Interlocked.Increment(ref s_lastKey);
            var transfer = s_transfers[transferKey] = new Transfer { Path = path, Remaining = remaining };
            try
            {
                Call(callback, path, connectionKey, transferKey, parameters);
                return transfer.Done.Task.Wait(CallbackTimeout)
                    ? transfer.Done.Task.Result
                    : NTStatus.NTSTATUS_FROM_WIN32(ERROR_CLOUD_FILE_REQUEST_TIMEOUT);
            }
            finally
            {
                s_transfers.TryRemove(transferKey, out _);
            }
        }

        /// <summary>Sends a notification that needs no answer.</summary>
        internal static void Notify(string path, CF_CALLBACK_TYPE type, CF_CALLBACK_PARAMETERS parameters)
        {
            var callback = CallbackFor(path, type, out var connectionKey);
            if (callback != null)
                Call(callback, path, connectionKey, Interlocked.Increment(ref s_lastKey), parameters);
        }

        /// <summary>The callback runs on a pool thread; the identity it is shown is valid until it returns.</summary>
        private static void Call(CF_CALLBACK callback, string path, long connectionKey, long transferKey, CF_CALLBACK_PARAMETERS parameters)
        {
            var identity = StateOf(path)?.Identity ?? new byte[0];
            Task.Run(() =>
            {
                var ptr = Marshal.AllocCoTaskMem(Math.Max(1, identity.Length));
                try
                {
                    Marshal.Copy(identity, 0, ptr, identity.Length);
                    var info = new CF_CALLBACK_INFO
                    {
                        ConnectionKey = { Value = connectionKey },
                        TransferKey = { Value = transferKey },
                        FileIdentity = ptr,
                        FileIdentityLength = (uint)identity.Length,
                        VolumeDosName = "",
                        NormalizedPath = Path.GetFullPath(path),
                    };
                    callback(in info, in parameters);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(ptr);
                }
            });
        }

        /// <summary>FETCH_DATA for the whole file; once TRANSFER_DATA has written it all, the file is no longer offline.</summary>
        internal static HRESULT Hydrate(string path)
        {
            var state = StateOf(path);
            if (state == null)
                return FromWin32(path == null ? 6 : ERROR_NOT_A_CLOUD_FILE);
            if (!state.Offline)
                return HRESULT.S_OK;
            var length = new FileInfo(path).Length;
            var status = length == 0 ? NTStatus.STATUS_SUCCESS : Ask(path, CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA,
                new CF_CALLBACK_PARAMETERS { FetchData = { RequiredFileOffset = 0, RequiredLength = length } }, length);
            if (status == null)
                return FromWin32(ERROR_CLOUD_FILE_PROVIDER_NOT_RUNNING);
            if (!status.Value.Succeeded)
                return FromWin32(ERROR_CLOUD_FILE_UNSUCCESSFUL);
            var usn = 0L;
            return Change(path, s => s.Offline = false, ref usn);
        }

        internal static HRESULT Execute(CF_OPERATION_INFO info, CF_OPERATION_PARAMETERS p)
        {
            if (!s_connections.ContainsKey(info.ConnectionKey.Value) || !s_transfers.TryGetValue(info.TransferKey.Value, out var transfer))
                return E_INVALIDARG;
            switch (info.Type)
            {
                case CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA:
                    var data = p.TransferData;
                    if (data.CompletionStatus.Succeeded)
                    {
                        // Offsets and lengths need no alignment here, while Windows requires them
                        // to be multiples of 4 KB, except for a length that reaches the end of the
                        // file.
                        if (data.Buffer == IntPtr.Zero || data.Offset < 0 || data.Offset + data.Length > new FileInfo(transfer.Path).Length)
                            return E_INVALIDARG;
                        var bytes = new byte[data.Length];
                        Marshal.Copy(data.Buffer, bytes, 0, bytes.Length);
                        using (var f = new FileStream(transfer.Path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                        {
                            f.Position = data.Offset;
                            f.Write(bytes, 0, bytes.Length);
                        }
                        if (Interlocked.Add(ref transfer.Remaining, -data.Length) > 0)
                            return HRESULT.S_OK;
                    }
                    transfer.Done.TrySetResult(data.CompletionStatus);
                    return HRESULT.S_OK;
                case CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS:
                    var list = p.TransferPlaceholders;
                    if (list.CompletionStatus.Succeeded)
                    {
                        var size = Marshal.SizeOf<CF_PLACEHOLDER_CREATE_INFO>();
                        // Each entry's result from CreatePlaceholder is dropped here rather than
                        // written back into the provider's array, as Windows does.
                        for (var i = 0; i < list.PlaceholderCount; i++)
                            CreatePlaceholder(transfer.Path, Marshal.PtrToStructure<CF_PLACEHOLDER_CREATE_INFO>(list.PlaceholderArray + i * size));
                        if ((list.Flags & CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION) != 0)
                        {
                            var usn = 0L;
                            Change(transfer.Path, s => s.Populated = true, ref usn);
                        }
                    }
                    // The first TRANSFER_PLACEHOLDERS completes the transfer here whatever
                    // PlaceholderTotalCount says, so entries that a provider sends in later
                    // batches, which Windows accepts, can find the key gone and get E_INVALIDARG.
                    transfer.Done.TrySetResult(list.CompletionStatus);
                    return HRESULT.S_OK;
                case CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DELETE:
                    transfer.Done.TrySetResult(p.AckDelete.CompletionStatus);
                    return HRESULT.S_OK;
                case CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME:
                    transfer.Done.TrySetResult(p.AckRename.CompletionStatus);
                    return HRESULT.S_OK;
            }
            return E_INVALIDARG;
        }

        // ---- extended attributes (libc) ----
        [DllImport("libc", SetLastError = true)] private static extern IntPtr getxattr(string path, string name, byte[] value, UIntPtr size);
        [DllImport("libc", SetLastError = true)] private static extern int setxattr(string path, string name, byte[] value, UIntPtr size, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int removexattr(string path, string name);

        private static byte[] GetAttr(string path, string name)
        {
            var full = Path.GetFullPath(path);
            var size = (long)getxattr(full, name, null, UIntPtr.Zero);
            if (size < 0)
                return null;
            var value = new byte[size];
            return (long)getxattr(full, name, value, (UIntPtr)value.Length) == size ? value : null;
        }

        private static void SetAttr(string path, string name, byte[] value)
        {
            if (setxattr(Path.GetFullPath(path), name, value, (UIntPtr)value.Length, 0) != 0)
                throw new IOException($"Cannot keep the cloud file state of {path} (errno {Marshal.GetLastWin32Error()})");
        }

        private static void RemoveAttr(string path, string name) => removexattr(Path.GetFullPath(path), name);
    }
}

// Stand-in for Vanara.PInvoke.CldApi, the Cloud Files API (see Core.cs): the types and functions
// that LibSync calls, carried out by the emulated platform in CloudFiles.cs.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using static Vanara.PInvoke.Kernel32;

namespace Vanara.PInvoke
{
    public static class CldApi
    {
        public enum CF_CALLBACK_TYPE : uint
        {
            CF_CALLBACK_TYPE_FETCH_DATA = 0,
            CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS = 3,
            CF_CALLBACK_TYPE_NOTIFY_DELETE = 9,
            CF_CALLBACK_TYPE_NOTIFY_RENAME = 11,
            CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION = 12,
            CF_CALLBACK_TYPE_NONE = 0xFFFFFFFF,
        }

        public enum CF_OPERATION_TYPE
        {
            CF_OPERATION_TYPE_TRANSFER_DATA = 0,
            CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS = 4,
            CF_OPERATION_TYPE_ACK_DELETE = 6,
            CF_OPERATION_TYPE_ACK_RENAME = 7,
        }

        [Flags] public enum CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS { CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_NONE = 0, CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION = 2 }
        [Flags] public enum CF_PLACEHOLDER_CREATE_FLAGS { CF_PLACEHOLDER_CREATE_FLAG_NONE = 0, CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION = 1, CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC = 2 }
        [Flags] public enum CF_CREATE_FLAGS { CF_CREATE_FLAG_NONE = 0 }
        [Flags]
        public enum CF_UPDATE_FLAGS
        {
            CF_UPDATE_FLAG_NONE = 0,
            CF_UPDATE_FLAG_VERIFY_IN_SYNC = 1,
            CF_UPDATE_FLAG_MARK_IN_SYNC = 2,
            CF_UPDATE_FLAG_DEHYDRATE = 4,
            CF_UPDATE_FLAG_ENABLE_ON_DEMAND_POPULATION = 8,
            CF_UPDATE_FLAG_DISABLE_ON_DEMAND_POPULATION = 0x10,
            CF_UPDATE_FLAG_CLEAR_IN_SYNC = 0x40,
        }
        [Flags] public enum CF_CONVERT_FLAGS { CF_CONVERT_FLAG_NONE = 0, CF_CONVERT_FLAG_MARK_IN_SYNC = 1 }
        public enum CF_IN_SYNC_STATE { CF_IN_SYNC_STATE_NOT_IN_SYNC = 0, CF_IN_SYNC_STATE_IN_SYNC = 1 }
        public enum CF_PIN_STATE { CF_PIN_STATE_UNSPECIFIED = 0, CF_PIN_STATE_PINNED = 1, CF_PIN_STATE_UNPINNED = 2, CF_PIN_STATE_EXCLUDED = 3 }
        [Flags] public enum CF_SET_IN_SYNC_FLAGS { CF_SET_IN_SYNC_FLAG_NONE = 0 }
        [Flags] public enum CF_SET_PIN_FLAGS { CF_SET_PIN_FLAG_NONE = 0 }
        [Flags] public enum CF_REVERT_FLAGS { CF_REVERT_FLAG_NONE = 0 }
        [Flags] public enum CF_HYDRATE_FLAGS { CF_HYDRATE_FLAG_NONE = 0 }
        [Flags] public enum CF_DEHYDRATE_FLAGS { CF_DEHYDRATE_FLAG_NONE = 0 }
        [Flags] public enum CF_OPEN_FILE_FLAGS { CF_OPEN_FILE_FLAG_NONE = 0 }
        [Flags] public enum CF_CONNECT_FLAGS { CF_CONNECT_FLAG_NONE = 0, CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH = 4 }
        [Flags] public enum CF_REGISTER_FLAGS { CF_REGISTER_FLAG_NONE = 0, CF_REGISTER_FLAG_UPDATE = 1 }
        public enum CF_HYDRATION_POLICY_PRIMARY : ushort { CF_HYDRATION_POLICY_FULL = 2 }
        [Flags] public enum CF_HYDRATION_POLICY_MODIFIER : ushort { CF_HYDRATION_POLICY_MODIFIER_NONE = 0 }
        public enum CF_POPULATION_POLICY_PRIMARY : ushort { CF_POPULATION_POLICY_FULL = 2, CF_POPULATION_POLICY_ALWAYS_FULL = 3 }
        [Flags] public enum CF_POPULATION_POLICY_MODIFIER : ushort { CF_POPULATION_POLICY_MODIFIER_NONE = 0 }
        [Flags] public enum CF_INSYNC_POLICY : uint { CF_INSYNC_POLICY_PRESERVE_INSYNC_FOR_SYNC_ENGINE = 0x80000000 }
        [Flags] public enum CF_HARDLINK_POLICY { CF_HARDLINK_POLICY_NONE = 0 }

        public struct CF_CONNECTION_KEY { internal long Value; }
        public struct CF_TRANSFER_KEY { internal long Value; }

        public struct CF_HYDRATION_POLICY { public CF_HYDRATION_POLICY_PRIMARY Primary; public CF_HYDRATION_POLICY_MODIFIER Modifier; }
        public struct CF_POPULATION_POLICY { public CF_POPULATION_POLICY_PRIMARY Primary; public CF_POPULATION_POLICY_MODIFIER Modifier; }

        public struct CF_SYNC_REGISTRATION
        {
            public uint StructSize;
            [MarshalAs(UnmanagedType.LPWStr)] public string ProviderName;
            [MarshalAs(UnmanagedType.LPWStr)] public string ProviderVersion;
            public IntPtr SyncRootIdentity;
            public uint SyncRootIdentityLength;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
            public Guid ProviderId;
        }

        public struct CF_SYNC_POLICIES
        {
            public uint StructSize;
            public CF_HYDRATION_POLICY Hydration;
            public CF_POPULATION_POLICY Population;
            public CF_INSYNC_POLICY InSync;
            public CF_HARDLINK_POLICY HardLink;
        }

        public struct CF_SYNC_ROOT_STANDARD_INFO
        {
            public CF_POPULATION_POLICY PopulationPolicy;
            public string ProviderName;
        }

        public struct CF_FS_METADATA
        {
            public FILE_BASIC_INFO BasicInfo;
            public long FileSize;
        }

        public struct CF_FILE_RANGE { public long StartingOffset; public long Length; }

        public struct CF_PLACEHOLDER_CREATE_INFO
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string RelativeFileName;
            public CF_FS_METADATA FsMetadata;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
            public CF_PLACEHOLDER_CREATE_FLAGS Flags;
            public HRESULT Result;
        }

        public struct CF_PLACEHOLDER_BASIC_INFO
        {
            public CF_PIN_STATE PinState;
            public CF_IN_SYNC_STATE InSyncState;
            /// <summary>The whole identity (laid out in memory as a trailing array).</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] FileIdentity;
        }

        public struct CF_CALLBACK_INFO
        {
            public CF_CONNECTION_KEY ConnectionKey;
            public CF_TRANSFER_KEY TransferKey;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
            public string VolumeDosName;
            public string NormalizedPath;
        }

        public struct CF_CALLBACK_PARAMETERS
        {
            public FETCHDATA FetchData;
            public FETCHPLACEHOLDERS FetchPlaceholders;
            public RENAME Rename;
            public RENAMECOMPLETION RenameCompletion;

            public struct FETCHDATA { public long RequiredFileOffset; public long RequiredLength; }
            public struct FETCHPLACEHOLDERS { public string Pattern; }
            /// <summary>TargetPath is the new path without its volume (VolumeDosName).</summary>
            public struct RENAME { public string TargetPath; }
            public struct RENAMECOMPLETION { public string SourcePath; }
        }

        public delegate void CF_CALLBACK(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters);

        public struct CF_CALLBACK_REGISTRATION
        {
            public CF_CALLBACK_TYPE Type;
            public CF_CALLBACK Callback;
            public static readonly CF_CALLBACK_REGISTRATION CF_CALLBACK_REGISTRATION_END = new CF_CALLBACK_REGISTRATION { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE };
        }

        public struct CF_OPERATION_INFO
        {
            public uint StructSize;
            public CF_OPERATION_TYPE Type;
            public CF_CONNECTION_KEY ConnectionKey;
            public CF_TRANSFER_KEY TransferKey;
        }

        public struct CF_OPERATION_PARAMETERS
        {
            public uint ParamSize;
            public TRANSFERDATA TransferData;
            public TRANSFERPLACEHOLDERS TransferPlaceholders;
            public ACKDELETE AckDelete;
            public ACKRENAME AckRename;

            /// <summary>The size of the parameter block that ends with the given member (the header takes 8 bytes).</summary>
            public static uint CF_SIZE_OF_OP_PARAM<T>() where T : struct => (uint)(8 + Marshal.SizeOf<T>());

            public struct TRANSFERDATA { public NTStatus CompletionStatus; public IntPtr Buffer; public long Offset; public long Length; }
            public struct TRANSFERPLACEHOLDERS
            {
                public CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS Flags;
                public NTStatus CompletionStatus;
                public long PlaceholderTotalCount;
                public IntPtr PlaceholderArray;
                public uint PlaceholderCount;
                public uint EntriesProcessed;
            }
            public struct ACKDELETE { public NTStatus CompletionStatus; }
            public struct ACKRENAME { public NTStatus CompletionStatus; }
        }

        /// <summary>A handle opened through the cloud filter (CfOpenFileWithOplock).</summary>
        public class SafeHCFFILE : SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeHCFFILE(IntPtr handle) : base(true) { SetHandle(handle); }
            protected override bool ReleaseHandle() => CloudFiles.Close(handle);
        }

        /// <summary>
        /// Only the provider name, the file identity and the primary population policy are kept
        /// here; RegisterFlags and the other policies are ignored, whereas Windows records them and
        /// honours CF_REGISTER_FLAG_UPDATE.
        /// </summary>
        public static HRESULT CfRegisterSyncRoot(string SyncRootPath, in CF_SYNC_REGISTRATION Registration, in CF_SYNC_POLICIES Policies, CF_REGISTER_FLAGS RegisterFlags) =>
            CloudFiles.Register(SyncRootPath, Registration, Policies);

        public static HRESULT CfUnregisterSyncRoot(string SyncRootPath) => CloudFiles.Unregister(SyncRootPath);

        /// <summary>Throws Win32Exception (ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT) when no sync root holds the path.</summary>
        public static T CfGetSyncRootInfoByPath<T>(string FilePath) where T : struct
        {
            var root = CloudFiles.FindRoot(CloudFiles.Native(FilePath));
            if (root == null)
                throw new Win32Exception(CloudFiles.ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT);
            // Any T other than CF_SYNC_ROOT_STANDARD_INFO throws InvalidCastException here, and
            // only the provider name and the primary population policy are filled in; Windows also
            // reports the population modifier and more.
            return (T)(object)new CF_SYNC_ROOT_STANDARD_INFO
            {
                ProviderName = root.ProviderName,
                PopulationPolicy = new CF_POPULATION_POLICY { Primary = root.Population },
            };
        }

        /// <summary>
        /// CallbackContext and ConnectFlags are ignored here: callbacks always get an empty
        /// VolumeDosName and the whole path in NormalizedPath, where Windows puts the volume in
        /// VolumeDosName.
        /// </summary>
        public static HRESULT CfConnectSyncRoot(string SyncRootPath, CF_CALLBACK_REGISTRATION[] CallbackTable, IntPtr CallbackContext, CF_CONNECT_FLAGS ConnectFlags, out CF_CONNECTION_KEY ConnectionKey) =>
            CloudFiles.Connect(SyncRootPath, CallbackTable, out ConnectionKey);

        public static HRESULT CfDisconnectSyncRoot(CF_CONNECTION_KEY ConnectionKey) => CloudFiles.Disconnect(ConnectionKey);

        /// <summary>
        /// OpParams is passed on by value, so nothing comes back in it, such as the
        /// EntriesProcessed that Windows reports for TRANSFER_PLACEHOLDERS.
        /// </summary>
        public static HRESULT CfExecute(in CF_OPERATION_INFO OpInfo, ref CF_OPERATION_PARAMETERS OpParams) => CloudFiles.Execute(OpInfo, OpParams);

        /// <summary>Explorer's progress display: there is no Explorer here, so nothing shows it.</summary>
        public static HRESULT CfReportProviderProgress(CF_CONNECTION_KEY ConnectionKey, CF_TRANSFER_KEY TransferKey, long ProviderProgressTotal, long ProviderProgressCompleted) => HRESULT.S_OK;

        /// <summary>
        /// The handle is only a key into the handle table of CloudFiles, not an open file, so no
        /// oplock is taken, unlike on Windows, and Flags are ignored; a missing item gives
        /// ERROR_FILE_NOT_FOUND.
        /// </summary>
        public static HRESULT CfOpenFileWithOplock(string FilePath, CF_OPEN_FILE_FLAGS Flags, out SafeHCFFILE ProtectedHandle)
        {
            var path = CloudFiles.Native(FilePath);
            var exists = File.Exists(path) || Directory.Exists(path);
            ProtectedHandle = new SafeHCFFILE(exists ? CloudFiles.Open(path) : new IntPtr(-1));
            return exists ? HRESULT.S_OK : HRESULT.HRESULT_FROM_WIN32(new Win32Error(2));
        }

        /// <summary>The protected handle and its Win32 handle are one entry of the handle table here.</summary>
        public static IntPtr CfGetWin32HandleFromProtectedHandle(SafeHCFFILE ProtectedHandle) => ProtectedHandle.DangerousGetHandle();

        /// <summary>Throws Win32Exception (ERROR_NOT_A_CLOUD_FILE) for an item that is no placeholder.</summary>
        public static T CfGetPlaceholderInfo<T>(HFILE FileHandle) where T : struct
        {
            var state = CloudFiles.StateOf(CloudFiles.PathOf(FileHandle));
            if (state == null)
                throw new Win32Exception(CloudFiles.ERROR_NOT_A_CLOUD_FILE);
            return (T)(object)new CF_PLACEHOLDER_BASIC_INFO
            {
                PinState = state.Pin,
                InSyncState = state.InSync ? CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC : CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_NOT_IN_SYNC,
                FileIdentity = state.Identity,
            };
        }

        public static HRESULT CfCreatePlaceholders(string BaseDirectoryPath, CF_PLACEHOLDER_CREATE_INFO[] PlaceholderArray, uint PlaceholderCount, CF_CREATE_FLAGS CreateFlags, out uint EntriesProcessed)
        {
            EntriesProcessed = 0;
            var dir = CloudFiles.Native(BaseDirectoryPath);
            if (CloudFiles.FindRoot(dir) == null)
                return CloudFiles.FromWin32(CloudFiles.ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT);
            var hr = HRESULT.S_OK;
            for (var i = 0; i < PlaceholderCount; i++, EntriesProcessed++)
            {
                PlaceholderArray[i].Result = CloudFiles.CreatePlaceholder(dir, PlaceholderArray[i]);
                if (PlaceholderArray[i].Result.Failed)
                    hr = PlaceholderArray[i].Result;
            }
            return hr;
        }

        /// <summary>
        /// DehydrateRangeArray is ignored, so DEHYDRATE drops the whole file. Of FsMetadata, only a
        /// nonzero last-write time applies, plus the size when dehydrating or offline. The input
        /// UpdateUsn is only overwritten here and never compared with the item's, as Windows does.
        /// </summary>
        public static HRESULT CfUpdatePlaceholder(HFILE FileHandle, in CF_FS_METADATA FsMetadata, IntPtr FileIdentity, uint FileIdentityLength,
            CF_FILE_RANGE[] DehydrateRangeArray, uint DehydrateRangeCount, CF_UPDATE_FLAGS UpdateFlags, ref long UpdateUsn, IntPtr Overlapped = default) =>
            CloudFiles.Update(CloudFiles.PathOf(FileHandle), FsMetadata, CloudFiles.Bytes(FileIdentity, FileIdentityLength), UpdateFlags, ref UpdateUsn);

        /// <summary>
        /// The input InSyncUsn is not compared with the item's USN before the change, as Windows
        /// does; it only receives the new one.
        /// </summary>
        public static HRESULT CfSetInSyncState(HFILE FileHandle, CF_IN_SYNC_STATE InSyncState, CF_SET_IN_SYNC_FLAGS InSyncFlags, ref long InSyncUsn)
        {
            var usn = InSyncUsn;
            var hr = CloudFiles.Change(CloudFiles.PathOf(FileHandle), s => s.InSync = InSyncState == CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC, ref usn);
            InSyncUsn = usn;
            return hr;
        }

        public static HRESULT CfSetPinState(HFILE FileHandle, CF_PIN_STATE PinState, CF_SET_PIN_FLAGS PinFlags, IntPtr Overlapped = default)
        {
            var usn = 0L;
            return CloudFiles.Change(CloudFiles.PathOf(FileHandle), s => s.Pin = PinState, ref usn);
        }

        public static HRESULT CfConvertToPlaceholder(HFILE FileHandle, IntPtr FileIdentity, uint FileIdentityLength, CF_CONVERT_FLAGS ConvertFlags, out long ConvertUsn, IntPtr Overlapped = default) =>
            CloudFiles.Convert(CloudFiles.PathOf(FileHandle), CloudFiles.Bytes(FileIdentity, FileIdentityLength),
                (ConvertFlags & CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC) != 0, out ConvertUsn);

        public static HRESULT CfRevertPlaceholder(HFILE FileHandle, CF_REVERT_FLAGS RevertFlags, IntPtr Overlapped = default) =>
            CloudFiles.Revert(CloudFiles.PathOf(FileHandle));

        /// <summary>Asks the connected provider for the data (FETCH_DATA) and returns once it is written.</summary>
        public static HRESULT CfHydratePlaceholder(HFILE FileHandle, long StartingOffset, long Length, CF_HYDRATE_FLAGS HydrateFlags, IntPtr Overlapped = default) =>
            CloudFiles.Hydrate(CloudFiles.PathOf(FileHandle));

        /// <summary>
        /// The range and flags are ignored here, so the whole file is emptied and goes offline,
        /// where Windows dehydrates just that range; CfHydratePlaceholder likewise fetches the
        /// whole file whatever range it is given.
        /// </summary>
        public static HRESULT CfDehydratePlaceholder(HFILE FileHandle, long StartingOffset, long Length, CF_DEHYDRATE_FLAGS DehydrateFlags, IntPtr Overlapped = default)
        {
            var path = CloudFiles.PathOf(FileHandle);
            var usn = 0L;
            return CloudFiles.Change(path, s => CloudFiles.Dehydrate(path, s, new FileInfo(path).Length), ref usn);
        }
    }
}

/*
 * Connects a folder to the Windows cloud files platform as a sync root and answers the platform's
 * callbacks by forwarding them to a `CloudCallback`. `ConnectAsync` builds a table of native
 * callbacks. Each callback copies what it needs out of the callback structures and hands it to a
 * local handler. That handler calls the matching `CloudCallback` member and reports the outcome
 * back through `CfExecute`, using the connection and transfer keys. File data is streamed in
 * chunks, with progress pushed both to the platform and to the file's shell properties. Directory
 * listings become placeholders through `TransferPlaceholders`, which keeps all native memory alive
 * until its `CfExecute` call has returned.
 */
using LibSync.Helpers;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using Vanara.Extensions;
using Vanara.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.Ole32;
using System.Runtime.CompilerServices;
using static Vanara.PInvoke.PropSys;
using static Vanara.PInvoke.Shell32;
using static Vanara.PInvoke.Kernel32;
using static Vanara.PInvoke.CldApi;

namespace LibSync
{
    /// <summary>
    /// Holds the sync-root path, provider id and full-mode switch. It hands them, together with the
    /// live connection, to a `CloudEngine3` once `ConnectAsync` succeeds.
    /// </summary>
    public class CloudEngine2
    {
        ILogger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Not read here; it is only passed on to the `CloudEngine3` that `ConnectAsync` returns.
        /// </summary>
        readonly bool _alwaysFull;
        readonly string _rootDir;
        readonly Guid _providerId;
        /// <summary>
        /// Only stores its arguments; nothing is registered or connected until `ConnectAsync` or
        /// `UnregisterAsync` is called.
        /// </summary>
        public CloudEngine2(string rootDir, Guid providerId, bool alwaysFull)
        {
            _alwaysFull = alwaysFull;
            _rootDir = rootDir;
            _providerId = providerId;
        }
        /// <summary>
        /// Runs `CfUnregisterSyncRoot` on a thread-pool thread so the caller is not blocked, and
        /// turns a failing HRESULT into a thrown exception.
        /// </summary>
        public async Task UnregisterAsync()
        {
            (await Task.Run(() => CldApi.CfUnregisterSyncRoot(_rootDir))).ThrowIfFailed();
        }
        /// <summary>
        /// Registers the callback table on the sync root and returns the resulting connection
        /// wrapped in a `CloudEngine3`. Throws if the platform refuses the connection.
        /// </summary>
        public async Task<CloudEngine3> ConnectAsync(CloudCallback cloudCallback)
        {
            // Yields first, so the caller gets the Task back before the blocking native connect
            // call runs.
            await Task.Yield();

            // The token is handed to every `FetchDataAsync` call and then to the returned
            // `CloudEngine3`. It is not cancelled anywhere in this class.
            var cancel = new CancellationTokenSource();
            // Native code keeps calling these delegates after this method returns, so whoever
            // holds the table must keep it referenced while the connection is open. The END entry
            // terminates the array for the platform.
            var callbackTable = new[]
            {
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA,
                    Callback = (in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters) =>
                    {
                        // The identity bytes are copied into a managed array here because the
                        // native pointer is only valid during the callback, while the handlers run
                        // asynchronously afterwards.
                        byte[] fileIdentity = CaptureBytes.From(CallbackInfo.FileIdentity, CallbackInfo.FileIdentityLength);
                        // The returned Task is not awaited, so the callback returns at once and
                        // the transfer continues in the background. `CallbackParameters` is passed
                        // by value because async methods cannot take `in` parameters.
                        HandleFetchDataAsync(CallbackInfo.ConnectionKey, CallbackInfo.TransferKey,
                            fileIdentity, CallbackInfo.VolumeDosName + CallbackInfo.NormalizedPath, CallbackParameters);
                    }
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE,
                    Callback = (in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters) =>
                    {
                        // The keys are copied into locals because C# does not allow `in`
                        // parameters to be captured by the reply lambda, which runs after the
                        // callback has returned.
                        var connectionKey = CallbackInfo.ConnectionKey;
                        var transferKey = CallbackInfo.TransferKey;
                        byte[] fileIdentity = CaptureBytes.From(CallbackInfo.FileIdentity, CallbackInfo.FileIdentityLength);
                        HandleNotifyDeleteAsync(fileIdentity,
                            CallbackInfo.VolumeDosName, CallbackInfo.NormalizedPath, reply => {
                                // The reply value is an HRESULT-style int from the handler. Zero
                                // acknowledges the delete, and any other value is turned into an
                                // NTSTATUS that refuses it.
                                CF_OPERATION_PARAMETERS operationParameters = new()
                                {
                                    ParamSize = CF_OPERATION_PARAMETERS.CF_SIZE_OF_OP_PARAM<CF_OPERATION_PARAMETERS.ACKDELETE>(),
                                    AckDelete = new()
                                    {
                                        CompletionStatus = NTStatus.NTSTATUS_FROM_WIN32(unchecked((uint)reply))
                                    }
                                };
                                CF_OPERATION_INFO operationInfo = new()
                                {
                                    StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
                                    Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DELETE,
                                    ConnectionKey = connectionKey,
                                    TransferKey = transferKey,
                                };
                                // A failed acknowledgement is only logged, because the reply runs
                                // inside a fire-and-forget handler with no caller to throw to.
                                var hr = CldApi.CfExecute(operationInfo, ref operationParameters);
                                if (hr.Failed)
                                {
                                    _log.Warn(hr.GetException(), "CldApi.CfExecute エラー 0x{0:X8}", (int)hr);
                                }
                            });
                    }
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME,
                    Callback = (in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters) =>
                    {
                        var connectionKey = CallbackInfo.ConnectionKey;
                        var transferKey = CallbackInfo.TransferKey;
                        byte[] fileIdentity = CaptureBytes.From(CallbackInfo.FileIdentity, CallbackInfo.FileIdentityLength);
                        // Same acknowledgement pattern as for deletes, but with an ACK_RENAME
                        // operation and the rename's target path passed on to the handler.
                        HandleNotifyRenameAsync(fileIdentity,
                            CallbackInfo.VolumeDosName, CallbackInfo.NormalizedPath, CallbackParameters.Rename, reply => {
                                CF_OPERATION_PARAMETERS operationParameters = new()
                                {
                                    ParamSize = CF_OPERATION_PARAMETERS.CF_SIZE_OF_OP_PARAM<CF_OPERATION_PARAMETERS.ACKRENAME>(),
                                    AckRename = new()
                                    {
                                        CompletionStatus = NTStatus.NTSTATUS_FROM_WIN32(unchecked((uint)reply))
                                    }
                                };
                                CF_OPERATION_INFO operationInfo = new()
                                {
                                    StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
                                    Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME,
                                    ConnectionKey = connectionKey,
                                    TransferKey = transferKey,
                                };
                                var hr = CldApi.CfExecute(operationInfo, ref operationParameters);
                                if (hr.Failed)
                                {
                                    _log.Warn(hr.GetException(), "CldApi.CfExecute エラー 0x{0:X8}", (int)hr);
                                }
                            });
                    }
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION,
                    Callback = (in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters) =>
                    {
                        byte[] fileIdentity = CaptureBytes.From(CallbackInfo.FileIdentity, CallbackInfo.FileIdentityLength);
                        // Rename completion needs no acknowledgement, so no keys are captured and
                        // no reply delegate is passed.
                        HandleNotifyRenameCompletionAsync(fileIdentity,
                            CallbackInfo.VolumeDosName, CallbackInfo.NormalizedPath, CallbackParameters.RenameCompletion);
                    }
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS,
                    Callback = (in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters) =>
                    {
                        // Unlike the other callbacks, this one answers synchronously, before it
                        // returns, because the placeholders must be transferred with this
                        // callback's transfer key.
                        var connectionKey = CallbackInfo.ConnectionKey;
                        var transferKey = CallbackInfo.TransferKey;
                        byte[] fileIdentity = CaptureBytes.From(CallbackInfo.FileIdentity, CallbackInfo.FileIdentityLength);
                        // A null search pattern from the platform is replaced by "*", so the
                        // callback is asked for every entry.
                        var arg = new FetchPlaceholdersArg
                        {
                            FileIdentity = fileIdentity,
                            FilePath = CallbackInfo.VolumeDosName + CallbackInfo.NormalizedPath,
                            RelativePath = CallbackInfo.NormalizedPath,
                            Pattern = CallbackParameters.FetchPlaceholders.Pattern ?? "*",
                        };
                        new Random().Next();
                        try
                        {
                            // Blocks the callback thread until the listing is ready. `.Result`
                            // wraps failures in an `AggregateException`, so the HResult reported
                            // in the catch below is that wrapper's value.
                            var results = Task.Run(() => cloudCallback.FetchPlaceholdersAsync(arg)).Result;
                            TransferPlaceholders(connectionKey, transferKey, results);
                        }
                        catch (Exception ex)
                        {
                            // A failure, including a failed `CfExecute` inside the first
                            // `TransferPlaceholders` call, is answered with an error-only transfer
                            // carrying no entries, so the platform's request is still completed.
                            _log.Warn(ex, "cloudCallback.FetchPlaceholdersAsync エラー");
                            TransferPlaceholders(connectionKey, transferKey, new TransferPlaceholdersResult()
                            {
                                HResult = ex.HResult
                            });
                        }
                    }
                },
                CF_CALLBACK_REGISTRATION.CF_CALLBACK_REGISTRATION_END,
            };
            // `REQUIRE_FULL_FILE_PATH` asks the platform to supply full paths in callback info.
            // The handlers prefix `VolumeDosName` to `NormalizedPath` to form the full client
            // path.
            HRESULT hResult = CldApi.CfConnectSyncRoot(_rootDir,
                callbackTable, IntPtr.Zero,
                CF_CONNECT_FLAGS.CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH, out var connectionKey);
            // On failure nothing is returned, so the callback table and token source created above
            // are dropped.
            if (hResult.Failed)
            {
                _log.Warn(hResult.GetException(), "CldApi.CfConnectSyncRoot エラー 0x{0:X8}", (int)hResult);
                throw hResult.GetException();
            }
            // Tells Explorer to refresh the root directory so that the now-connected sync root is
            // shown with current state.
            Shell32.SHChangeNotify(SHCNE.SHCNE_UPDATEDIR, SHCNF.SHCNF_PATHA | SHCNF.SHCNF_FLUSH | SHCNF.SHCNF_FLUSHNOWAIT, _rootDir, null);
            // The connection key from `CfConnectSyncRoot` travels with the table and token source;
            // disconnecting is left to the returned object.
            return new CloudEngine3(connectionKey, _rootDir, _providerId, callbackTable, cancel, _alwaysFull);

            // Satisfies one FETCH_DATA request by repeatedly asking the callback for the bytes
            // still missing, starting at `fileOffset`, until `length` reaches zero or something
            // fails.
            async Task HandleFetchDataAsync(CF_CONNECTION_KEY connectionKey, CF_TRANSFER_KEY transferKey, byte[] fileIdentity,
                string clientPath, CF_CALLBACK_PARAMETERS CallbackParameters)
            {
                // `RequiredFileOffset` and `RequiredLength` give the byte range the platform is
                // waiting for. `fileOffset` and `length` are then advanced chunk by chunk inside
                // `TransferData`.
                var fetchData = CallbackParameters.FetchData;
                long fileOffset = fetchData.RequiredFileOffset;
                long length = fetchData.RequiredLength;
                // Each pass restarts the callback at the first byte not yet delivered. If a
                // callback returns after delivering only part of the range, the next pass asks for
                // the rest.
                while (0 < length)
                {
                    // Snapshot used after the callback returns to detect a pass that delivered no
                    // bytes at all.
                    var lengthBefore = length;
                    try
                    {
                        await cloudCallback.FetchDataAsync(new FetchDataArg
                        {
                            ClientPath = clientPath,
                            FileIdentity = fileIdentity,
                            FileOffset = fileOffset,
                            Length = length,
                            CancellationToken = cancel.Token,
                            TransferData = received =>
                            {
                                // Rejects a chunk larger than the bytes still owed. For example,
                                // with 100 bytes left, a 150-byte chunk throws instead of writing
                                // past the requested range.
                                if (length < 0 || length < received.Length)
                        throw new ArgumentOutOfRangeException($"0 ≦ {length} ＜ {received.Length}");
                                // Reached only with an empty chunk after the range is complete; it
                                // is ignored rather than sent as a zero-length transfer.
                                if (length == 0)
                                  return;
                                // The chunk is copied into memory whose pointer is handed to
                                // `CfExecute`. That memory must stay valid until `CfExecute`
                                // returns, which is why the call sits inside this using block.
                                using (var mem = new BytesHere(received.ToArray()))
                                {
                                    // `Offset` captures `fileOffset` before the counters below
                                    // advance it, so each chunk is written where it starts.
                                    CF_OPERATION_PARAMETERS operationParameters = new()
                                    {
                                        ParamSize = CF_OPERATION_PARAMETERS.CF_SIZE_OF_OP_PARAM<CF_OPERATION_PARAMETERS.TRANSFERDATA>(),
                                        TransferData = new()
                                        {
                                            CompletionStatus = NTStatus.STATUS_SUCCESS,  // ブロックをメモリに入れたので成功です。書込みエラーを検知してるわけではないですっ
                                            Buffer = mem.Ptr,
                                            Offset = fileOffset,
                                            Length = mem.Length
                                        }
                                    };
                                    // Example: for a request of offset 0 and length 10000, a first
                                    // chunk of 4096 bytes leaves `fileOffset` at 4096 and `length`
                                    // at 5904.
                                    fileOffset += received.Length;
                                    length -= received.Length;
                                    // Progress is measured against the original request. After
                                    // that first chunk, total is 10000 and completed is 4096.
                                    var total = fetchData.RequiredLength;
                                    var completed = fetchData.RequiredLength - length;
                                    // Progress is reported to the platform before the chunk itself
                                    // is transferred.
                                    var hr = CldApi.CfReportProviderProgress(connectionKey, transferKey, total, completed);

                                    CF_OPERATION_INFO operationInfo = new()
                                    {
                                        StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
                                        Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
                                        ConnectionKey = connectionKey,
                                        TransferKey = transferKey,
                                    };
                                    // A failed transfer throws out of `TransferData`. If the
                                    // exception reaches the catch below, the remaining range is
                                    // reported as failed.
                                    hr = CldApi.CfExecute(operationInfo, ref operationParameters);
                                    if (hr.Failed)
                                    {
                                        _log.Warn(hr.GetException(), "CldApi.CfExecute エラー 0x{0:X8}", (int)hr);
                                        throw hr.GetException();
                                    }
                                    // The shell-property update is best effort: if no shell item
                                    // can be created for the path, the chunk still counts as
                                    // delivered and no error is raised.
                                    object ptr = null;
                                    hr = Shell32.SHCreateItemFromParsingName(clientPath, null, IID_IShellItem2, ref ptr);
                                    if (hr.Succeeded)
                                    {
                                        try
                                        {
                                            // Only volatile properties are opened for writing,
                                            // which is where the transfer progress and status
                                            // values below are stored.
                                            var propertyStore = ((IShellItem2)ptr).GetPropertyStore
                                            (
                                                GETPROPERTYSTOREFLAGS.GPS_READWRITE | GETPROPERTYSTOREFLAGS.GPS_VOLATILEPROPERTIESONLY,
                                                IID_IPropertyStore
                                            );
                                            try
                                            {
                                                SYNC_TRANSFER_STATUS TransferStatus;
                                                // While bytes remain the file is shown as
                                                // transferring. Once completed equals total (10000
                                                // of 10000 in the example), the status is cleared to
                                                // none.
                                                if (completed == total)
                                                {
                                                    TransferStatus = SYNC_TRANSFER_STATUS.STS_NONE;
                                                }
                                                else
                                                {
                                                    TransferStatus = SYNC_TRANSFER_STATUS.STS_TRANSFERRING;
                                                }
                                                // The progress property is a two-element unsigned
                                                // 64-bit array holding completed first and total
                                                // second.
                                                using (var completionSource = OleAut32.SafeArrayCreateVector(VARTYPE.VT_UI8, 0, 2))
                                                {
                                                    completionSource.SetValue(completed, 0);
                                                    completionSource.SetValue(total, 1);
                                                    propertyStore.SetValue(StorageProviderTransferProgress, new PROPVARIANT(completionSource, VarEnum.VT_ARRAY | VarEnum.VT_UI8));
                                                }
                                                propertyStore.SetValue(PROPERTYKEY.System.SyncTransferStatus, new PROPVARIANT((uint)TransferStatus, VarEnum.VT_UI4));
                                                // Commit is required for the values set above to be
                                                // stored; the change notification then makes
                                                // Explorer redraw that one item.
                                                propertyStore.Commit();
                                                Shell32.SHChangeNotify(SHCNE.SHCNE_UPDATEITEM, SHCNF.SHCNF_PATHW, clientPath, null);
                                            }
                                            finally
                                            {
                                                // The property store is released before the shell
                                                // item it came from, in the reverse order of
                                                // acquisition.
                                                Marshal.ReleaseComObject(propertyStore);
                                            }
                                        }
                                        finally
                                        {
                                            Marshal.ReleaseComObject(ptr);
                                        }
                                    }
                                }
                            }
                        });
                        // A callback that returns without delivering any bytes would otherwise
                        // make the loop call it again forever with the same range. Treating it as
                        // end of stream sends control to the failure path.
                        if (length == lengthBefore)
                            throw new System.IO.EndOfStreamException();
                    }
                    catch (Exception ex)
                    {
                        // Cancellation is expected during normal use and is logged only at debug
                        // level; all other errors are warnings.
                        if (ex is OperationCanceledException)
                        {
                            _log.Debug(ex, "cloudCallback.FetchDataAsync はキャンセルされました");
                        }
                        else
                        {
                            _log.Warn(ex, "cloudCallback.FetchDataAsync エラー");
                        }
                        // Reports the undelivered remainder, from the current `fileOffset` for
                        // `length` bytes, as unsuccessful with no buffer, so the platform stops
                        // waiting for it.
                        var emptyData = new CF_OPERATION_PARAMETERS()
                        {
                            ParamSize = CF_OPERATION_PARAMETERS.CF_SIZE_OF_OP_PARAM<CF_OPERATION_PARAMETERS.TRANSFERDATA>(),
                            TransferData = new()
                            {
                                CompletionStatus = NTStatus.STATUS_UNSUCCESSFUL,
                                Buffer = IntPtr.Zero,
                                Offset = fileOffset,
                                Length = length
                            }
                        };
                        CF_OPERATION_INFO emptyInfo = new()
                        {
                            StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
                            Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA,
                            ConnectionKey = connectionKey,
                            TransferKey = transferKey,
                        };
                        // A failure to report the failure is only logged, because there is no
                        // caller left to throw to.
                        var hr = CldApi.CfExecute(emptyInfo, ref emptyData);
                        if (hr.Failed)
                        {
                            _log.Warn(hr.GetException(), "CldApi.CfExecute エラー 0x{0:X8}", (int)hr);
                        }
                        // Leaves the loop after any error, so a failed range is never retried
                        // within the same request.
                        break;
                    }
                }
            }

            // `reply` must be called exactly once with the outcome. Every path below does so, and
            // the reply sends the acknowledgement with the keys captured by the callback.
            async Task HandleNotifyDeleteAsync(byte[] fileIdentity, string rootPrefix, string clientPath, Action<int> reply)
            {
                // When no delete handler is set, the delete is acknowledged as successful and
                // this returns.
                if (cloudCallback.DeleteAsync is null)
                {
                    reply(0);
                    return;
                }
                try
                {
                    // `FilePath` is the full path, built from the volume prefix and the normalized
                    // path. `RelativePath` keeps the normalized path alone.
                    await cloudCallback.DeleteAsync(new DeleteCompletionArg
                    {
                        FileIdentity = fileIdentity,
                        FilePath = rootPrefix + clientPath,
                        RelativePath = clientPath,
                    });
                    reply(0);
                }
                catch (Exception ex)
                {
                    // The exception's HResult becomes the refusal status sent to the platform.
                    reply(ex.HResult);
                }
            }

            // Forwards a pending rename and acknowledges it, or refuses it with the handler's
            // HResult, through `reply`.
            async Task HandleNotifyRenameAsync(byte[] fileIdentity, string rootPrefix, string clientPath,
                CF_CALLBACK_PARAMETERS.RENAME Rename, Action<int> reply)
            {
                // When no rename handler is set, the rename is acknowledged as successful, the
                // same as for deletes.
                if (cloudCallback.RenameAsync is null)
                {
                    reply(0);
                    return;
                }
                try
                {
                    // `Rename.TargetPath` is the destination and `clientPath` the current
                    // location; both are made absolute with the same volume prefix.
                    var arg = new RenameArg
                    {
                        FileIdentity = fileIdentity,
                        FilePath = rootPrefix + Rename.TargetPath,
                        SourceFilePath = rootPrefix + clientPath,
                        SourceRelativePath = clientPath,
                    };
                    await cloudCallback.RenameAsync(arg);
                    reply(0);
                }
                catch (Exception ex)
                {
                    reply(ex.HResult);
                }
            }

            // Informs the callback after a rename has finished. There is nothing to acknowledge,
            // so errors are not caught and simply end the unawaited Task.
            async Task HandleNotifyRenameCompletionAsync(byte[] fileIdentity, string rootPrefix, string clientPath,
                CF_CALLBACK_PARAMETERS.RENAMECOMPLETION RenameCompletion)
            {
                if (cloudCallback.RenameCompletionAsync is null)
                {
                    return;
                }
                // Here `clientPath` is already the new location and `RenameCompletion.SourcePath`
                // the old one, the reverse of the pending-rename case.
                await cloudCallback.RenameCompletionAsync(new RenameCompletionArg
                {
                    FileIdentity = fileIdentity,
                    FilePath = rootPrefix + clientPath,
                    SourceFilePath = rootPrefix + RenameCompletion.SourcePath,
                });
            }
        }

        /// <summary>
        /// Maps only the Normal and Directory bits. For example, Directory | Hidden becomes
        /// FILE_ATTRIBUTE_DIRECTORY alone, and every other attribute bit is dropped.
        /// </summary>
        static FileFlagsAndAttributes ConvertAttributes(System.IO.FileAttributes attributes)
        {
            FileFlagsAndAttributes fileFlags = 0;
            if ((attributes & System.IO.FileAttributes.Normal) != 0)
            {
                fileFlags |= FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL;
            }
            if ((attributes & System.IO.FileAttributes.Directory) != 0)
            {
                fileFlags |= FileFlagsAndAttributes.FILE_ATTRIBUTE_DIRECTORY;
            }
            return fileFlags;
        }
        /// <summary>
        /// Interface ids needed by `SHCreateItemFromParsingName` and `GetPropertyStore`; they are
        /// read once from the `GuidAttribute` on the interop interface types.
        /// </summary>
        static readonly Guid IID_IShellItem2;
        static readonly Guid IID_IPropertyStore;
        static CloudEngine2()
        {
            IID_IShellItem2 = Guid.Parse(typeof(IShellItem2).GetCustomAttribute<GuidAttribute>().Value);
            IID_IPropertyStore = Guid.Parse(typeof(IPropertyStore).GetCustomAttribute<GuidAttribute>().Value);
        }
        /// <summary>
        /// Property key for the transfer progress array written during data transfers.
        /// </summary>
        static readonly PROPERTYKEY StorageProviderTransferProgress = new PROPERTYKEY(Guid.Parse("E77E90DF-6271-4F5B-834F-2DD1F245DDA4"), 4);
        static readonly PROPERTYKEY StorageProviderState = new PROPERTYKEY(Guid.Parse("E77E90DF-6271-4F5B-834F-2DD1F245DDA4"), 3);

        /// <summary>メモリ確保と解放（ネイティブ コードとやり取りする際に使ってください）</summary>
        private class AllocHandles : IDisposable
        {
            /// <summary>
            /// Every block handed out by `Allocate`; all of them are freed together by `Dispose`.
            /// </summary>
            List<IntPtr> _handles = new();
            /// <summary>適当なサイズのメモリ確保（ネイティブ コードとやり取りする際に使ってください）</summary>
            /// <param name="size">サイズ（正の値を指定してください）</param>
            /// <returns>メモリハンドル</returns>
            public IntPtr Allocate(int size)
            {
                // A size of zero or less still allocates one byte, so a non-null pointer is always
                // returned.
                var ptr = Marshal.AllocCoTaskMem(Math.Max(1, size));
                _handles.Add(ptr);
                return ptr;
            }
            /// <summary>適当なサイズのメモリ確保（ネイティブ コードとやり取りする際に使ってください）</summary>
            /// <param name="contents">サイズ（正の値を指定してください）</param>
            /// <returns>メモリハンドル</returns>
            public IntPtr Allocate(byte[] contents)
            {
                // A null array allocates nothing and returns `IntPtr.Zero`, which is not tracked.
                // An empty array gets a one-byte block with nothing copied into it.
                if (contents is not null)
                {
                    var ptr = Marshal.AllocCoTaskMem(Math.Max(1, contents.Length));
                    Marshal.Copy(contents, 0, ptr, contents.Length);
                    _handles.Add(ptr);
                    return ptr;
                }
                return IntPtr.Zero;
            }
            /// <summary>解放</summary>
            public void Dispose()
            {
                // Zero pointers are skipped; each tracked block is freed with `FreeCoTaskMem`,
                // matching `AllocCoTaskMem` above.
                foreach (var one in _handles)
                {
                    if (one != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(one);
                    }
                }
                // Clearing the list means a second `Dispose` frees nothing again.
                _handles.Clear();
            }
        }
        /// <summary>
        /// Answers a FETCH_PLACEHOLDERS request with the given entries and status, and throws if
        /// the platform rejects the answer.
        /// </summary>
        private void TransferPlaceholders(CF_CONNECTION_KEY connectionKey, CF_TRANSFER_KEY transferKey, TransferPlaceholdersResult result)
        {
            // The identity buffers and the placeholder array all come from this allocator and are
            // freed only after `CfExecute` has returned.
            using (var handles = new AllocHandles()) // 関数を抜けるタイミングでメモリ解放
            {
                var placeholderArray = IntPtr.Zero;
                var placeholderCount = 0U;
                // With a null or empty file list, the array pointer stays `IntPtr.Zero` and the
                // count stays 0, so only the status and flags are sent.
                if (result.Files?.Any() ?? false)
                {
                    // Each file becomes a placeholder marked in sync. Its identity bytes are
                    // copied into native memory, while an empty or null identity is sent as a zero
                    // pointer with length 0.
                    CF_PLACEHOLDER_CREATE_INFO[] entries = result.Files?.Select(one => new CF_PLACEHOLDER_CREATE_INFO()
                    {
                        FileIdentity = ((one.FileIdentity?.Length ?? 0) >= 1) ? handles.Allocate(one.FileIdentity) : IntPtr.Zero,
                        FileIdentityLength = Convert.ToUInt32(one.FileIdentity?.Length ?? 0),
                        RelativeFileName = one.RelativePath,
                        Flags = CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC,
                        Result = HRESULT.S_OK,
                        FsMetadata = new CF_FS_METADATA
                        {
                            BasicInfo = new FILE_BASIC_INFO
                            {
                                LastWriteTime = Vanara.Extensions.FileTimeExtensions.ToFileTimeStruct(one.LastWriteTime),
                                FileAttributes = ConvertAttributes(one.FileAttributes),
                            },
                            FileSize = one.FileSize,
                        }
                    }).ToArray() ?? new CF_PLACEHOLDER_CREATE_INFO[] { };
                    // Count and array come from the same `entries` array, so they always agree.
                    placeholderCount = Convert.ToUInt32(entries.Length);
                    // `handles.Allocate` is used as the allocator, so the marshaled array is freed
                    // together with the identity buffers.
                    placeholderArray = entries.MarshalToPtr(handles.Allocate, out int __);
                }
                // An HResult of 0 is passed on as success; any other value becomes an NTSTATUS
                // error for the whole request.
                var hr = NTStatus.NTSTATUS_FROM_WIN32(unchecked((uint)result.HResult));
                // `NoMoreFiles` sets the flag that disables on-demand population, marking the
                // directory as fully listed. Otherwise the flag is none.
                CF_OPERATION_PARAMETERS operationParameters = new()
                {
                    ParamSize = CF_OPERATION_PARAMETERS.CF_SIZE_OF_OP_PARAM<CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS>(),
                    TransferPlaceholders = new()
                    {
                        CompletionStatus = hr,
                        PlaceholderTotalCount = result.PlaceholderTotalCount,
                        PlaceholderArray = placeholderArray,
                        PlaceholderCount = placeholderCount,
                        EntriesProcessed = result.EntriesProcessed,
                        Flags = result.NoMoreFiles ? CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION : CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_NONE,
                    }
                };
                CF_OPERATION_INFO operationInfo = new()
                {
                    StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>(),
                    Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS,
                    ConnectionKey = connectionKey,
                    TransferKey = transferKey,
                };
                // The whole answer goes out in one `CfExecute` call, using the transfer key of the
                // callback being answered.
                var hr2 = CldApi.CfExecute(operationInfo, ref operationParameters);
                if (hr2.Failed)
                {
                    var innerException = hr2.GetException();
                    _log.Warn(innerException, "CldApi.CfExecute エラー 0x{0:X8}", (int)hr2);
                    // The native error is kept as the inner exception. When called from the
                    // success path, this throw sends the callback to its error-only retry.
                    throw new Exception("CldApi.CfExecute エラー", innerException);
                }
            }
        }
    }
}

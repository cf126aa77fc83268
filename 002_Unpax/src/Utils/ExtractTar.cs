/*
 * Runs a native tar extractor through a table of callbacks, so memory, file and folder work is
 * done in managed code. Run fills the OperationSet, fixes the output root and calls extractTar.
 * The native side then opens, reads and writes files through small handles into fileEntities, and
 * reports timestamps, which are queued instead of applied. When the call returns, Run applies the
 * queued timestamps. It then raises cancellation, the error stored in errorOnNative, or a nonzero
 * native result as an exception, in that order. Most callbacks check cancelNotify and report
 * failure by returning zero or 1.
 */
using Unpax.Exceptions;
using Unpax.ReduxActions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Unpax.Utils {
	class ExtractTar {
		/// <summary>
		/// Paths cross as zero-terminated UTF-8, and ops supplies the callbacks. A return of 0
		/// means success, and Run turns any other value into a TarException.
		/// </summary>
		[DllImport("Unarchiver.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int extractTar(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringConverter))] string path,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringConverter))] string utf8outputdirpath,
			ref OperationSet ops
		);

		/// <summary>
		/// Field order must match the native callback table, because sequential layout passes the
		/// delegates as function pointers in declaration order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct OperationSet {
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public AllocateFunc allocate;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public ReleaseFunc release;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public OpenReadableFileFunc openReadableFile;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public OpenWritableFileFunc openWritableFile;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public ReadFileDataFunc readFileData;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public WriteFileDataFunc writeFileData;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public CloseFileFunc closeFile;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public CreateFolderFunc createFolder;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public SetTimestampFunc setTimestamp;
		};

		/// <summary>
		/// File handles in these callbacks are the 0xFF00|slot values made by openFileBy; sizes and
		/// byte counts travel as IntPtr.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr AllocateFunc(IntPtr size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void ReleaseFunc(IntPtr memory);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr OpenReadableFileFunc(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringConverter))] string filepath);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr OpenWritableFileFunc(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringConverter))] string filepath);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr ReadFileDataFunc(IntPtr file, IntPtr size, IntPtr buffer);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr WriteFileDataFunc(IntPtr file, IntPtr size, IntPtr buffer);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void CloseFileFunc(IntPtr file);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int CreateFolderFunc(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringConverter))] string utf8filepath);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int SetTimestampFunc(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringConverter))] string utf8filepath,
			UInt32 unixtimestamp);

		/// <summary>
		/// Converts between managed strings and zero-terminated UTF-8. The runtime gets it through
		/// the static GetInstance and calls CleanUpNativeData to free what MarshalManagedToNative
		/// allocated.
		/// </summary>
		private class UTF8StringConverter : ICustomMarshaler {
			public static ICustomMarshaler GetInstance(string cookie) => new UTF8StringConverter();
			public void CleanUpManagedData(object ManagedObj) {}
			public void CleanUpNativeData(IntPtr pNativeData) => Marshal.FreeCoTaskMem(pNativeData);

			public int GetNativeDataSize() => -1;
			public IntPtr MarshalManagedToNative(object ManagedObj) {
				if(ManagedObj == null) return IntPtr.Zero;

				var str = string.Format("{0}", ManagedObj);
				// Example: "é" encodes to 2 bytes, so 3 bytes are allocated and the third holds
				// the terminator.
				var buffer = System.Text.Encoding.UTF8.GetBytes(str);

				var ptr = Marshal.AllocCoTaskMem(buffer.Length + 1);  // +1 for NULL
				Marshal.Copy(buffer, 0, ptr, buffer.Length);
				Marshal.WriteByte(ptr, buffer.Length, 0);

				return ptr;
			}
			public object MarshalNativeToManaged(IntPtr pNativeData) {
				if (pNativeData == IntPtr.Zero) return null;
				using(var stm = new MemoryStream()) {
					// Reads byte by byte up to the first zero, so the input must be terminated.
					// The collected bytes are decoded together, so multibyte characters are not
					// split.
					for(var i = 0; ; ++i) {
						var b = Marshal.ReadByte(pNativeData, i);
						if (b == 0) break;
						stm.WriteByte(b);
					}
					return System.Text.Encoding.UTF8.GetString(stm.ToArray());
				}
			}
		}

		private class FileEntity {
			internal FileStream file;
		}
		/// <summary>
		/// Open-file slots, where a null entry is free and a handle's low byte is the slot index.
		/// When all 10 slots are taken, openFileBy returns zero and records no error.
		/// </summary>
		private FileEntity[] fileEntities = new FileEntity[10];

		private class TimestampUpdate {
			public string file;
			public DateTime dateTime;
		}
		/// <summary>
		/// Timestamps are applied by Run only after the native call returns, so that later writes
		/// to a file cannot replace the time set on it.
		/// </summary>
		private readonly Queue<TimestampUpdate> timestampUpdateQueue = new Queue<TimestampUpdate>();

		/// <summary>
		/// maxProgress is the length of the most recently opened readable file, and curProgress
		/// counts the bytes read so far; their ratio goes to progressUpdate.
		/// </summary>
		private long maxProgress, curProgress;
		private readonly Action<float> progressUpdate;
		private readonly Action<string> fileUpdate;
		private readonly WaitHandle cancelNotify;

		/// <summary>
		/// Holds the last exception caught in a callback, and a later failure replaces an earlier
		/// one.
		/// </summary>
		private Exception errorOnNative = null;
		/// <summary>
		/// Full Windows path of the output folder, ending in exactly one backslash. Run sets it and
		/// IsInOutputDir compares against it.
		/// </summary>
		private string outputRoot;

		public ExtractTar(
			Action<float> progressUpdate, Action<string> fileUpdate,
			WaitHandle cancelNotify)
		{
			this.progressUpdate = progressUpdate;
			this.fileUpdate = fileUpdate;
			this.cancelNotify = cancelNotify;
		}

		/// <summary>
		/// Runs synchronously on the caller's thread. curProgress, fileEntities and the queue are
		/// not reset, so a second Run on the same instance starts with the earlier progress and
		/// queued timestamps.
		/// </summary>
		public void Run(string tarFile, string outDir) {
			var ops = new OperationSet {
				allocate = allocate,
				release = release,
				openReadableFile = openReadableFile,
				openWritableFile = openWritableFile,
				readFileData = readFileData,
				writeFileData = writeFileData,
				closeFile = closeFile,
				createFolder = createFolder,
				setTimestamp = setTimestamp,
			};
			// Example: outDir "C:\out\" gives outRoot "C:/out/" for the native side and outputRoot
			// "C:\out\". The trailing separator stops "C:\outer\x" from matching the prefix.
			var outRoot = ToUnixPath(outDir).TrimEnd('/') + "/";
			outputRoot = Alphaleonis.Win32.Filesystem.Path.GetFullPath(outRoot.Replace('/', '\\')).TrimEnd('\\') + "\\";
			var res = extractTar(ToUnixPath(tarFile), outRoot, ref ops);

			// Cancellation takes precedence over any recorded error or native result.
			if(cancelNotify.WaitOne(0)) throw new TarCancelException();
			// Dictionaryから回収した際にOrderが狂うので直接保持できない。
			foreach(var x in timestampUpdateQueue) {
				if(cancelNotify.WaitOne(0)) throw new TarCancelException();
				try {
					// Entries that resolve outside the output root are skipped. A failure while
					// setting one time is ignored, so the remaining entries are still applied.
					if(!IsInOutputDir(x.file)) continue;
					if(Alphaleonis.Win32.Filesystem.File.Exists(x.file)) {
						Alphaleonis.Win32.Filesystem.File.SetLastWriteTimeUtc(x.file, x.dateTime);
					}
					else if(Alphaleonis.Win32.Filesystem.Directory.Exists(x.file)) {
						Alphaleonis.Win32.Filesystem.Directory.SetCreationTimeUtc(x.file, x.dateTime);
					}
				} catch {}
			}

			// A failure caught in a callback is reported ahead of the native return code.
			if (errorOnNative != null) throw new TarNativeException(errorOnNative);
			if(res != 0) throw new TarException(res);
		}

		/// <summary>
		/// Only queues the update. The Unix seconds are added to the UTC epoch, so 3600 becomes one
		/// hour past it. The trailing '/' is trimmed, so "a/b/" becomes "a\b" and matches
		/// Directory.Exists. Returns 1 if building the entry throws, for example on a null path.
		/// </summary>
		private int setTimestamp(string utf8filepath, uint unixtimestamp) {
			try {
				timestampUpdateQueue.Enqueue(new TimestampUpdate {
					file = utf8filepath.TrimEnd('/').Replace('/', '\\'),
					dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixtimestamp)
				});
				return 0;
			} catch {
				return 1;
			}
		}
		private string ToUnixPath(string path) => path.Replace('\\', '/');

		/// <summary>
		/// Resolves the path to a full path with a trailing backslash and compares it
		/// case-insensitively with outputRoot; the added backslash lets the root folder itself
		/// count as inside.
		/// </summary>
		private bool IsInOutputDir(string path) {
			var full = Alphaleonis.Win32.Filesystem.Path.GetFullPath(path.Replace('/', '\\')).TrimEnd('\\') + "\\";
			return full.StartsWith(outputRoot, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The slot is cleared in finally, so it is freed for reuse even when Close throws.
		/// </summary>
		private void closeFile(IntPtr file) {
			try {
				fileEntities[file.ToInt32() & 0xFF].file.Close();
			}
			catch (Exception ex) {
				errorOnNative = ex;
			}
			finally {
				fileEntities[file.ToInt32() & 0xFF] = null;
			}
		}

		/// <summary>
		/// Copies size bytes from the native buffer into a managed array and writes them all.
		/// Returns size on success and zero on failure, keeping the exception in errorOnNative. A
		/// size beyond int range throws in ToInt32 and is handled the same way.
		/// </summary>
		private IntPtr writeFileData(IntPtr file, IntPtr size, IntPtr buffer) {
			try {
				var fileEntity = fileEntities[file.ToInt32() & 0xFF];

				var buf = new Byte[size.ToInt32()];
				Marshal.Copy(buffer, buf, 0, buf.Length);
				fileEntity.file.Write(buf, 0, buf.Length);
				return size;
			} catch(Exception ex) {
				errorOnNative = ex;
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// Returns the count actually read, which can be less than size and is zero at end of file;
		/// cancellation also returns zero. Example: after 500 bytes of a 2000-byte archive,
		/// progressUpdate gets 0.25. Math.Max keeps the divisor at least 1, so an empty file
		/// reports 0.
		/// </summary>
		private IntPtr readFileData(IntPtr file, IntPtr size, IntPtr buffer) {
			if(cancelNotify.WaitOne(0)) return IntPtr.Zero;
			try {
				var fileEntity = fileEntities[file.ToInt32() & 0xFF];

				var buf = new Byte[size.ToInt32()];
				var read = fileEntity.file.Read(buf, 0, buf.Length);
				Marshal.Copy(buf, 0, buffer, read);

				curProgress += read;
				progressUpdate(curProgress / (float)Math.Max(1, maxProgress));

				return new IntPtr(read);
			} catch (Exception ex) {
				errorOnNative = ex;
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// fileUpdate runs before the open, so it gets the path even if the open then fails. Paths
		/// outside the output root are refused, missing parent folders are created, and File.Create
		/// replaces an existing file.
		/// </summary>
		private IntPtr openWritableFile(string filepath) {
			if (cancelNotify.WaitOne(0)) return IntPtr.Zero;
			fileUpdate(filepath);

			return openFileBy(() => {
				if(!IsInOutputDir(filepath)) throw new IOException("展開先フォルダの外を指すパスです: " + filepath);
				Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(filepath));
				return Alphaleonis.Win32.Filesystem.File.Create(filepath);
			});
		}

		/// <summary>
		/// Also sets maxProgress to this file's length, which readFileData divides by.
		/// </summary>
		private IntPtr openReadableFile(string filepath) {
			// stream ptr == file ptr so that independent stream entity should be provided.
			return openFileBy(() => {
				var fileStream = Alphaleonis.Win32.Filesystem.File.OpenRead(filepath);
				maxProgress = fileStream.Length;

				return fileStream;
			});
		}

		/// <summary>
		/// Stores the stream in the first free slot and returns 0xFF00 | index, so slot 3 gives
		/// 0xFF03. The high bits keep slot 0 from producing a zero handle, which means failure.
		/// Returns zero on cancellation, when every slot is taken, or when openFunc throws, and
		/// only the last case records errorOnNative.
		/// </summary>
		private IntPtr openFileBy(Func<FileStream> openFunc) {
			if(cancelNotify.WaitOne(0)) return IntPtr.Zero;

			var index = Array.IndexOf(fileEntities, null);
			if (index >= 0) {
				try {
					var fileStream = openFunc();
					fileEntities[index] = new FileEntity { file = fileStream };
					return new IntPtr(0xFF00 | index);
				} catch(Exception ex) {
					errorOnNative = ex;
				}
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Memory from allocate must be freed through release, which uses the matching CoTaskMem
		/// call.
		/// </summary>
		private IntPtr allocate(IntPtr size) {
			return Marshal.AllocCoTaskMem(size.ToInt32());
		}

		/// <summary>
		/// Returns 0 on success and 1 on failure, and refuses paths outside the output root.
		/// Cancellation returns 1 without recording an error, so Run reports it as cancellation.
		/// </summary>
		private int createFolder(string utf8filepath) {
			if (cancelNotify.WaitOne(0)) return 1;
			try {
				if(!IsInOutputDir(utf8filepath)) throw new IOException("展開先フォルダの外を指すパスです: " + utf8filepath);
				Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(utf8filepath);
				return 0;
			} catch (Exception ex) {
				errorOnNative = ex;
				return 1;
			}
		}

		private void release(IntPtr memory) {
			Marshal.FreeCoTaskMem(memory);
		}
	}
}

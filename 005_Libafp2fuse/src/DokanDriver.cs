/*
 * Exposes an AFP file system as a Windows drive by implementing the Dokan callbacks and turning
 * each one into a call on the AFPDriver set through FS. Start picks a free drive letter, runs
 * Dokan.Mount on a background task that remounts until Stop is called, and waits until the drive
 * shows up. CreateFile stores a per-handle InfoToDokan in DokanFileInfo.Context, holding an id and
 * the looked-up entry. The id keys the opened fork in forks, which later read, write, length, lock
 * and close callbacks look up. Attributes the caller sets are kept only in the in-memory dAtts map
 * and layered on top of what the server reports. Optional quota and disk-full hooks (QQ, CQ, DFN)
 * limit growth and report when space runs out.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using DokanNet;
using DokanNet.Logging;
using FileAccess = DokanNet.FileAccess;
using Libafp2fuse.Errors;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;
using NLog;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;


namespace Libafp2fuse
{
	/// <summary>
	/// Set FS before mounting: most callbacks return InternalError while it is null, and the others
	/// call into it directly.
	/// </summary>
	public class DokanDriver:IDokanOperations
	{
		/// <summary>
		/// Static, so it is shared by every instance: letter search and mount start run one at a
		/// time, and two drivers cannot both pick the same free letter.
		/// </summary>
		static Object lockWhileDokanMounting=new Object();
		private static Logger Logger=LogManager.GetCurrentClassLogger();

		public DokanDriver(AirbrakeNotifier airbrake)
		{
			this.airbrake=airbrake;
		}
	
		private char letter;
		private Task mountTask;
		private DokanOptions dokanOptions;

		private readonly AirbrakeNotifier airbrake;
		private uint TimeoutSecs{
			get {
		
				return 300;
			}
		}
		/// <summary>
		/// Index of the lowest drive letter Start may use, where 0 is A; the default 6 starts the
		/// search at G.
		/// </summary>
		private int _LN=6;
		public int LetterNum {
			get {
				return _LN;
			}
			set {
				// Clamped to 0..25 so it always indexes a letter A..Z; for example 30 becomes 25
				// (Z) and -1 becomes 0 (A).
				this._LN=Math.Min(25, Math.Max(0, value));
			}
		}

		public bool IsFixedDrive{ get ; set;}

		public string VolumeLabel{ get; set;}

		public bool IsReadOnly {get; set;}

		/// <summary>
		/// Chooses the Dokan thread count passed to Mount: 20 when true, 2 otherwise.
		/// </summary>
		public bool NeedFast {get; set;}

		/// <summary>
		/// Passed unchanged to Dokan.Mount as its UNC name argument.
		/// </summary>
		public string UncPath {get; set;}

		private string mountPoint;
		/// <summary>
		/// Set by Stop; the Start loop and the mount task both test it to stop mounting again.
		/// </summary>
		private ManualResetEvent evStop=new ManualResetEvent(false);
		// Set while Dokan has the drive mounted (between its Mounted and Unmounted calls).
		private ManualResetEvent evMounted=new ManualResetEvent(false);

		/// <summary>
		/// Source of per-handle ids for InfoToDokan; it starts at 1, and syncNextInfoId guards the
		/// increment because Dokan calls CreateFile from several threads.
		/// </summary>
		private ulong nextInfoId=1;
		private object syncNextInfoId=new Object();

		/// <summary>
		/// Per-handle state kept in DokanFileInfo.Context: infoId is the key into forks, and entry
		/// is what CreateFile looked up, which FindFiles lists.
		/// </summary>
		public class InfoToDokan{
			public ulong infoId;
			public Ent1 entry;
		}
		/// <summary>
		/// Open forks keyed by handle id; CreateFile adds them, CloseFile removes them, and every
		/// access locks the dictionary itself.
		/// </summary>
		SortedDictionary<UInt64,OpenedFork> forks=new SortedDictionary<ulong, OpenedFork>();
		/// <summary>
		/// Attributes set by callers, keyed by the full Dokan path; they live only in memory and
		/// are cleared by Stop.
		/// </summary>
		SortedDictionary<string,System.IO.FileAttributes> dAtts=
			new SortedDictionary<string, FileAttributes>();

		/// <summary>
		/// Number of attempts for opens and moves that hit a lock or sharing conflict, with
		/// WAIT_RETRY_LOCK milliseconds of sleep between them.
		/// </summary>
		private const int RETRY_COUNT = 2;
		private const int WAIT_RETRY_LOCK=500;

		public void Start() {Start(new ManualResetEvent(false));}
		/// <summary>
		/// Blocks until the drive is visible, or throws ApplicationException after abortEvent is
		/// set, or NoMoreDriveLetterException when no letter was ever found.
		/// </summary>
		public void Start(EventWaitHandle abortEvent) {
			// Ends any earlier mount first, and evStop is then reset so the new mount loop does
			// not stop at once.
			Stop();
			evStop.Reset();

			while(!evStop.WaitOne(0)) {
				lock(lockWhileDokanMounting) {
					// ドライブレター探索
					bool[] f=new bool[26];
					// Builds a used-letter table; ToUpperInvariant minus 'A' maps a letter such as
					// "C:\" to index 2.
					foreach(var i in Environment.GetLogicalDrives()) {
						// Off Windows (Mono) the list holds mount points such as "/", no letters.
						if(i.Length<2 || i[1]!=':') {continue;}
						f[Char.ToUpperInvariant(i[0])-'A']=true;
					}
					// Takes the first free letter at or above LetterNum; with LetterNum 6 and G
					// and H in use, the choice is I.
					for(int i=LetterNum; i<26; i++) {
						if(!f[i]){
							letter=(char) ('A'+i);
							break;
						}
					}
					// When no free letter was found and none was picked before, letter is still
					// the default char, which is not a letter.
					if(!Char.IsLetter(letter)) {
						throw new NoMoreDriveLetterException();
					}
					// The mount task sets this when Dokan reports it could not take the letter, so
					// the outer loop searches and mounts again.
					System.Threading.ManualResetEvent tryRemountEvent=
						new System.Threading.ManualResetEvent(false);
					// Every mount is a network drive, with write protection added when IsReadOnly
					// is set.
					dokanOptions=DokanOptions.NetworkDrive;
					if(IsReadOnly){dokanOptions|=DokanOptions.WriteProtection;}
					mountPoint=letter.ToString()+@":\";
					evMounted.Reset();
					
					// Dokan.Mount blocks while the drive stays mounted, so this task remounts
					// after each unmount, checking evStop every second. A DokanException ends the
					// task.
					mountTask=Task.Run(()=>{
						try{
							while(!evStop.WaitOne(1000, false)) {
								// Op, when set, replaces this instance as the callback target
								// passed to Dokan.
								var dop=dokanOperations;
								if(dop==null) {dop=this;}

								var mPoint=mountPoint;
								var dOptions=dokanOptions;
								var nThreads = NeedFast ? 20 : 2;
								var dokanLogger=new DokanLoggerToNLogAdapter();

								Dokan.Mount(dop, mPoint, dOptions, nThreads, Dokan.Version,
								            TimeSpan.FromSeconds(30), UncPath, dokanLogger);
					}
						}catch(DokanException e) {
							// Only a failure with this HResult and a message containing "Can't
							// assign" asks for a retry on another letter; any other DokanException
							// just ends the task.
							if(e.HResult==-5 &&  e.Message.Contains("Can't assign") ) {
								tryRemountEvent.Set();
							}
						}
					});

					// Polls every WAIT_RETRY_LOCK milliseconds until the drive resolves; an abort
					// request stops the mount and throws instead.
					do {
						if(abortEvent.WaitOne(WAIT_RETRY_LOCK)) {
							Stop();
							throw new ApplicationException();
						}
					} while(!MountCheckUtil.IsDokanDrive(mountPoint, evMounted));

					// WinFsp0.21以前では、すでにドライブレター占有されていてもマウント試行のみを伴って常にドライブが建つと思われるので確認する。
					// DokanNetも最新版ではありえないと思われる。
					if(tryRemountEvent.WaitOne(0)) {
						continue;
					}
				}
				// Reached only once a mount succeeded without a remount request, or once Stop has
				// set evStop.
				break;
			}

			// Raised after the lock is released and the drive is visible, with the chosen mount
			// point such as "I:\".
			if(OnStarted!=null){OnStarted(this, new DokanMountEventArgs(mountPoint));}
		}


		public event EventHandler<DokanMountEventArgs> OnStarted;
		public event EventHandler<DokanMountEventArgs> OnStopped;

		// Startメソッドでマウントしたディレクトリ
		public string MountPoint{get {return mountPoint;}}

		/// <summary>
		/// Called at the start of Start and safe to call again: with no mount task it returns early
		/// without raising OnStopped.
		/// </summary>
		public void Stop() {
			evStop.Set(); // マウント続けるスレッドを終了

			// Task.Wait済みなら何度呼出したっていいけど念のため早期リターン
			if(mountTask==null){return;} 
			
			// Wait is tried up to 12 times at 500 ms each, and Unmount is called after each failed
			// wait while i is still 0 or more, so at most 11 times; the task then ends, since
			// evStop blocks any remount.
			for(int i=10; !mountTask.Wait(WAIT_RETRY_LOCK) && i>=0; i--) {
				Dokan.Unmount(letter);
			}
			mountTask=null;
			// Stored attributes do not outlive a mount.
			lock(dAtts) {
				dAtts.Clear();
			}

			if(OnStopped!=null){OnStopped(this, new DokanMountEventArgs(mountPoint));}
		}

		AFPDriver afpDriver=null;
		public AFPDriver FS{
			get{
				return afpDriver;
			}
			set{
				afpDriver=value;
			}
		}

		IQueryQuota queryQuota=null;
		public IQueryQuota QQ{
			get{
				return queryQuota;
			}
			set{
				queryQuota=value;
			}
		}

		IControlQuota controlQuota=null;
		public IControlQuota CQ{
			get{
				return controlQuota;
			}
			set{
				controlQuota=value;
			}
		}

		IDiskFullNotify diskFullNotify=null;
		public IDiskFullNotify DFN{
			get{
				return diskFullNotify;
			}
			set{
				diskFullNotify=value;
			}
		}

		IDokanOperations dokanOperations=null;
		public IDokanOperations Op{
			get{
				return dokanOperations;
			}
			set{
				dokanOperations=value;
			}
		}

		#region IDokanOperations メンバ

		/*
GENERIC_READ		read_	r---	readableがtrue
GENERIC_WRITE		write	w---	writableがtrue
FILE_APPEND_DATA	uAppend	-a--	 writableがtrue
FILE_READ_DATA		uRead	--r-	 readableがtrue
FILE_WRITE_DATA		uWrite	--w-	 writableがtrue
		 */
		//convert Flagged enum to boolean
		private bool HasAccess(FileAccess access, FileAccess flag) {
			// True when any bit of flag is set in access.
			return (access & flag)>0L;
		}

		/// <summary>
		/// Each path allocates a fresh handle id, looks up or creates the entry, and, for files,
		/// opens a fork with read or write wanted if ReadData/GenericRead or WriteData/GenericWrite
		/// is present. Deny flags are the inverse of the share flags, so FileShare.None denies
		/// both.
		/// </summary>
		public NtStatus CreateFile(
			string fileName,
			FileAccess access,
			FileShare share,
			FileMode mode,
			FileOptions options,
			FileAttributes attributes,
			DokanFileInfo info)
		{

			// Returned before a context is assigned, so later callbacks on this handle never see
			// one.
			if(FS == null) {return NtStatus.InternalError;} // 0xC00000E5

			InfoToDokan infoToDokan;
			// Ids are handed out under a lock so that concurrent opens never share a key in forks.
			lock(syncNextInfoId) {
				info.Context=infoToDokan=new InfoToDokan{
					infoId=nextInfoId++
				};
			}

			infoToDokan = (InfoToDokan) info.Context;
			switch(mode)
			{
			case FileMode.Open:
				{
					Ent1 ent;
					try {
						ent=FS.QueryObj(fileName);
					} catch (DriveNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (DirectoryNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (FileNotFoundException) {
						return NtStatus.NoSuchFile; // 0xC000000F
					}
					// A directory open of a path that is not a container fails here; a file open
					// of a container succeeds below without a fork.
					if(info.IsDirectory) {
						if(ent is IContainerEnt) {
							infoToDokan.entry=ent;
							return NtStatus.Success;
						}
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					}else {
						infoToDokan.entry=ent;
						if(ent is FileEnt) {
							// Two attempts: lock, sharing and busy errors on the first attempt
							// sleep 500 ms and try again, and on the last one (count 1) they map
							// to a status. Write-protect and disk-full errors return at once.
							for(int count=RETRY_COUNT; count>0; count--) {
								try {
									var fork=FS.OpenFile(ent as FileEnt,
									                     HasAccess(access, FileAccess.ReadData) ||
									                     HasAccess(access, FileAccess.GenericRead),
									                     HasAccess(access, FileAccess.WriteData) ||
									                     HasAccess(access, FileAccess.GenericWrite),
									                     !share.HasFlag(FileShare.Read),
									                     !share.HasFlag(FileShare.Write));
									// The fork carries the delete-on-close request; CloseFile can
									// also set it from DokanFileInfo.
									fork.DOC|= (options & FileOptions.DeleteOnClose) != 0;
									lock(forks) {
										forks[infoToDokan.infoId]=fork;
									}
									break;
								}catch (UnauthorizedAccessException) {
									if(count==1) {
										return NtStatus.AccessDenied; // 0xC0000022
									}
								} catch (DenyConflictException) {
									if(count==1) {
										return NtStatus.SharingViolation; // 0xC0000043
									}
								} catch (FileBusyException) {
									if(count==1) {
										return NtStatus.AccessDenied; // 0xC0000022
									}
								} catch (NotWritableException) {
									return NtStatus.AccessDenied; // 0xC0000022
								} catch (DiskFullException) {
									DoDiskFullNotify();
									return NtStatus.DiskFull; // 0xC000007F
								}
								System.Threading.Thread.Sleep(WAIT_RETRY_LOCK);
							}
						}
						// Also reached for entries that are not FileEnt; such a handle has no
						// fork, so reads on it return AccessDenied.
						return NtStatus.Success;
					}
				}
			case FileMode.CreateNew:
				{
					if(info.IsDirectory) {
						try {
							FS.CreateDirectory(fileName);
							return NtStatus.Success;
						} catch (UnauthorizedAccessException) {
							return NtStatus.AccessDenied; // 0xc0000022
						} catch (ObjectExistsException) {
							return NtStatus.ObjectNameCollision; // 0xC0000035
						} catch (NotWritableException) {
							return NtStatus.AccessDenied; // 0xc0000022
						}
					}else {
						Ent1 ent;
						try {
							ent=FS.QueryObj(fileName);
							// An existing entry makes CreateNew fail before anything is created;
							// FileNotFoundException means the name is free, and a temporary entry
							// stands for it.
							if(ent!=null) {
								return NtStatus.ObjectNameCollision;}// 0xC0000035
						} catch (DriveNotFoundException) {
							return NtStatus.ObjectPathNotFound; // 0xC000003A
						} catch (DirectoryNotFoundException) {
							return NtStatus.ObjectPathNotFound; // 0xC000003A
						} catch (FileNotFoundException) {
							ent=FS.CreateTemporaryEntry(fileName);
						}
	
						infoToDokan.entry=ent;
						if(ent is FileEnt) {
							for(int count=RETRY_COUNT; count>0; count--) {
								try {
									// Passes false where the Create branch passes true; otherwise
									// the two call the same method with the same flags.
									var fork=FS.CreateFile(ent as FileEnt, false,
									                       HasAccess(access, FileAccess.ReadData) ||
									                       HasAccess(access, FileAccess.GenericRead),
									                       HasAccess(access, FileAccess.WriteData) ||
									                       HasAccess(access, FileAccess.GenericWrite),
									                       !share.HasFlag(FileShare.Read),
									                       !share.HasFlag(FileShare.Write));
									fork.DOC|= (options & FileOptions.DeleteOnClose) != 0;
									lock(forks) {
										forks[infoToDokan.infoId]=fork;
									}
								} catch (DenyConflictException) {
									return NtStatus.ObjectNameCollision; // 0xC0000035
								} catch (FileBusyException) {
									return NtStatus.ObjectNameCollision; // 0xC0000035
								} catch (ObjectExistsException) {
									return NtStatus.ObjectNameCollision; // 0xC0000035
								} catch (DirectoryNotFoundException) {
									return NtStatus.ObjectPathNotFound; // 0xC000003A
								} catch (NotWritableException) {
									return NtStatus.AccessDenied; // 0xc0000022
								} catch (DiskFullException) {
									DoDiskFullNotify();
									return NtStatus.DiskFull; // 0xC000007F
								} catch (UnauthorizedAccessException) {
									return NtStatus.AccessDenied; // 0xC0000022
								}
								break;
							}
							// The attributes the caller asked for are recorded only for a new
							// file, after the fork opened.
							SetAtts(fileName, attributes);
						}
						return NtStatus.Success;
					}
				}
			case FileMode.Create:
				{
					if(info.IsDirectory) {
						try {
							FS.CreateDirectory(fileName);
						} catch (UnauthorizedAccessException) {
							return NtStatus.AccessDenied; // 0xc0000022
						} catch (ObjectExistsException) {
							return NtStatus.ObjectNameCollision; // 0xC0000035
						} catch (NotWritableException) {
							return NtStatus.AccessDenied; // 0xc0000022
						}
						return NtStatus.Success;
					}else {
						Ent1 ent;
						try {
							ent=FS.QueryObj(fileName);
						} catch (DriveNotFoundException) {
							return NtStatus.ObjectPathNotFound; // 0xC000003A
						} catch (DirectoryNotFoundException) {
							return NtStatus.ObjectPathNotFound; // 0xC000003A
						} catch (FileNotFoundException) {
							ent=FS.CreateTemporaryEntry(fileName);
						}
	
						infoToDokan.entry=ent;
						if(ent is FileEnt) {
							for(int count=RETRY_COUNT; count>0; count--) {
								try {
									// Unlike CreateNew, conflicts on the first attempt are retried
									// here after a 500 ms sleep.
									var fork=FS.CreateFile(ent as FileEnt, true,
									                       HasAccess(access, FileAccess.ReadData) ||
									                       HasAccess(access, FileAccess.GenericRead),
									                       HasAccess(access, FileAccess.WriteData) ||
									                       HasAccess(access, FileAccess.GenericWrite),
									                       !share.HasFlag(FileShare.Read),
									                       !share.HasFlag(FileShare.Write));
									fork.DOC|= (options & FileOptions.DeleteOnClose) != 0;
									lock(forks) {
										forks[infoToDokan.infoId]=fork;
									}
									break;
								} catch (DenyConflictException) {
									if(count==1) {
										return NtStatus.SharingViolation; // 0xC0000043
									}
								} catch (FileBusyException) {
									if(count==1) {
										return NtStatus.AccessDenied; // 0xC0000022
									}
								} catch (NotWritableException) {
									return NtStatus.AccessDenied; // 0xc0000022
								} catch (DiskFullException) {
									DoDiskFullNotify();
									return NtStatus.DiskFull; // 0xC000007F
								} catch (UnauthorizedAccessException) {
									return NtStatus.AccessDenied; // 0xC0000022
								}
								System.Threading.Thread.Sleep(WAIT_RETRY_LOCK);
							}
							SetAtts(fileName, attributes);
						}
						return NtStatus.Success;
					}
				}
			case FileMode.Append:
				{
					Ent1 ent;
					try {
						ent=FS.QueryObj(fileName);
					} catch (DriveNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (DirectoryNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (FileNotFoundException) {
						ent=FS.CreateTemporaryEntry(fileName);
					}
	
					infoToDokan.entry=ent;
					if(ent is FileEnt) {
						// Stays null unless a fork opened; attributes are recorded only when the
						// fork says it made the file, since GetValueOrDefault reads null as false.
						bool? created=null;
						for(int count=RETRY_COUNT; count>0; count--) {
							try {
								var fork=FS.OpenOrCreateFile(ent as FileEnt, true,
								                             HasAccess(access, FileAccess.ReadData) ||
								                             HasAccess(access, FileAccess.GenericRead),
								                             HasAccess(access, FileAccess.WriteData) ||
								                             HasAccess(access, FileAccess.GenericWrite),
								                             !share.HasFlag(FileShare.Read),
								                             !share.HasFlag(FileShare.Write));
								fork.DOC|= (options & FileOptions.DeleteOnClose) != 0;
								lock(forks) {
									forks[infoToDokan.infoId]=fork;
								}
								created=fork.CreatedNew;
								break;
							} catch (DenyConflictException) {
								if(count==1) {
									return NtStatus.SharingViolation; // 0xC0000043
								}
							} catch (FileBusyException) {
								if(count==1) {
									return NtStatus.AccessDenied; // 0xC0000022
								}
							} catch (NotWritableException) {
								return NtStatus.AccessDenied; // 0xc0000022
							} catch (DiskFullException) {
								DoDiskFullNotify();
								return NtStatus.DiskFull; // 0xC000007F
							} catch (UnauthorizedAccessException) {
								return NtStatus.AccessDenied; // 0xc0000022
							}
							System.Threading.Thread.Sleep(WAIT_RETRY_LOCK);
						}
						if(created.GetValueOrDefault()) {
							SetAtts(fileName, attributes);
						}
					}
					return NtStatus.Success;
				}
			case FileMode.OpenOrCreate:
				{
					Ent1 ent;
					try {
						ent=FS.QueryObj(fileName);
					} catch (DriveNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (DirectoryNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (FileNotFoundException) {
						ent=FS.CreateTemporaryEntry(fileName);
					}
	
					// A missing path gets a temporary entry first, so a directory request on a new
					// name fails with ObjectPathNotFound here.
					if(info.IsDirectory) {
						if(ent is IContainerEnt) {
							infoToDokan.entry=ent;
							return NtStatus.Success;
						}
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					}else {
						infoToDokan.entry=ent;
						if(ent is FileEnt) {
							bool? created=null;
							for(int count=RETRY_COUNT; count>0; count--) {
								try {
									var fork=FS.OpenOrCreateFile(ent as FileEnt, false,
									                             HasAccess(access, FileAccess.ReadData) ||
									                             HasAccess(access, FileAccess.GenericRead),
									                             HasAccess(access, FileAccess.WriteData) ||
									                             HasAccess(access, FileAccess.GenericWrite),
									                             !share.HasFlag(FileShare.Read),
									                             !share.HasFlag(FileShare.Write));
									fork.DOC|= (options & FileOptions.DeleteOnClose) != 0;
									lock(forks) {
										forks[infoToDokan.infoId]=fork;
									}
									created=fork.CreatedNew;
									break;
								} catch (DenyConflictException) {
									if(count==1) {
										return NtStatus.SharingViolation; // 0xC0000043
									}
								} catch (FileBusyException) {
									if(count==1) {
										return NtStatus.AccessDenied; // 0xC0000022
									}
								} catch (NotWritableException) {
									return NtStatus.AccessDenied; // 0xc0000022
								} catch (DiskFullException) {
									DoDiskFullNotify();
									return NtStatus.DiskFull; // 0xC000007F
								} catch (UnauthorizedAccessException) {
									return NtStatus.AccessDenied; // 0xc0000022
								}
								System.Threading.Thread.Sleep(WAIT_RETRY_LOCK);
							}
							if(created.GetValueOrDefault()){
								SetAtts(fileName, attributes);
							}
						}
						return NtStatus.Success;
					}
				}
			case FileMode.Truncate:
				{
					Ent1 ent;
					try {
						ent=FS.QueryObj(fileName);
					} catch (DriveNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (DirectoryNotFoundException) {
						return NtStatus.ObjectPathNotFound; // 0xC000003A
					} catch (FileNotFoundException) {
						ent=FS.CreateTemporaryEntry(fileName);
					}
	
					infoToDokan.entry=ent;
					if(ent is FileEnt) {
						for(int count=RETRY_COUNT; count>0; count--) {
							try {
								// Truncate opens the existing fork and then sets its length to 0
								// inside the same try block, so a failing SetLength maps to the
								// same statuses.
								var fork=FS.OpenFile(ent as FileEnt,
								                     HasAccess(access, FileAccess.ReadData) ||
								                     HasAccess(access, FileAccess.GenericRead),
								                     HasAccess(access, FileAccess.WriteData) ||
								                     HasAccess(access, FileAccess.GenericWrite),
								                     !share.HasFlag(FileShare.Read),
								                     !share.HasFlag(FileShare.Write));
								fork.DOC|= (options & FileOptions.DeleteOnClose) != 0;
								lock(forks) {
									forks[infoToDokan.infoId]=fork;
								}
								FS.SetLength(fork, 0);
								break;
							} catch (DenyConflictException) {
								if(count==1) {
									return NtStatus.SharingViolation; // 0xC0000043
								}
							} catch (FileBusyException) {
								if(count==1) {
									return NtStatus.AccessDenied; // 0xC0000022
								}
							} catch (NotWritableException) {
								return NtStatus.AccessDenied; // 0xc0000022
							} catch (DiskFullException) {
								DoDiskFullNotify();
								return NtStatus.DiskFull; // 0xC000007F
							} catch (UnauthorizedAccessException) {
								return NtStatus.AccessDenied; // 0xC0000022
							}
							System.Threading.Thread.Sleep(WAIT_RETRY_LOCK);
						}
					}
					return NtStatus.Success;
				}
			default:
				return NtStatus.InvalidParameter; // 0xc000000d
			}
		}

		/// <summary>
		/// An exception from the hook is reported as a warning and logged, never rethrown, so the
		/// caller still returns DiskFull.
		/// </summary>
		void DoDiskFullNotify() {
			if(DFN!=null) {
				try {
					DFN.DiskIsFull(this);
				} catch(Exception e) {
					airbrake.Notify(e, null, Severity.Warning);
					Logger.Error("DFN.DiskIsFull呼び出しで失敗: "+e);
				}
			}
		}

		/// <summary>
		/// All release work happens in CloseFile.
		/// </summary>
		public void Cleanup(string fileName, DokanFileInfo info) {/*Do Nothing*/}

		public void CloseFile(string fileName, DokanFileInfo info)
		{
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork=null;
			lock(forks) {
				// The fork is removed under the lock, so a second close of the same handle finds
				// nothing and does not close twice.
				forks.TryGetValue(infoToDokan.infoId, out fork);
				forks.Remove(infoToDokan.infoId);
			}
			if(fork!=null && info.DeleteOnClose) {
				fork.DOC|=true;
			}
			if(fork!=null){
				FS.Close(fork);
			}
		}

		/// <summary>
		/// Returns AccessDenied when the handle has no fork, such as a directory handle or a
		/// container opened as a file.
		/// </summary>
		public NtStatus ReadFile(string fileName, byte[] buffer, out int bytesRead, long offset, DokanFileInfo info)
		{
			// Only fail in DokanFileInfo.Context capacity exceeds.
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork;
			lock(forks) {
				forks.TryGetValue(infoToDokan.infoId, out fork);
			}

			bytesRead = 0;
			if(fork!=null){
				try {
					int ull=Convert.ToInt32(buffer.Length); // uintとしてぴったりのとき不具合連発したので
					// Calls FS.Read until the buffer is full or a call returns 0. Each call asks
					// for the remaining count at file offset offset+bytesRead, into buffer index
					// bytesRead; an 8192-byte buffer whose first read gets 4096 asks next for 4096
					// at offset+4096.
					while(bytesRead<buffer.Length) {
						uint moreBytesRead=FS.Read(fork, buffer, Convert.ToInt32(buffer.Length-bytesRead),
						                                offset+bytesRead, Convert.ToInt32(bytesRead));
						if(moreBytesRead==0){break;} // EOFかもしれない
						bytesRead+=(int)moreBytesRead;
					}
					return NtStatus.Success;
				}catch (DenyConflictException) {
					return NtStatus.DeviceBusy; // 0x80000011
				}catch (NotWritableException) {
					return NtStatus.AccessDenied; // 0xc0000022
				} catch (UnauthorizedAccessException) {
					return NtStatus.AccessDenied; // 0xc0000022
				} catch(ParamErrException) {
					return NtStatus.InvalidParameter; // 0xc000000d
				}
			}
			return NtStatus.AccessDenied; // 0xc0000022
		}

		public NtStatus WriteFile(string fileName, byte[] buffer, out int bytesWritten, long offset, DokanFileInfo info)
		{
			// Only fail in DokanFileInfo.Context capacity exceeds.
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork;
			lock(forks) {
				forks.TryGetValue(infoToDokan.infoId, out fork);
			}
			bytesWritten=0;
			if(fork!=null){
				// Only growth past the known data length counts against the quota. For DatLen 100,
				// a 50-byte write at 80 consumes 30 and moves DatLen to 130, while a write fully
				// inside the file consumes 0.
				var quota=new UtQuota(fork.DatLen, offset, buffer.Length, false);
				// FreeBytesAvailable is 0 when QQ is null, so then any write that extends the file
				// is refused as disk full.
				if(quota.BytesConsumed>FreeBytesAvailable) {
					DoDiskFullNotify();
					return NtStatus.DiskFull; // 0xC000007F
				}
				try {
					bytesWritten=(int)FS.Write(fork, buffer, buffer.Length, offset);
					// Space is charged only after FS.Write returns, so a write that throws is not
					// charged.
					EatSpace(quota.BytesConsumed);
					fork.DatLen=quota.MaxPos;
					return NtStatus.Success;
				}catch (DenyConflictException) {
					return NtStatus.DeviceBusy; // 0x80000011
				}catch (NotWritableException) {
					return NtStatus.AccessDenied; // 0xc0000022
				} catch(ParamErrException) {
					return NtStatus.InvalidParameter; // 0xc000000d
				}
			}
			return NtStatus.InternalError; // 0xC00000E5
		}

		/// <summary>
		/// Passes consumed bytes to the quota controller when one is set; otherwise it does
		/// nothing.
		/// </summary>
		void EatSpace(long writtenBytes) {
			var cq=CQ;
			if(cq!=null){
				cq.EatSpace(writtenBytes);
			}
		}

		public NtStatus FlushFileBuffers(string fileName, DokanFileInfo info)
		{
			// Only fail in DokanFileInfo.Context capacity exceeds.
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork;
			lock(forks) {
				forks.TryGetValue(infoToDokan.infoId, out fork);
			}
			if(fork!=null){
				FS.Flush(fork);
				return NtStatus.Success;
			}else {
				return NtStatus.NotImplemented; // 0xc0000002
			}
		}

		/// <summary>
		/// The entry is looked up again by path instead of taken from the context, so the result
		/// follows the server's current state.
		/// </summary>
		public NtStatus GetFileInformation(string fileName, out FileInformation fileInfo, DokanFileInfo info)
		{
			fileInfo=new FileInformation();
			if(FS==null) {return NtStatus.InternalError;} // 0xC00000E5

			// Only fail in DokanFileInfo.Context capacity exceeds.
			var infoToDokan=(InfoToDokan) info.Context;

			Ent1 ent;
			try {
				ent=FS.QueryObj(fileName);
			} catch (DriveNotFoundException) {
				return NtStatus.ObjectPathNotFound; // 0xC000003A
			} catch (DirectoryNotFoundException) {
				return NtStatus.ObjectPathNotFound; // 0xC000003A
			} catch (FileNotFoundException) {
				return NtStatus.NoSuchFile; // 0xC000000F
			}

			// A lookup that returns an entry marked not existing also counts as
			// ObjectPathNotFound.
			if(ent.Exists) {
				ApplyPrimaryInfo(ref fileInfo, ent);
				ApplyFakeInfo(ref fileInfo, fileName);
				return NtStatus.Success;
			} else {
				return NtStatus.ObjectPathNotFound; // 0xC000003A
			}
		}

		/// <summary>
		/// Only these bits of a stored attribute set are shown; Directory and Normal always come
		/// from the entry itself.
		/// </summary>
		const FileAttributes commonAtts=
			FileAttributes.ReadOnly |
			FileAttributes.Hidden |
			FileAttributes.System |
			FileAttributes.Archive |
			FileAttributes.NotContentIndexed;

		/// <summary>
		/// ORs stored attributes onto what the server reports, so it can add bits such as ReadOnly
		/// but never clears Hidden or System set by ApplyPrimaryInfo.
		/// </summary>
		void ApplyFakeInfo(ref FileInformation fileInfo, string fileName){
			lock(dAtts) {
				System.IO.FileAttributes atts=0;
				if(dAtts.TryGetValue(fileName, out atts)) {
					fileInfo.Attributes|= atts & commonAtts;
				}
			}
		}

		void SetAtts(string fileName, FileAttributes atts) {
			lock(dAtts) {
				dAtts[fileName]=atts;
			}
		}

		FileAttributes GetAtts(string fileName) {
			lock(dAtts) {
				FileAttributes atts=0;
				dAtts.TryGetValue(fileName, out atts);
				return atts;
			}
		}

		/// <summary>
		/// Fills in defaults first (epoch times, zero length, no name), so entries that are neither
		/// FSEnt nor named still give a complete record.
		/// </summary>
		void ApplyPrimaryInfo(ref FileInformation fileInfo, Ent1 entry){
			fileInfo.Attributes=(entry is IContainerEnt) ?
				FileAttributes.Directory :
					FileAttributes.Normal;

			fileInfo.LastWriteTime=EPOC;
			fileInfo.CreationTime=EPOC;
			fileInfo.LastAccessTime=EPOC;
			fileInfo.Length=0;
			fileInfo.FileName=null;
			if(entry.Macfp!=null) {
				// A volume entry shows its volume name; other entries show their file name.
				fileInfo.FileName=(entry is VolEnt) ?
					entry.Macfp.VolName :
						entry.Macfp.FileName;
			}
			var fsEnt=entry as FSEnt;
			if(fsEnt!=null) {
				// A date that cannot be converted falls back to the epoch, and creation time falls
				// back to the modification time; access time always mirrors the write time.
				fileInfo.LastWriteTime=FS.TimezoneToAFP.ToWin(fsEnt.Parms.ModificationDate) ?? EPOC;
				fileInfo.CreationTime =FS.TimezoneToAFP.ToWin(fsEnt.Parms.CreationDate) ?? fileInfo.LastWriteTime;
				fileInfo.LastAccessTime=fileInfo.LastWriteTime;
				fileInfo.Length=Convert.ToInt64(fsEnt.Parms.AnyDataForkSize);
				if(fileInfo.FileName!=null) {
					// Names starting with "." or "~$" are shown as Hidden and System.
					if(fileInfo.FileName.StartsWith(".")) {
						fileInfo.Attributes|=FileAttributes.Hidden | FileAttributes.System;
					}
					if(fileInfo.FileName.StartsWith("~$")) {
						fileInfo.Attributes|=FileAttributes.Hidden | FileAttributes.System;
					}
				}
				if(fsEnt.InvisibleBit) {
					fileInfo.Attributes|=FileAttributes.Hidden;
				}
			}
		}

		/// <summary>
		/// Unix epoch in UTC, used wherever no server time is available.
		/// </summary>
		private DateTime EPOC{
			get{
				return new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
			}
		}

		/// <summary>
		/// Lists the entry CreateFile stored for this handle rather than looking the path up again;
		/// entries without Macfp are skipped.
		/// </summary>
		public NtStatus FindFiles(string fileName, out IList<FileInformation> filesOutput, DokanFileInfo info)
		{
			// Only fail in DokanFileInfo.Context capacity exceeds.
			var infoToDokan=(InfoToDokan) info.Context;

			var files = new List<FileInformation>();
			filesOutput=files;

			var container=infoToDokan.entry;
			// The root lists volumes, while other containers list their child entries.
			if(container is RootEnt) {
				foreach(var i in FS.QueryVols()) {
					if(i.Macfp!=null) {
						FileInformation fi=new FileInformation();
						ApplyPrimaryInfo(ref fi, i);
						// Stored attributes are keyed by the joined path, so they are looked up
						// with the parent path, a backslash and the child name.
						ApplyFakeInfo(ref fi, fileName+"\\"+fi.FileName);
						files.Add(fi);
					}
				}
				return NtStatus.Success;
			} else if (container is IContainerEnt) {
				foreach(var i in FS.QueryEnts(container as IContainerEnt)) {
					if(i.Macfp!=null){
						FileInformation fi=new FileInformation();
						ApplyPrimaryInfo(ref fi, i);
						ApplyFakeInfo(ref fi, fileName+"\\"+fi.FileName);
						files.Add(fi);
					}
				}
				return NtStatus.Success;
			} else {
				return NtStatus.InternalError; // 0xC00000E5 ContainerではないEntry
			}
		}

		/// <summary>
		/// Stored only in dAtts and never sent to the server, so the change disappears on Stop.
		/// </summary>
		public NtStatus SetFileAttributes(string fileName, FileAttributes attributes, DokanFileInfo info)
		{
			SetAtts(fileName, attributes);
			return NtStatus.Success;
		}

		public NtStatus SetFileTime(string fileName,
		                            DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime,
		                            DokanFileInfo info)
		{
			if(FS==null) {return NtStatus.InternalError;} // 0xC00000E5
			FS.SetFileTime(fileName, creationTime, lastAccessTime, lastWriteTime);
			// Success is returned whatever the server did with the request.
			return NtStatus.Success; // ファイルが無くてもMacではとりあえず成功扱い
		}

		public NtStatus DeleteFile(string fileName, DokanFileInfo info)
		{
			if(FS==null) {return NtStatus.InternalError;} // 0xC00000E5
			try {
				FS.DeleteFile(fileName);
				// The stored attributes are reset to 0, so a new file under the same name starts
				// with none.
				SetAtts(fileName, 0);
				return NtStatus.Success;
			} catch (UnauthorizedAccessException) {
				return NtStatus.AccessDenied; // 0xc0000022
			} catch (DirNotEmptyException) {
				return NtStatus.DirectoryNotEmpty; // 0xC0000101
			} catch (FileBusyException) {
				return NtStatus.DeviceBusy; // 0x80000011
			} catch (NotWritableException) {
				return NtStatus.AccessDenied; // 0xc0000022
			}
		}

		public NtStatus DeleteDirectory(string fileName, DokanFileInfo info)
		{
			if(FS==null) {return NtStatus.InternalError;} // 0xC00000E5
			try {
				FS.DeleteDirectory(fileName);
				SetAtts(fileName, 0);
				return NtStatus.Success;
			} catch (UnauthorizedAccessException) {
				return NtStatus.AccessDenied; // 0xc0000022
			} catch (DirNotEmptyException) {
				return NtStatus.DirectoryNotEmpty; // 0xC0000101
			} catch (FileBusyException) {
				return NtStatus.DeviceBusy; // 0x80000011
			} catch (NotWritableException) {
				return NtStatus.AccessDenied; // 0xc0000022
			}
		}

		public NtStatus MoveFile(string oldName, string newName, bool replace, DokanFileInfo info)
		{
			// ReplaceExistingのときに、MacにおいてEFが残るが零バイト化する
			if(replace) { // trueでReplace, falseで通常移動
				try {
					var old=FS.QueryObj(newName); // DestAlreadyExists..
					if(old is FileEnt) { // DestIsDirectory ..
						FS.GetAway(old as FileEnt);
					}
				}catch(DriveNotFoundException e) {
					Logger.Debug("MoveFile中QueryObjの失敗: "+e);
				}catch(DirectoryNotFoundException e) {
					Logger.Debug("MoveFile中QueryObjの失敗: "+e);
				}catch(FileNotFoundException e) {
					Logger.Debug("MoveFile中QueryObjの失敗: "+e);
				}
			}
			// An ObjectExistsException on the first attempt sleeps 500 ms and retries, and on the
			// second returns ObjectNameCollision.
			for(int count=RETRY_COUNT; count>0; count--) {
				try {
					FS.MoveFile(oldName, newName, replace);
					// Stored attributes follow the file to its new name, and the old name is reset
					// to 0.
					SetAtts(newName, GetAtts(oldName));
					SetAtts(oldName, 0);
					return NtStatus.Success;
				}catch (ObjectExistsException) {
					if(count==1) {
						return NtStatus.ObjectNameCollision; // 0xC0000035
					}
				}catch (NotWritableException) {
					return NtStatus.AccessDenied; // 0xc0000022
				}
				System.Threading.Thread.Sleep(WAIT_RETRY_LOCK);
			}
			return NtStatus.ObjectNameCollision; // 0xC0000035
		}

		/// <summary>
		/// Only growth is charged. For DatLen 100 and length 40, BytesConsumed is 0 and DatLen
		/// becomes 40; for length 150 it charges 50 and DatLen becomes 150.
		/// </summary>
		public NtStatus SetEndOfFile(string fileName, long length, DokanFileInfo info)
		{
			// Only fail in DokanFileInfo.Context capacity exceeds.
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork;
			lock(forks) {
				forks.TryGetValue(infoToDokan.infoId, out fork);
			}

			if(fork!=null){
				var quota=new UtQuota(fork.DatLen, 0, length, true);
				if(quota.BytesConsumed>FreeBytesAvailable) {
					DoDiskFullNotify();
					return NtStatus.DiskFull; // 0xC000007F
				}
				FS.SetLength(fork, length);
				EatSpace(quota.BytesConsumed);
				fork.DatLen=quota.MaxPos;
				return NtStatus.Success;
			}
			return NtStatus.NotImplemented; // 0xc0000002
		}

		/// <summary>
		/// Handled the same as SetEndOfFile: the allocation size becomes the file length.
		/// </summary>
		public NtStatus SetAllocationSize(string fileName, long length, DokanFileInfo info)
		{
			// Only fail in DokanFileInfo.Context capacity exceeds.
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork;
			lock(forks) {
				forks.TryGetValue(infoToDokan.infoId, out fork);
			}

			if(fork!=null){
				var quota=new UtQuota(fork.DatLen, 0, length, true);
				if(quota.BytesConsumed>FreeBytesAvailable) {
					DoDiskFullNotify();
					return NtStatus.DiskFull; // 0xC000007F
				}
				FS.SetLength(fork, length);
				EatSpace(quota.BytesConsumed);
				fork.DatLen=quota.MaxPos;
				return NtStatus.Success;
			}
			return NtStatus.NotImplemented; // 0xc0000002
		}

		public NtStatus LockFile(string fileName, long offset, long length, DokanFileInfo info)
		{
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork;
			lock(forks) {
				forks.TryGetValue(infoToDokan.infoId, out fork);
			}

			if(fork!=null){
				try {
					// LockFile and UnlockFile both call FS.LockFile, with true to lock and false
					// to unlock.
					FS.LockFile(fork, offset, length, true);
					return NtStatus.Success;
				}catch(LockErrException) {
					return NtStatus.LockNotGranted; // 0xC0000055
				}catch (NotWritableException) {
					return NtStatus.AccessDenied; // 0xc0000022
				}
			}
			return NtStatus.InternalError; // 0xC00000E5
		}

		public NtStatus UnlockFile(string fileName, long offset, long length, DokanFileInfo info)
		{
			var infoToDokan=(InfoToDokan) info.Context;
			OpenedFork fork;
			lock(forks) {
				forks.TryGetValue(infoToDokan.infoId, out fork);
			}

			if(fork!=null){
				try {
					FS.LockFile(fork, offset, length, false);
					return NtStatus.Success;
				}catch(LockErrException) {
					return NtStatus.LockNotGranted; // 0xC0000055
				}catch (NotWritableException) {
					return NtStatus.AccessDenied; // 0xc0000022
				}
			}
			return NtStatus.InternalError; // 0xC00000E5
		}

		public NtStatus GetDiskFreeSpace(out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes, DokanFileInfo info)
		{
			var qq=QQ;
			// Free bytes are quota amount minus used, never below 0; for amount 1000 and used 1200
			// this reports 0. Without QQ every figure is 0.
			freeBytesAvailable=totalNumberOfFreeBytes=(qq!=null)?
				Convert.ToInt64(Math.Max(0, qq.SpaceAmount-qq.SpaceUsed)) : 0;
			totalNumberOfBytes=(qq!=null)?Convert.ToInt64(Math.Max(0, qq.SpaceAmount)) : 0;

			return NtStatus.Success;
		}

		/// <summary>
		/// Same free-space figure as GetDiskFreeSpace; used to refuse writes that would grow past
		/// the quota.
		/// </summary>
		long FreeBytesAvailable {
			get {
				var qq=QQ;
				if(qq==null){return 0;}
				return Math.Max(0, qq.SpaceAmount-qq.SpaceUsed);
			}
		}
		/// <summary>
		/// Clears evMounted so that IsDokanDrive, off Windows, stops reporting the drive as up.
		/// </summary>
		public NtStatus Unmounted(DokanFileInfo info)
		{
			evMounted.Reset();
			return NtStatus.Success;
		}

		/// <summary>
		/// Returning NotImplemented makes Dokan fall back to FindFiles, and pattern matching then
		/// happens on the Dokan side.
		/// </summary>
		public NtStatus FindFilesWithPattern(string fileName, string searchPattern, out IList<FileInformation> files, DokanFileInfo info)
		{
			files = new List<FileInformation>();
			return NtStatus.NotImplemented; // 0xc0000002
		}

		/// <summary>
		/// Fixed values for every mount; names are limited to 255 characters per path component.
		/// </summary>
		public NtStatus GetVolumeInformation(out string volumeLabel, out FileSystemFeatures features, out string fileSystemName, out uint maximumComponentLength, DokanFileInfo info)
		{
			volumeLabel="Mivoto";
			features=FileSystemFeatures.UnicodeOnDisk;
			fileSystemName="Mivoto";
			maximumComponentLength=255;
			return NtStatus.Success;
		}

		public NtStatus GetFileSecurity(string fileName, out System.Security.AccessControl.FileSystemSecurity securityOutput,
		                                System.Security.AccessControl.AccessControlSections sections, DokanFileInfo info)
		{
			// Every path gets the same made-up descriptor: owner Everyone, with Modify allowed to
			// Everyone.
			FileSecurity fs=new FileSecurity();
			fs.SetOwner(new System.Security.Principal.NTAccount("Everyone"));
			fs.AddAccessRule(new FileSystemAccessRule(
				new System.Security.Principal.NTAccount("Everyone"),
				FileSystemRights.Modify,
				AccessControlType.Allow));
			securityOutput=fs;
			return NtStatus.Success;
		}

		public NtStatus SetFileSecurity(string fileName, FileSystemSecurity security, AccessControlSections sections, DokanFileInfo info)
		{
			// Security changes are always refused.
			return NtStatus.AccessDenied; // 0xc0000022
		}

		public NtStatus Mounted(DokanFileInfo info)
		{
			evMounted.Set();
			return NtStatus.Success;
		}

		public NtStatus FindStreams(string fileName, out IList<FileInformation> streams, DokanFileInfo info)
		{
			streams = new List<FileInformation>();
			return NtStatus.NotImplemented; // 0xc0000002
		}

		/// <summary>
		/// Quota math for changing a fork's length. x is the start, cx the count, datLen the
		/// current length, and fset marks SetLength. BytesConsumed is how far x+cx passes datLen,
		/// never below 0. MaxPos is x+cx for SetLength, or the larger of x+cx and datLen for
		/// writes.
		/// </summary>
		class UtQuota{
			public long BytesConsumed{get; set;}
			public long MaxPos{get; set;}

			public UtQuota(long datLen, long x, long cx, bool fset){
				BytesConsumed=Math.Max(0, x+cx-datLen);
				MaxPos=fset ? x+cx : Math.Max(x+cx, datLen);
			}
		}

		class MountCheckUtil {
			[DllImport ("kernel32.dll")]
			static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);
			/// <summary>
			/// True when QueryDosDevice resolves the drive to any device, whichever driver owns it.
			/// The buffer holds 260 characters. Off Windows (Mono) there is no kernel32 to ask:
			/// there the drive is up once Dokan has called Mounted (mounted is set).
			/// </summary>
			internal static bool IsDokanDrive(string drive, WaitHandle mounted) {
				StringBuilder pathResolved=new StringBuilder(260);
				uint resolvedBytes;
				try {
					// Substring(0, 2) turns a mount point such as "I:\" into the "I:" form that
					// QueryDosDevice takes.
					resolvedBytes=QueryDosDevice(drive.Substring(0, 2), pathResolved, pathResolved.Capacity);
				} catch(Exception e) when(e is DllNotFoundException || e is EntryPointNotFoundException) {
					return mounted.WaitOne(0);
				}
				if(resolvedBytes!=0) {return true;}
				return false;
			}
		}
		/// <summary>
		/// Passed to Dokan.Mount; every method is empty, so Dokan's log messages are dropped.
		/// </summary>
		private class DokanLoggerToNLogAdapter: ILogger
		{
			private readonly static Logger Logger = LogManager.GetLogger("Dokan");

			public void Debug(string message, params object[] args)
			{
			}

			public void Error(string message, params object[] args)
			{
			}

			public void Fatal(string message, params object[] args)
			{
			}

			public void Info(string message, params object[] args)
			{
			}

			public void Warn(string message, params object[] args)
			{
			}

		}

		#endregion
	}
}

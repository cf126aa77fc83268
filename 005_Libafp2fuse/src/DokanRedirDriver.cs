/*
 * Wraps another IDokanOperations implementation and forwards each call to it, rewriting every file
 * name through Mutate so that requests land under a configurable Prefix in the wrapped driver.
 * Calls that carry no file name go straight through. Op must be set before any call arrives, and
 * Prefix and UncRootRedirection are read again on every call, so changing them affects later
 * requests.
 */
using System;

namespace Libafp2fuse
{
	using AccessControl = System.Security.AccessControl;
	using Data = System.Data;
	using Diagnostics = System.Diagnostics;
	using DokanNet;
	using IO = System.IO;
	using Generic = System.Collections.Generic;
	using Reflection = System.Reflection;
	using Security = System.Security;

	public class DokanRedirDriver : IDokanOperations
	{
		/// <summary>
		/// Target of every forwarded call; while it is null, each operation throws a
		/// NullReferenceException.
		/// </summary>
		private IDokanOperations _Op;
		public IDokanOperations Op
		{
			get { return _Op; }
			set { _Op = value; }
		}

		/// <summary>
		/// Prepended to file names; when null or empty, Mutate returns names exactly as received.
		/// </summary>
		public string Prefix { get; set; }
		/// <summary>
		/// Optional leading part of incoming names that Prefix replaces rather than precedes;
		/// ignored while Prefix is null or empty.
		/// </summary>
		public string UncRootRedirection { get; set; }

		public void Cleanup(string fileName, DokanFileInfo info)
		{
			Op.Cleanup(Mutate(fileName), info);
		}

		public void CloseFile(string fileName, DokanFileInfo info)
		{
			Op.CloseFile(Mutate(fileName), info);
		}

		public NtStatus CreateFile(string fileName, FileAccess access, IO.FileShare share, IO.FileMode mode, IO.FileOptions options, IO.FileAttributes attributes, DokanFileInfo info)
		{
			return Op.CreateFile(Mutate(fileName), access, share, mode, options, attributes, info);
		}

		public NtStatus DeleteDirectory(string fileName, DokanFileInfo info)
		{
			return Op.DeleteDirectory(Mutate(fileName), info);
		}

		public NtStatus DeleteFile(string fileName, DokanFileInfo info)
		{
			return Op.DeleteFile(Mutate(fileName), info);
		}

		public NtStatus FindFiles(string fileName, out Generic::IList<FileInformation> files, DokanFileInfo info)
		{
			return Op.FindFiles(Mutate(fileName), out files, info);
		}

		public NtStatus FindFilesWithPattern(string fileName, string searchPattern, out Generic::IList<FileInformation> files, DokanFileInfo info)
		{
			return Op.FindFilesWithPattern(Mutate(fileName), searchPattern, out files, info);
		}

		public NtStatus FindStreams(string fileName, out Generic::IList<FileInformation> streams, DokanFileInfo info)
		{
			return Op.FindStreams(Mutate(fileName), out streams, info);
		}

		public NtStatus FlushFileBuffers(string fileName, DokanFileInfo info)
		{
			return Op.FlushFileBuffers(Mutate(fileName), info);
		}

		/// <summary>
		/// No path is involved, so the space figures come from the wrapped driver as they are and
		/// are not limited to the Prefix subtree.
		/// </summary>
		public NtStatus GetDiskFreeSpace(out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes, DokanFileInfo info)
		{
			return Op.GetDiskFreeSpace(out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes, info);
		}

		public NtStatus GetFileInformation(string fileName, out FileInformation fileInfo, DokanFileInfo info)
		{
			return Op.GetFileInformation(Mutate(fileName), out fileInfo, info);
		}

		public NtStatus GetFileSecurity(string fileName, out Security.AccessControl.FileSystemSecurity security, Security.AccessControl.AccessControlSections sections, DokanFileInfo info)
		{
			return Op.GetFileSecurity(Mutate(fileName), out security, sections, info);
		}

		public NtStatus GetVolumeInformation(out string volumeLabel, out FileSystemFeatures features, out string fileSystemName, out uint maximumComponentLength, DokanFileInfo info)
		{
			return Op.GetVolumeInformation(out volumeLabel, out features, out fileSystemName, out maximumComponentLength, info);
		}

		public NtStatus LockFile(string fileName, long offset, long length, DokanFileInfo info)
		{
			return Op.LockFile(Mutate(fileName), offset, length, info);
		}

		public NtStatus Mounted(DokanFileInfo info)
		{
			return Op.Mounted(info);
		}

		/// <summary>
		/// Both names are rewritten, so a rename stays inside the prefixed tree on the wrapped
		/// side.
		/// </summary>
		public NtStatus MoveFile(string oldName, string newName, bool replace, DokanFileInfo info)
		{
			return Op.MoveFile(Mutate(oldName), Mutate(newName), replace, info);
		}

		public NtStatus ReadFile(string fileName, byte[] buffer, out int bytesRead, long offset, DokanFileInfo info)
		{
			return Op.ReadFile(Mutate(fileName), buffer, out bytesRead, offset, info);
		}

		public NtStatus SetAllocationSize(string fileName, long length, DokanFileInfo info)
		{
			return Op.SetAllocationSize(Mutate(fileName), length, info);
		}

		public NtStatus SetEndOfFile(string fileName, long length, DokanFileInfo info)
		{
			return Op.SetEndOfFile(Mutate(fileName), length, info);
		}

		public NtStatus SetFileAttributes(string fileName, IO.FileAttributes attributes, DokanFileInfo info)
		{
			return Op.SetFileAttributes(Mutate(fileName), attributes, info);
		}

		public NtStatus SetFileSecurity(string fileName, Security.AccessControl.FileSystemSecurity security, Security.AccessControl.AccessControlSections sections, DokanFileInfo info)
		{
			return Op.SetFileSecurity(Mutate(fileName), security, sections, info);
		}

		public NtStatus SetFileTime(string fileName, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, DokanFileInfo info)
		{
			return Op.SetFileTime(Mutate(fileName), creationTime, lastAccessTime, lastWriteTime, info);
		}

		public NtStatus UnlockFile(string fileName, long offset, long length, DokanFileInfo info)
		{
			return Op.UnlockFile(Mutate(fileName), offset, length, info);
		}

		public NtStatus Unmounted(DokanFileInfo info)
		{
			return Op.Unmounted(info);
		}

		public NtStatus WriteFile(string fileName, byte[] buffer, out int bytesWritten, long offset, DokanFileInfo info)
		{
			return Op.WriteFile(Mutate(fileName), buffer, out bytesWritten, offset, info);
		}

		/// <summary>
		/// Maps a path as Dokan reports it to the path handed to Op; the checks run in order, so
		/// the root test takes precedence over redirection.
		/// </summary>
		private string Mutate(string filename)
		{
			if (string.IsNullOrEmpty(Prefix))
			{
				return filename;
			}
			else
			{
				// The bare root becomes Prefix itself with no trailing separator: with Prefix
				// \Vol, \ maps to \Vol. A null filename throws here whenever Prefix is set.
				if (filename.Equals("\\"))
				{
					return Prefix;
				}
				else if (UncRootRedirection != null && filename.StartsWith(UncRootRedirection))
				{
					// With Prefix \Vol and UncRootRedirection \share, \share\x.txt becomes
					// \Vol\x.txt. The match is a plain string prefix, not per segment, so
					// \shareX\y becomes \VolX\y; an empty UncRootRedirection matches every name
					// and removes nothing.
					return Prefix + filename.Substring(UncRootRedirection.Length);
				}
				else
				{
					// Plain concatenation: \a.txt becomes \Vol\a.txt, while a name without a
					// leading backslash joins directly onto the last segment of the prefix.
					return Prefix + filename;
				}
			}
		}
	}
}

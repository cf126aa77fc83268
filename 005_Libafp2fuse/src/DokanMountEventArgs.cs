/*
 * Event data that carries one mount point string, set once by the constructor and afterwards
 * readable but not changeable through MountPoint.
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

	public class DokanMountEventArgs : EventArgs
	{
		private string _MountPoint;

		public string MountPoint
		{
			get { return _MountPoint; }
		}

		public DokanMountEventArgs(string _MountPoint)
		{
			this._MountPoint = _MountPoint;
		}
	}
}

/*
 * Event data carrying an ErrorModel that only code in this assembly can set.
 */
using Libms2.Models;
using System;

namespace Mivoto.EventArgClasses
{
	public class RunNativeAppAuthEventArgs : EventArgs
	{
		public ErrorModel errorModel
		{
			get;
			internal set;
		}
	}
}

/*
 * Event data that pairs a What string with a set of file paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivoto.EventArgClasses
{
	public class ShellMenuEventArgs : EventArgs
	{
		public ShellMenuEventArgs(IEnumerable<string> files, string what)
		{
			What = what;
			// Enumerates the files once into an array; a null sequence throws.
			Files = files.ToArray();
		}

		public string What { get; set; }
		public string[] Files { get; set; }
	}
}

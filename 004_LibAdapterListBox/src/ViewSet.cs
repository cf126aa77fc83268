/*
 * One row's views plus an object disposed when the row is discarded.
 */
using System;
using System.Collections.Generic;

namespace LibAdapterListBox{
	public class ViewSet{
		public IEnumerable<LiteView> Views{ get; set; }
		public IDisposable Dispose{ get; set; }
	}
}

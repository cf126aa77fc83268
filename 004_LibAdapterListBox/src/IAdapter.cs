/*
 * Supplies row count and per-row views, and signals repaint or rebuild.
 */
using System;

namespace LibAdapterListBox{
	public interface IAdapter{
		int Count{ get; }
		ViewSet GetView(int index, System.Drawing.Size size);

		event EventHandler Changed;
		event EventHandler Invalidated;
	}
}

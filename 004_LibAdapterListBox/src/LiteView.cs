/*
 * A row-relative rectangle with optional paint and click handlers, drawn and hit-tested by the
 * list.
 */
using System;
using System.Windows.Forms;

namespace LibAdapterListBox{
	public class LiteView{
		public System.Drawing.Rectangle Rectangle{ get; set; }
		public EventHandler<ViewPaintEventArgs> Paint{ get; set; }
		public EventHandler<MouseEventArgs> MouseClick{ get; set; }
	}
}

/*
 * Immutable paint context for one view: the control's Graphics, font and colors, plus the view's
 * bounds.
 */
using System;

namespace LibAdapterListBox{
	public class ViewPaintEventArgs:EventArgs{

		public ViewPaintEventArgs(System.Drawing.Graphics graphics, System.Drawing.Font font, System.Drawing.Rectangle rect, System.Drawing.Color foreColor, System.Drawing.Color backColor){
			this.Graphics = graphics;
			this.Font = font;
			// Bounds arrive already shifted into client coordinates by the row's top.
			this.Bounds = rect;
			this.ForeColor = foreColor;
			this.BackColor = backColor;
		}

		public System.Drawing.Rectangle Bounds{ get; }

		public System.Drawing.Font Font{ get; }

		public System.Drawing.Graphics Graphics{ get; }

		public System.Drawing.Color ForeColor{ get; }

		public System.Drawing.Color BackColor{ get; }
	}
}

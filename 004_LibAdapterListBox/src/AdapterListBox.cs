/*
 * Shows a scrolling list of fixed-height rows supplied by an IAdapter. Each scroll, wheel, resize,
 * adapter swap or adapter invalidation makes Recalc dispose the cached rows and request views only
 * for rows overlapping the client area, noting each row's top. Painting and click hit-testing walk
 * that cache, shifting row-relative view rectangles down by the row's top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LibAdapterListBox{
	public class AdapterListBox : System.Windows.Forms.ScrollableControl{

		#region fields

		IAdapter adapter;
		System.ComponentModel.IContainer components;
		/// <summary>
		/// Row height in pixels; sets both the scroll extent and each row's slot.
		/// </summary>
		int itemHeight = 64;
		readonly List<ViewCache> viewCaches = new List<ViewCache>();

		#endregion

		#region constructors

		public AdapterListBox(){
			this.InitializeComponent();

			this.AutoScroll = true;
			this.DoubleBuffered = true;
		}

		#endregion

		#region protected methods

		protected override void OnScroll(System.Windows.Forms.ScrollEventArgs se){
			base.OnScroll(se);
			this.Recalc();
		}

		protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e){
			base.OnMouseWheel(e);
			this.Recalc();
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe){
			int width = this.ClientSize.Width;
			foreach (ViewCache x in this.viewCaches){
				foreach (LiteView view in x.views){
					var r = view.Rectangle;
					view.Paint?.Invoke(view, new ViewPaintEventArgs(pe.Graphics, this.Font, new Rectangle(r.X, x.yTop + r.Y, r.Width, r.Height), this.ForeColor, this.BackColor));
				}
			}
		}

		#endregion

		#region public properties

		public IAdapter Adapter{
			get{ return this.adapter; }
			set{
				if (this.adapter != null){
					this.adapter.Changed -= this.Adapter_Changed;
					this.adapter.Invalidated -= this.Adapter_Invalidated;
				}

				this.adapter = value;

				if (this.adapter != null){
					this.adapter.Changed += this.Adapter_Changed;
					this.adapter.Invalidated += this.Adapter_Invalidated;
				}

				this.Recalc();
			}
		}

		/// <summary>
		/// Invalidated means the rows themselves may differ, so views are rebuilt; Changed only
		/// repaints the cached views.
		/// </summary>
		void Adapter_Invalidated(object sender, EventArgs e){
			this.Recalc();
		}

		void Adapter_Changed(object sender, EventArgs e){
			this.Invalidate();
		}

		public int ItemHeight{
			get{ return this.itemHeight; }
			set{
				this.itemHeight = value;
				this.Recalc();
			}
		}

		#endregion

		#region protected methods

		protected override void OnHandleDestroyed(EventArgs e){
			base.OnHandleDestroyed(e);

			this.ClearViewCache();
		}

		#endregion

		#region private methods

		void Recalc(){
			int count = this.adapter?.Count ?? 0;
			// Width 1 keeps horizontal scrolling off; height covers every row, e.g. 10 rows of 64
			// give 640.
			this.AutoScrollMinSize = new Size(1, this.itemHeight * count);
			this.ClearViewCache();
			if (this.adapter != null){
				var size = this.ClientSize;
				int width = size.Width;
				int height = size.Height;
				Size listItemSize = new Size(width, this.itemHeight);
				// AutoScrollPosition.Y is zero or negative once scrolled, so y starts at row 0's
				// top in client coordinates.
				int y = this.AutoScrollPosition.Y;
				int c = this.adapter.Count;
				for (int i = 0; i < c; i++, y += this.itemHeight){
					int ynext = y + this.itemHeight;
					// Kept if the row's top or bottom edge falls inside the client area: with
					// height 200 and scroll -100, rows 1 (-36 to 28) through 4 (156 to 220)
					// qualify.
					if (0 <= y && y < height || 0 <= ynext && ynext < height){
						var vs = this.adapter.GetView(i, listItemSize);
						this.viewCaches.Add(new ViewCache(){index = i, yTop = y, views = vs.Views, dispose = vs.Dispose});
					}
				}
			}
			this.Invalidate();
		}

		#endregion

		#region private class

		class ViewCache{
			internal int index;
			internal int yTop;
			internal IEnumerable<LiteView> views;
			internal IDisposable dispose;
		}

		private void ClearViewCache(){
			foreach (var x in this.viewCaches){
				// Each row's disposable from the adapter is released before the cache is dropped.
				x.dispose?.Dispose();
			}
			this.viewCaches.Clear();
		}

		#endregion

		#region mouse methods

		protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e){
			base.OnMouseClick(e);

			int width = this.ClientSize.Width;
			foreach (ViewCache x in this.viewCaches){
				// Reversed so the last-listed, topmost-painted view is tried first; views without
				// a click handler let the click pass beneath.
				foreach (LiteView view in x.views.Reverse()){
					var rect = view.Rectangle;
					rect.Offset(0, x.yTop);
					if (rect.Contains(e.Location) && view.MouseClick != null){
						// The handler receives coordinates relative to the view's own rectangle.
						view.MouseClick(view, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X - rect.X, e.Y - rect.Y, e.Delta));
						return;
					}
				}
			}
		}

		#endregion

		#region protected methods

		protected override void OnResize(EventArgs e){
			base.OnResize(e);
			this.Recalc();
		}

		protected override void Dispose(bool disposing){
			if (disposing && (this.components != null)){
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent(){
			this.SuspendLayout();
			this.ResumeLayout(false);
		}

		#endregion

	}
}

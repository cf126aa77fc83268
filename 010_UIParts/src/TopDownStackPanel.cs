/*
 * Stacks the visible child controls top to bottom, each offset by its margins; auto-sized children
 * take their preferred size, and the others stretch across the width.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using LibMisc;
using static LibMisc.MsgLogger;
using static LibMisc.Utili;

namespace UIParts
{
	/// <summary>
	/// 上から順にちょこんと置くためのパネル
	/// </summary>
	public class TopDownStackPanel : Panel
	{
		public override LayoutEngine LayoutEngine => new FrameLayoutEngine();

		class FrameLayoutEngine : LayoutEngine
		{
			public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
			{
				var parent = container as Control;
				var disp = parent.DisplayRectangle;

				// Caps width at the client area, so a display rectangle wider than the client
				// cannot widen stretched children.
				disp.Width = Math.Min(disp.Width, parent.ClientSize.Width);

				var pos = disp.Location;
				foreach (var control in parent.Controls.Cast<Control>())
				{
					if (!control.Visible)
						continue;
					pos.Offset(control.Margin.Left, control.Margin.Top);

					control.Location = pos;
					if (control.AutoSize)
					{
						control.Size = control.GetPreferredSize(disp.Size);
					}
					else
					{
						control.Size = new Size(disp.Width - control.Margin.Left - control.Margin.Right, control.Height);
					}

					// The next child starts at the left edge, below this one's bottom margin, so
					// adjacent margins add up.
					pos.X = disp.X;
					pos.Y += control.Height + control.Margin.Bottom;
				}
				// False tells the parent container it need not redo its own layout.
				return false;
			}
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIParts
{
    /// <summary>
    /// The count line above a transfer list: a bar filled Current/Max with "Current / Max" on it.
    /// </summary>
    public class TotalCountProgressControl : UserControl
    {
        private int max = 1;
        private int current;

        public TotalCountProgressControl()
        {
            DoubleBuffered = true;
            Size = new Size(139, 20);
        }

        public int Max
        {
            get => max;
            set { max = value; Invalidate(); }
        }

        public int Current
        {
            get => current;
            set { current = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var frame = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            // Max 0 (an empty list) draws an empty bar.
            var filled = max <= 0 ? 0 : (int)((long)frame.Width * Math.Min(current, max) / max);
            e.Graphics.FillRectangle(SystemBrushes.Highlight, 0, 0, filled, ClientSize.Height);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, frame);
            TextRenderer.DrawText(e.Graphics, current + " / " + max, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}

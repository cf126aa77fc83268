using System.Drawing;
using System.Windows.Forms;

namespace UIParts
{
    /// <summary>
    /// Lists local files by name, one row each with its icon; the rows scroll when there are more
    /// than fit.
    /// </summary>
    public class FileInfoDisplayControl : UserControl
    {
        private const int IconSize = 32;
        private readonly FlowLayoutPanel list = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true,
        };

        public FileInfoDisplayControl()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(list);
        }

        /// <summary>
        /// Adds a row; the icon may be null and given later through the row's SetIcon.
        /// </summary>
        public FileItem AddFileItem(string name, Image icon)
        {
            var item = new FileItem(name, list.ClientSize.Width - SystemInformation.VerticalScrollBarWidth);
            item.SetIcon(icon);
            list.Controls.Add(item);
            return item;
        }

        public class FileItem : Control
        {
            private Image icon;

            internal FileItem(string name, int width)
            {
                Text = name;
                DoubleBuffered = true;
                Size = new Size(width, IconSize + 4);
            }

            public void SetIcon(Image image)
            {
                icon = image;
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                if (icon != null)
                {
                    e.Graphics.DrawImage(icon, 2, 2, IconSize, IconSize);
                }
                TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(IconSize + 8, 0, Width - IconSize - 8, Height), ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}

using System.Windows.Forms;

namespace UIParts
{
    /// <summary>
    /// A double-buffered panel that lays out nothing of its own: its owner places the children
    /// (MetadataForm's property rows).
    /// </summary>
    public class FlickerlessNoLayoutPanel : Panel
    {
        public FlickerlessNoLayoutPanel()
        {
            DoubleBuffered = true;
        }
    }
}

using System.Windows.Forms;

namespace UIParts
{
	/// <summary>
	/// Sync is off line: the engine stopped.
	/// </summary>
	public class SyncOfflineControl : UserControl
	{
		public SyncOfflineControl()
		{
			Padding = new Padding(8, 4, 8, 4);
			Controls.Add(new Label { Text = "オフラインです。同期は止まっています", Dock = DockStyle.Top, Height = 18 });
		}
	}
}

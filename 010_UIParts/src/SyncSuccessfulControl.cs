using System;
using System.Windows.Forms;

namespace UIParts
{
	/// <summary>
	/// Sync is up to date; the link asks for a sync now (SyncNow).
	/// </summary>
	public class SyncSuccessfulControl : UserControl
	{
		public event EventHandler SyncNow;

		public SyncSuccessfulControl()
		{
			Padding = new Padding(8, 4, 8, 4);
			var syncNow = new LinkLabel { Text = "今すぐ同期", Dock = DockStyle.Top, Height = 18 };
			syncNow.LinkClicked += (sender, e) => SyncNow?.Invoke(this, EventArgs.Empty);
			Controls.Add(syncNow);
			Controls.Add(new Label { Text = "最新の状態です", Dock = DockStyle.Top, Height = 18 });
		}
	}
}

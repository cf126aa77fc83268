/*
 * Shows how many errors stopped sync, with a link that raises DisplayError; the owner sets
 * ErrorCount.
 */
using System;
using System.Windows.Forms;

namespace UIParts
{
	/// <summary>
	/// Sync stopped on errors: their count, and a link that shows them (DisplayError).
	/// </summary>
	public class SyncFailureControl : UserControl
	{
		private readonly Label _message = new Label { Dock = DockStyle.Top, Height = 18 };
		private int _errorCount;

		public event EventHandler DisplayError;

		public SyncFailureControl()
		{
			Padding = new Padding(8, 4, 8, 4);
			var display = new LinkLabel { Text = "エラーを表示", Dock = DockStyle.Top, Height = 18 };
			display.LinkClicked += (sender, e) => DisplayError?.Invoke(this, EventArgs.Empty);
			Controls.Add(display);
			// Added last, so as the top-docked controls stack it sits above the link.
			Controls.Add(_message);
			// Fills in the message for zero errors.
			ErrorCount = 0;
		}

		public int ErrorCount
		{
			get => _errorCount;
			set
			{
				_errorCount = value;
				_message.Text = string.Format("{0} 件のエラーで同期が止まっています", value);
			}
		}
	}
}

/*
 * Shows the update download as a bar with a KB line, and a Cancel button that raises Cancel
 * without closing anything.
 */
using System;
using System.Windows.Forms;

namespace UIParts.SparklePages
{
	public class DownloadingUpdatePage : SparklePage
	{
		private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Bottom };
		private readonly Label progressText = new Label { Dock = DockStyle.Bottom, Text = "0 KB", AutoSize = false, Height = 20 };

		public DownloadingUpdatePage() : base("更新をダウンロードしています…")
		{
			Body.Controls.Add(progressText);
			Body.Controls.Add(bar);
			AddButton("キャンセル", () => Cancel?.Invoke(this, EventArgs.Empty));
		}

		public event EventHandler Cancel;

		public int Percent
		{
			get => bar.Value;
			// Kept inside the bar's range, so 120 shows as 100.
			set => bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));
		}

		public void SetProgressText(long bytesReceived, long totalBytesToReceive)
		{
			// Uses whole KB, so 1,536,000 of 3,072,000 bytes reads 1,500 KB / 3,000 KB; a total of
			// 0 or less shows only what has been received.
			progressText.Text = totalBytesToReceive > 0
				? $"{bytesReceived / 1024:N0} KB / {totalBytesToReceive / 1024:N0} KB"
				: $"{bytesReceived / 1024:N0} KB";
		}
	}
}

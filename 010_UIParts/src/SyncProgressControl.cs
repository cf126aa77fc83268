using System.Windows.Forms;

namespace UIParts
{
	/// <summary>
	/// A sync status with a progress bar: a title, the bar, and the target (the folder or file
	/// being worked on) under it. The status controls of the sync window derive from it.
	/// </summary>
	public class SyncProgressControl : UserControl
	{
		private readonly Label _title = new Label { Dock = DockStyle.Top, Height = 18 };
		private readonly ProgressBar _progress = new ProgressBar { Dock = DockStyle.Top, Height = 12 };
		private readonly Label _target = new Label { Text = "...", Dock = DockStyle.Top, Height = 18, AutoEllipsis = true };

		protected SyncProgressControl(string title)
		{
			_title.Text = title;
			Padding = new Padding(8, 4, 8, 4);
			// Docked controls stack from the last added, so the title comes out on top.
			Controls.Add(_target);
			Controls.Add(_progress);
			Controls.Add(_title);
		}

		public int ProgressMaximum
		{
			get => _progress.Maximum;
			set => _progress.Maximum = value;
		}

		public int ProgressValue
		{
			get => _progress.Value;
			set => _progress.Value = value;
		}

		/// <summary>
		/// A moving bar for work whose size is not known.
		/// </summary>
		public bool ProgressIndeterminate
		{
			get => _progress.Style == ProgressBarStyle.Marquee;
			set => _progress.Style = value ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
		}

		public string Target
		{
			get => _target.Text;
			set => _target.Text = value;
		}
	}
}

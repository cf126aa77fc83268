using System.Windows.Forms;

namespace UIParts.SparklePages
{
	/// <summary>Shown while the update check reads the appcast.</summary>
	public class CheckingForUpdatePages : SparklePage
	{
		public CheckingForUpdatePages() : base("更新を確認しています…")
		{
			Body.Controls.Add(new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Marquee });
		}
	}
}

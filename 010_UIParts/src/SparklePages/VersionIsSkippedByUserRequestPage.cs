/*
 * Says the newest version is set to be skipped; OK closes the modal form.
 */
using System.Windows.Forms;

namespace UIParts.SparklePages
{
	public class VersionIsSkippedByUserRequestPage : SparklePage
	{
		public VersionIsSkippedByUserRequestPage() : base("最新のバージョンは、スキップするよう指定されています。")
		{
			AddButton("OK", () => { }, DialogResult.OK);
		}
	}
}

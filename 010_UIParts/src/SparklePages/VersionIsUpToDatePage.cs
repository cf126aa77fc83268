/*
 * Says the installed version is the latest; OK closes the form.
 */
using System.Windows.Forms;

namespace UIParts.SparklePages
{
	public class VersionIsUpToDatePage : SparklePage
	{
		public VersionIsUpToDatePage() : base("お使いの Mivoto は最新のバージョンです。")
		{
			AddButton("OK", () => { }, DialogResult.OK);
		}
	}
}

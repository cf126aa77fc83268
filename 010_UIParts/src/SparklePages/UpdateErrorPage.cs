/*
 * Reports a failed update; its close button raises CloseClick and, through DialogResult.OK, closes
 * the form.
 */
using System;
using System.Windows.Forms;

namespace UIParts.SparklePages
{
	public class UpdateErrorPage : SparklePage
	{
		public UpdateErrorPage() : base("更新できませんでした。しばらくしてから、もう一度お試しください。")
		{
			AddButton("閉じる", () => CloseClick?.Invoke(this, EventArgs.Empty), DialogResult.OK);
		}

		public event EventHandler CloseClick;
	}
}

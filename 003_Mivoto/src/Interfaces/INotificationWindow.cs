/*
 * Shows a balloon tip with a timeout, a title, text and an icon.
 */
using System.Windows.Forms;
using Libms2.Model;

namespace Mivoto.Interfaces
{
	public interface INotificationWindow
	{
		void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon);
	}
}

using System;
using System.Windows.Forms;
using Mivoto.Interfaces;

namespace Mivoto.Util
{
    /// <summary>
    /// Shows each notice on every window it was made with, in that order (the STORM notices: the
    /// tray's balloon, then the log).
    /// </summary>
    public class NotificationWindowDuplexer : INotificationWindow
    {
        private readonly INotificationWindow[] windows;

        public NotificationWindowDuplexer(INotificationWindow[] windows)
        {
            this.windows = windows;
        }

        public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon)
        {
            foreach (var window in windows)
                window.ShowBalloonTip(timeout, tipTitle, tipText, tipIcon);
        }
    }

    /// <summary>
    /// A notice window that hands each notice to an action.
    /// </summary>
    public class NotificationWindowImpl : INotificationWindow
    {
        private readonly Action<int, string, string, ToolTipIcon> show;

        public NotificationWindowImpl(Action<int, string, string, ToolTipIcon> show)
        {
            this.show = show;
        }

        public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon) => show(timeout, tipTitle, tipText, tipIcon);
    }
}

using Mivoto.Interfaces;

namespace Mivoto
{
    /// <summary>
    /// The program's start (UserAgentBuilder reads its assembly).
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The tray's balloons (StormUiAction's STORM notices); the start sets it.
        /// </summary>
        internal static INotificationWindow trayform;
    }
}

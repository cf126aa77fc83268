using NLog;

namespace Mivoto.Util
{
    /// <summary>
    /// Usage events of the screens. No analytics service is reached from here: the events go to
    /// the log.
    /// </summary>
    public static class AnalyticsShim
    {
        private static readonly Logger Log = LogManager.GetLogger("Analytics");

        public static void TrackEvent(string name)
        {
            Log.Info(name);
        }
    }
}

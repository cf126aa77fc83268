using System;
using System.Globalization;
using System.Resources;

namespace LibSync.Res
{
    /// <summary>
    /// How long ago a time of the service (ISO 8601 text) was, in words: "3 分前", "2 日前".
    /// </summary>
    public static class RelativeDateTimeFormatter
    {
        private static readonly ResourceManager Texts = new ResourceManager(typeof(RelativeDateTimeFormatter));

        /// <summary>
        /// Empty for a text that is no time. A time not yet past (a clock ahead) counts as now.
        /// </summary>
        public static string format(string time)
        {
            if (!DateTimeOffset.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var then))
                return "";
            var ago = DateTimeOffset.Now - then;
            if (ago.TotalMinutes < 1) return Texts.GetString("JustNow");
            if (ago.TotalHours < 1) return Say("MinutesAgo", ago.TotalMinutes);
            if (ago.TotalDays < 1) return Say("HoursAgo", ago.TotalHours);
            if (ago.TotalDays < 30) return Say("DaysAgo", ago.TotalDays);
            if (ago.TotalDays < 365) return Say("MonthsAgo", ago.TotalDays / 30);
            return Say("YearsAgo", ago.TotalDays / 365);
        }

        private static string Say(string name, double count) => string.Format(Texts.GetString(name), (int)count);
    }
}

/*
 * Converts between DateTime values and seconds since 2000-01-01 UTC, shifting by a time zone
 * offset in each direction.
 */
using System;

namespace Libafp2fuse
{
    public static class UtAFPtz
    {
        public static uint ToMac(DateTime dt, TimeSpan tz)
        {
            // A default DateTime maps to 0.
            if (dt.Ticks == 0)
                return 0;
            DateTime utc = dt.Add(tz);
            utc = utc.ToUniversalTime();
            // Convert.ToUInt32 rounds and throws OverflowException for dates before the epoch. For
            // a Utc-kind input, ToWin with the same tz gives back the original time.
            return Convert.ToUInt32(utc.Subtract(EPOC).TotalSeconds);
        }

        public static DateTime EPOC { get { return new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc); } }

        public static DateTime? ToWin(this TimeSpan tz, uint? v)
        {
            if (v == null)
                return null;
            DateTime ret = EPOC;
            ret = ret.AddSeconds(v.Value);
            return ret.Subtract(tz);
        }
    }
}

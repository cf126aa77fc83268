/*
 * Formats a nullable byte count as a readable size string and declares string constants whose
 * values match their names.
 */
using Newtonsoft.Json;

namespace Mivoto
{
    public class GoodNumber
    {
        public static string Format(long? v)
        {
            if (v == null) return "?";

            if (v < 0) return "-" + Format(-v);

            if (v < 1024) return $"{v} B";

            // Integer division truncates, so 1536 gives "1 KB".
            v = v / 1024;
            if (v < 1024) return $"{v} KB";

            v = v / 1024;
            if (v < 1024) return $"{v} MB";

            v = v / 1024;
            // No unit above GB, so larger values keep counting in GB.
            return $"{v} GB";
        }

    }

    public class Jck
    {
        public const string LU = "LU";
        public const string LP = "LP";
        public const string LH = "LH";
        public const string Re = "Re";
    }
}

/*
 * Reads and writes JSON dates in Json.NET using a format string the caller supplies.
 */
using Newtonsoft.Json.Converters;

namespace Mivoto.Converters
{
    public class DateFormatConverter : IsoDateTimeConverter
    {
        public DateFormatConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}

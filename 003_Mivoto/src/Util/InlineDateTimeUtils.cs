using System;
using com.syvidor.mivoto.LibMisc.Utils;

namespace Mivoto.Util
{
    /// <summary>
    /// The service's date texts (ISO 8601) as local times, through LibMisc's DateTimeParserUtil;
    /// null for a text that is no date.
    /// </summary>
    public class InlineDateTimeUtils
    {
        public DateTime? ParseDateTime(string text) => DateTimeParserUtil.TryParse(text);
    }
}

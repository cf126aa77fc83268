/*
 * Wraps DateTime.Parse so that null, malformed or unsupported text gives null instead of an
 * exception; other exceptions still propagate.
 */
using System;

namespace com.syvidor.mivoto.LibMisc.Utils
{
	public class DateTimeParserUtil
	{
		public static DateTime? TryParse(string text)
		{
			DateTime? result;
			try
			{
				result = DateTime.Parse(text);
			}
			catch (ArgumentException)
			{
				result = null;
			}
			catch (NotSupportedException)
			{
				result = null;
			}
			catch (FormatException)
			{
				result = null;
			}
			return result;
		}
	}
}

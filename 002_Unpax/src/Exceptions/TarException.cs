/*
 * Exception for a nonzero native result code. Code 5 looks up the resource "_5", and an unknown
 * code such as 300 falls back to Else, shown as 0000012c.
 */
using System;
using NLog;

namespace Unpax.Exceptions {
	public class TarException : Exception {
		public TarException(int code)
			: base(GetMessage(code))
		{}

		private static string GetMessage(int code) {
			var msg = Resources.TarErrorMessages.ResourceManager.GetString($"_{code}");
			if (msg == null) msg = string.Format(Resources.TarErrorMessages.Else, code);
			return msg;
		}
	}
}

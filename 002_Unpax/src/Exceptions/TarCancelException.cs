/*
 * Exception thrown when extraction is cancelled; its message comes from the resources.
 */
using System;

namespace Unpax.Exceptions {
	public class TarCancelException : Exception {
		public TarCancelException()
			: base(Resources.TarErrorMessages.TarCancelException)
		{}
	}
}

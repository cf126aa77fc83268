/*
 * Wraps an exception caught during native extraction and puts a fixed prefix before its message.
 */
using System;

namespace Unpax.Exceptions {
	public class TarNativeException : Exception {
		public TarNativeException(Exception ex)
			: base("エラーが発生しました。" + ex?.Message, ex)
		{}
	}
}

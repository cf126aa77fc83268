/*
 * Ties an IDisposable's lifetime to a token: cancelling the token disposes the object.
 */
using System;
using System.Threading;

namespace Mivoto.Extensions
{
	static class DisposableRegistrationExtensions
	{
		public static void RegisterTo(this IDisposable self, CancellationToken ct)
		{
			ct.Register(() => self.Dispose());
		}
	}
}

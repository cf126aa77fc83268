/*
 * Suspends token refreshing until the returned IDisposable is disposed.
 */
using System;

namespace Mivoto.Interfaces
{
	public interface IControlRefreshToken
	{
		IDisposable SuspendRefreshTokenUntilDispose();
	}
}

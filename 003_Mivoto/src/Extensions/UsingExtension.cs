/*
 * Runs a function on a disposable and disposes the object once the result is ready, which in the
 * async form means after the awaited task completes.
 */
using System;
using System.Threading.Tasks;

namespace Mivoto.Extensions
{
	static class UsingExtension
	{
		internal static R Using<T, R>(this T it, Func<T, R> func) where T : IDisposable
		{
			using (it)
			{
				return func(it);
			}
		}

		internal async static Task<R> UsingAsync<T, R>(this T it, Func<T, Task<R>> func) where T : IDisposable
		{
			using (it)
			{
				return await func(it);
			}
		}
	}
}

/*
 * Lazily pulls at most count further items from a shared enumerator and leaves it positioned for
 * later calls.
 */
using System.Collections.Generic;

namespace Mivoto.Extensions
{
	static class EnumeratorExtension
	{
		internal static IEnumerable<T> Take<T>(this IEnumerator<T> enumerator, int count)
		{
			while (count >= 1 && enumerator.MoveNext())
			{
				yield return enumerator.Current;
				--count;
			}
		}
	}
}

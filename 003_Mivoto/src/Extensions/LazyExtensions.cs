/*
 * Re-types a Lazy<T> as a Lazy<R>; the wrapper is not thread-safe and reads the original's Value.
 */
using System;

namespace Mivoto.Extensions
{
    static class LazyExtensions
    {
        internal static Lazy<R> WrapAs<T, R>(this Lazy<T> it) where T : R
        {
            return new Lazy<R>(() => it.Value, false);
        }
    }
}

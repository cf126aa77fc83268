/*
 * Resubscribes to a failing observable without limit, and after each error blocks the notifying
 * thread for three seconds before retrying.
 */
using System;
using System.Reactive.Linq;
using System.Threading;

namespace Mivoto.Extensions
{
    static class RxConventionalExtensions
    {
        public static IObservable<T> AutoRetry<T>(this IObservable<T> self)
        {
            return self
                .Do(_ => { }, ex => { Thread.Sleep(TimeSpan.FromSeconds(3)); })
                .Retry();
        }
    }
}

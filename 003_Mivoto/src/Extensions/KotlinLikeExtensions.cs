/*
 * Runs an action on a value and returns the same value, for chaining.
 */
using System;

namespace Mivoto.Extensions
{
    public static class KotlinLikeExtensions
    {
        public static T Also<T>(this T it, Action<T> action)
        {
            action(it);
            return it;
        }
    }
}

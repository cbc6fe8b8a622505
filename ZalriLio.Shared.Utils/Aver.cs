/*
 * Assertion helpers: every condition check goes through True, which throws InvalidStateException
 * with the caller's message when the condition is false. ArgumentNotNull is the exception: it
 * throws ArgumentNullException naming the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriLio.Shared.Utils
{
    /// <summary>
    /// Checks of conditions the code relies on. Each check throws when its condition fails,
    /// carrying the caller's message.
    /// </summary>
    public static class Aver
    {
        public static void True(bool condition, string message)
        {
            if (!condition)
                throw new InvalidStateException(message);
        }

        public static void False(bool condition, string message)
        {
            True(!condition, message);
        }

        public static void NotNull(object value, string message)
        {
            True(value != null, message);
        }

        public static void Null(object value, string message)
        {
            True(value == null, message);
        }

        /// <summary>
        /// Compares through EqualityComparer&lt;T&gt;.Default, so IEquatable&lt;T&gt; or an
        /// overridden Equals decides; a two-argument call Aver.Equals(a, b) binds to object.Equals
        /// instead and throws nothing.
        /// </summary>
        public static void Equals<T>(T expected, T actual, string message)
        {
            True(EqualityComparer<T>.Default.Equals(expected, actual), message);
        }

        public static void NotEquals<T>(T notExpected, T actual, string message)
        {
            False(EqualityComparer<T>.Default.Equals(notExpected, actual), message);
        }

        /// <summary>
        /// Both bounds are inclusive: InRange(1, 10, 10, m) passes, while 11 throws.
        /// </summary>
        public static void InRange(int min, int max, int value, string message)
        {
            True(min <= value && value <= max, message);
        }

        /// <summary>
        /// A null sequence makes LINQ's Contains throw ArgumentNullException instead of
        /// InvalidStateException.
        /// </summary>
        public static void Contains<T>(IEnumerable<T> values, T value, string message)
        {
            True(values.Contains(value), message);
        }

        public static void ArgumentNotNull(object argument, string parameterName)
        {
            if (argument == null)
                throw new ArgumentNullException(parameterName);
        }
    }
}

/*
 * A pair that cannot be changed from outside, with equality and hash taken from both parts, so
 * equal pairs find the same dictionary entry.
 */
using System.Collections.Generic;

namespace ZalriLio.Shared.Utils.Collections
{
    /// <summary>
    /// Two values compared by value, so a pair can be a dictionary key.
    /// </summary>
    public sealed class Pair<L, R>
    {
        public Pair(L left, R right)
        {
            Left = left;
            Right = right;
        }

        public L Left { get; private set; }

        public R Right { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Pair<L, R>;
            return other != null
                   && EqualityComparer<L>.Default.Equals(Left, other.Left)
                   && EqualityComparer<R>.Default.Equals(Right, other.Right);
        }

        public override int GetHashCode()
        {
            // With hashes 2 and 3 the result is 2*31+3 = 65; a null part hashes to 0, and overflow
            // wraps unless overflow checking is turned on.
            return EqualityComparer<L>.Default.GetHashCode(Left) * 31 + EqualityComparer<R>.Default.GetHashCode(Right);
        }
    }
}

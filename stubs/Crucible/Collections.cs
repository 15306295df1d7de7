// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.Collections.Pair, a pair with value equality.
using System.Collections;
using System.Collections.Generic;

namespace Crucible.Collections
{
    /// <summary>Two values, compared by value.</summary>
    public class Pair<A, B>
    {
        public A First { get; set; }
        public B Second { get; set; }

        public Pair(A first, B second)
        {
            First = first;
            Second = second;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Pair<A, B>;
            return other != null
                && EqualityComparer<A>.Default.Equals(First, other.First)
                && EqualityComparer<B>.Default.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            int a = First == null ? 0 : EqualityComparer<A>.Default.GetHashCode(First);
            int b = Second == null ? 0 : EqualityComparer<B>.Default.GetHashCode(Second);
            return unchecked(a * 31 + b);
        }

        public override string ToString()
        {
            return "(" + First + ", " + Second + ")";
        }
    }

    /// <summary>Two values of one type; also enumerates them (First, then Second).</summary>
    public class Pair<T> : Pair<T, T>, IEnumerable<T>
    {
        public Pair(T first, T second)
            : base(first, second)
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return First;
            yield return Second;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

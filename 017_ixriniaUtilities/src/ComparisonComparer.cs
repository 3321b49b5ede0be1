/*
 * Adapts a Comparison<T> delegate to both the generic and the non-generic comparer interfaces; the
 * object overload casts both arguments to T before calling the delegate.
 */
using System.Collections;
using System.Collections.Generic;

namespace ixrinia.Utilities
{
    public class ComparisonComparer<T> : IComparer<T>, IComparer
    {
        private readonly System.Comparison<T> _comparison;

        public ComparisonComparer(System.Comparison<T> comparison)
        {
            _comparison = comparison;
        }

        public int Compare(T x, T y)
        {
            return _comparison(x, y);
        }

        public int Compare(object o1, object o2)
        {
            return _comparison((T)o1, (T)o2);
        }
    }
}

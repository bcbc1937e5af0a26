using System;
using System.Collections;
using System.Collections.Generic;

namespace TickLogic
{
    // A dependency-free implementation of IComparer<T> which uses a supplied System.Comparison<T> delegate
    // to perform the actual comparing. Does not heap-allocate during the comparison.
    public sealed class ComparisonDelegator<T> : IComparer<T>
    {
        /// <summary>
        /// Set once and never null, so Compare needs no null check.
        /// </summary>
        private readonly Comparison<T> _comparison;

        public ComparisonDelegator(Comparison<T> comparison)
        {
            if (comparison == null)
            {
                throw new ArgumentNullException("comparison");
            }

            _comparison = comparison;
        }

        public int Compare(T x, T y)
        {
            return _comparison(x, y);
        }
    }
}

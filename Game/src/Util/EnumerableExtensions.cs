/*
 * Provides a MaxBy extension that scans a sequence once and returns the element whose selector key
 * compares greatest.
 */
using System;
using System.Collections.Generic;

namespace Game.Util
{
    static class EnumerableExtensions
    {
        /// <summary>
        /// An empty source returns default(T). On equal keys the earliest element is kept, because
        /// a later one only replaces it when its key compares strictly greater. The selector runs
        /// exactly once per element.
        /// </summary>
        public static T MaxBy<T, U>(this IEnumerable<T> source, Func<T, U> selector)
                               where U : IComparable<U>
        {
            bool first = true;
            T maxObj = default(T);
            U maxKey = default(U);
            foreach (T item in source)
            {
                if (first)
                {
                    maxObj = item;
                    maxKey = selector(item);
                    first = false;
                }
                else
                {
                    U currentKey = selector(item);
                    if (currentKey.CompareTo(maxKey) > 0)
                    {
                        maxObj = item;
                        maxKey = currentKey;
                    }
                }
            }
            return maxObj;
        }
    }
}

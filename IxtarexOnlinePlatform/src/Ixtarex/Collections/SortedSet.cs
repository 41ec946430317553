using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Collections
{
    /// <summary>
    /// A set kept in the order of its items' comparer (their IComparable order by default). Items
    /// that compare equal are both kept, in the order they were added, unlike
    /// System.Collections.Generic.SortedSet which keeps only the first.
    /// </summary>
    public class SortedSet<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        readonly IComparer<T> comparer;

        public SortedSet() : this(null)
        {
        }

        public SortedSet(IComparer<T> comparer)
        {
            this.comparer = comparer ?? Comparer<T>.Default;
        }

        public int Count => items.Count;

        public void Add(T item)
        {
            // After the last item that is not greater, so equal items keep their arrival order.
            int low = 0, high = items.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (comparer.Compare(items[mid], item) <= 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            items.Insert(low, item);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

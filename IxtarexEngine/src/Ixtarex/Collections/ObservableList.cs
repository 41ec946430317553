/*
 * Wraps a List<T> so every change goes through Insert or RemoveAt, the only members that raise
 * ItemAdded and ItemRemoved with the item and its index; Add, Remove, Clear and the indexer setter
 * all call them.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Collections
{
	public class IndexedListItemArgs<T>
	{
		public T Item { get; private set; }

		public int Index { get; private set; }

		public IndexedListItemArgs(T item, int index)
		{
			Item = item;
			Index = index;
		}
	}

	public delegate void IndexedListItemDelegate<T>(IndexedListItemArgs<T> e);

	/// <summary>
	/// A list that raises ItemAdded after an item is added and ItemRemoved after one is removed
	/// (Clear raises ItemRemoved for each item, last first).
	/// </summary>
	public class ObservableList<T> : IList<T>, IReadOnlyList<T>
	{
		private readonly List<T> items = new List<T>();

		public event IndexedListItemDelegate<T> ItemAdded;

		public event IndexedListItemDelegate<T> ItemRemoved;

		public T this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				// Setting an index raises ItemRemoved and then ItemAdded for that same index, even
				// when the new value equals the old one.
				RemoveAt(index);
				Insert(index, value);
			}
		}

		public int Count => items.Count;

		public bool IsReadOnly => false;

		public void Add(T item)
		{
			// Appending inserts at Count, so ItemAdded reports the new last index, e.g. 3 when the
			// list held three items.
			Insert(items.Count, item);
		}

		public void Insert(int index, T item)
		{
			items.Insert(index, item);
			ItemAdded?.Invoke(new IndexedListItemArgs<T>(item, index));
		}

		public bool Remove(T item)
		{
			int index = items.IndexOf(item);
			if (index < 0)
			{
				return false;
			}
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			// The item is read before removal so the event can report it; an out-of-range index
			// throws here, before any event is raised.
			T item = items[index];
			items.RemoveAt(index);
			ItemRemoved?.Invoke(new IndexedListItemArgs<T>(item, index));
		}

		public void Clear()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				RemoveAt(i);
			}
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Data.List
{
    /// <summary>
    /// A list of data items for a list view; adding or removing an item raises DataAdded or
    /// DataRemoved with its index.
    /// </summary>
    public class DataListSource<T> : IDataListSource<T>, IEnumerable<T>
    {
        List<T> items = new List<T>();

        public event EventHandler<ListDataEventArgs> DataAdded;
        public event EventHandler<ListDataEventArgs> DataRemoved;

        public DataListSource()
        {
        }

        public DataListSource(IEnumerable<T> entries)
        {
            if (entries != null)
                items.AddRange(entries);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T ElementAt(int index)
        {
            return items[index];
        }

        object IDataListSource.ElementAt(int index)
        {
            return items[index];
        }

        /// <summary>
        /// The index of the item, -1 when it is not in the list.
        /// </summary>
        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void Add(T item)
        {
            items.Add(item);
            DataAdded?.Invoke(this, new ListDataEventArgs(items.Count - 1));
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
                return false;

            items.RemoveAt(index);
            DataRemoved?.Invoke(this, new ListDataEventArgs(index));
            return true;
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

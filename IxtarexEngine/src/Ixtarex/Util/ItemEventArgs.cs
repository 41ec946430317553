/*
 * Event arguments holding a single item, plus a sender-taking handler delegate for them.
 */
using System;

namespace Ixtarex.Util
{
	public class ItemEventArgs<T> : EventArgs
	{
		public T Item { get; private set; }

		public ItemEventArgs(T item)
		{
			Item = item;
		}
	}

	public delegate void ItemEventHandler<T>(object sender, ItemEventArgs<T> e);
}

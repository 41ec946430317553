using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A list of game objects that tells its observers (IGameObjectCollectionObserver) before and
	/// after each insertion and removal.
	/// </summary>
	public class ObservableGameObjectCollection : Collection<GameObject>
	{
		private readonly List<IGameObjectCollectionObserver> observers = new List<IGameObjectCollectionObserver>();

		public void AddObserver(IGameObjectCollectionObserver observer)
		{
			observers.Add(observer);
		}

		public void RemoveObserver(IGameObjectCollectionObserver observer)
		{
			observers.Remove(observer);
		}

		protected override void InsertItem(int index, GameObject item)
		{
			observers.ForEach(x => x.OnBeforeItemAdded(this, item, index));
			base.InsertItem(index, item);
			observers.ForEach(x => x.OnItemAdded(this, item, index));
		}

		protected override void RemoveItem(int index)
		{
			GameObject item = this[index];
			observers.ForEach(x => x.OnBeforeItemRemoved(this, item, index));
			base.RemoveItem(index);
			observers.ForEach(x => x.OnItemRemoved(this, item, index));
		}

		protected override void SetItem(int index, GameObject item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			while (Count > 0)
			{
				RemoveItem(Count - 1);
			}
		}
	}
}

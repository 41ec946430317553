using Ixtarex.Collections;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A component added to or removed from an indexed list, with its index.
	/// </summary>
	public class IndexedComponentListItemArgs : IndexedListItemArgs<Component>
	{
		public IndexedComponentListItemArgs(Component item, int index) : base(item, index)
		{
		}
	}

	/// <summary>
	/// A game object added to or removed from an indexed list, with its index.
	/// </summary>
	public class IndexedGameObjectListItemArgs : IndexedListItemArgs<GameObject>
	{
		public IndexedGameObjectListItemArgs(GameObject item, int index) : base(item, index)
		{
		}
	}
}

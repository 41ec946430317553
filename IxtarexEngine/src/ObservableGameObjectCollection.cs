using System.Collections.ObjectModel;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A list of game objects, as IGameObjectCollectionObserver names it in its notifications.
	/// </summary>
	public class ObservableGameObjectCollection : Collection<GameObject>
	{
	}
}

/*
 * Observer of an ObservableGameObjectCollection, told before and after items are added or removed,
 * with the sender, the item and its index.
 */
namespace Ixtarex.Engine
{
    public interface IGameObjectCollectionObserver
    {
        void OnItemAdded(ObservableGameObjectCollection sender, GameObject item, int index);
        void OnItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index);
        /// <summary>
        /// The before-hooks share the same signature as the after-hooks.
        /// </summary>
        void OnBeforeItemAdded(ObservableGameObjectCollection sender, GameObject item, int index);
        void OnBeforeItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index);
    }
}

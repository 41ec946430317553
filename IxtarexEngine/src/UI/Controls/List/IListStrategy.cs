/*
 * Layout strategy for a scrolling list. It is handed an items holder and list settings, places
 * items at the front or back by index, and moves content while reporting the new first main item
 * index. It also answers beginning, end, bounds and add-or-remove questions and computes nearest,
 * throw and target positions. The item event delegates declared beside it all share an object
 * sender and ListViewItemEventArgs.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls.List
{
    public delegate void ItemCreatedDelegate(object sender, ListViewItemEventArgs e);
    public delegate void ItemDisposedDelegate(object sender, ListViewItemEventArgs e);
    public delegate void ItemDataDelegate(object sender, ListViewItemEventArgs e);
    public delegate void ItemHoldDelegate(object sender, ListViewItemEventArgs e);
    public delegate void ItemSelectDelegate(object sender, ListViewItemEventArgs e);
    public delegate void ItemDeselectDelegate(object sender, ListViewItemEventArgs e);
    public delegate void ItemTapDelegate(object sender, ListViewItemEventArgs e);

    public interface IListStrategy
    {
        void SetItemsHolder(DisplayObjectContainer list);
        void SetListSetting(ListSettings setting);

        void SetItemCount(int count);
        void PlaceItemFront(DisplayObject item, int index);
        void PlaceItemBack(DisplayObject item, int index);
        /// <summary>
        /// The updated first main item index comes back through newFirstMainItemIndex, not a return
        /// value.
        /// </summary>
        void Move(Vector2 deltaPos, int firstVisibleItemIndex, int firstMainItemIndex, bool applyElasticDistance, out int newFirstMainItemIndex);
        bool AtBeginning(int firstVisibleItemIndex);
        /// <summary>
        /// Along with its bool, AtEnd outputs x and y offsets.
        /// </summary>
        bool AtEnd(int firstVisibleItemIndex, out float offsetX, out float offsetY);

        bool CanAddItemsToFront();
        bool CanAddItemsToBack();
        bool CanRemoveItemsFromFront();
        bool CanRemoveItemsFromBack();
        bool OutOfBoundsAtFront();
        bool OutOfBoundsAtBack();

        /// <summary>
        /// Returns a distance from item to the item view area (where the list child items are placed).
        /// We use this method to check item visibility (bounds).
        /// </summary>
        float GetItemDistance(DisplayObject item);

        Vector2 GetValueToValuePos(int endIndex);
        Vector2 GetNearestPos();
        /// <summary>
        /// Returns a position for a throw by delta and outputs an updates count.
        /// </summary>
        Vector2 GetThrowPos(Vector2 delta, out int updates);
        ScrollDirections GetScrollDirections();

    }
}

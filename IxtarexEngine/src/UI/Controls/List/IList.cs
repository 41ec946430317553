/*
 * Event surface of a list control: item count set, item creation and disposal, item data, and
 * hold, select, deselect and tap interactions.
 */
namespace Ixtarex.Engine.UI.Controls.List
{
    public interface IList
    {
        event System.EventHandler ItemCountSet;
        event ItemCreatedDelegate ItemCreated;
        event ItemDisposedDelegate ItemDisposed;
        event ItemDataDelegate ItemData;
        event ItemHoldDelegate ItemHold;
        event ItemSelectDelegate ItemSelect;
        event ItemDeselectDelegate ItemDeselect;
        event ItemTapDelegate ItemTap;
    }
}

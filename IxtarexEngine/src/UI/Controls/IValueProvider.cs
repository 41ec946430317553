/*
 * A settable untyped value with an ID string and a ValueChange event.
 */
namespace Ixtarex.Engine.UI.Controls
{
    public interface IValueProvider
    {
        string ValueID { get; set; }
        object Value { get; set; }

        event ValueChangeDelegate ValueChange;
    }
}

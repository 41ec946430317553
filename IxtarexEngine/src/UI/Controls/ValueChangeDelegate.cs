/*
 * Value change handlers, in untyped and generic forms, each taking a sender and event args.
 */
namespace Ixtarex.Engine.UI.Controls
{
    public delegate void ValueChangeDelegate(object sender, ValueChangeEventArgs e);
    public delegate void ValueChangeDelegate<T>(object sender, ValueChangeEventArgs<T> e);
}

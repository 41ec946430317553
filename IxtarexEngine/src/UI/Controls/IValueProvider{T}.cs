/*
 * Typed IValueProvider whose Value hides the untyped one, plus SetInitValue.
 */
namespace Ixtarex.Engine.UI.Controls
{
    public interface IValueProvider<T> : IValueProvider
    {
        new T Value { get; set; }
        void SetInitValue(T value);
    }
}

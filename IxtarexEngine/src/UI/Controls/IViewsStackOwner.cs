/*
 * An owner exposing a ViewsStack of DisplayObjectContainer-derived views.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    public interface IViewsStackOwner<T> where T : DisplayObjectContainer
    {
        ViewsStack<T> ViewsStack { get; }
    }
}

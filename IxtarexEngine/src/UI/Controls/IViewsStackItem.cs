/*
 * Callbacks for an item held in a ViewsStack of display containers: push, pop, focus in and out,
 * and being added to or removed from the stack. It also carries flags that decide disposal on
 * removal and single-instance placement.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    public interface IViewsStackItem<T> where T : DisplayObjectContainer
    {
        bool DisposeOnRemove { get; }
        bool SingleInstance { get; }
        bool SingleInstanceOnTop { get; }

        void OnPush(ViewsStackActionArgs<T> actionArgs, params object[] args);
        void OnFocusIn(ViewsStackActionArgs<T> actionArgs);
        void OnFocusOut(ViewsStackActionArgs<T> actionArgs);
        void OnPop(ViewsStackActionArgs<T> actionArgs);
        void OnAddedToStack(ViewsStackActionArgs<T> actionArgs);
        void OnRemovedFromStack(ViewsStackActionArgs<T> actionArgs);
    }
}

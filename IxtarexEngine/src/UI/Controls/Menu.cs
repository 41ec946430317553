using System.ComponentModel;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// A screen of a MenuStack. It is disposed when it leaves the stack, may be in the stack more
    /// than once, but is not pushed again over itself.
    /// </summary>
    public class Menu : ContainerControl, IViewsStackItem<Menu>
    {
        [Browsable(false)]
        public virtual bool DisposeOnRemove => true;

        [Browsable(false)]
        public virtual bool SingleInstance => false;

        [Browsable(false)]
        public virtual bool SingleInstanceOnTop => true;

        public virtual void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
        {
        }

        public virtual void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
        }

        public virtual void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs)
        {
        }

        public virtual void OnPop(ViewsStackActionArgs<Menu> actionArgs)
        {
        }

        public virtual void OnAddedToStack(ViewsStackActionArgs<Menu> actionArgs)
        {
        }

        public virtual void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
        }
    }

    /// <summary>
    /// The stack of menus of a UI root. Besides Change, StackChanged tells menu listeners of each
    /// push and pop.
    /// </summary>
    public class MenuStack : ViewsStack<Menu>
    {
        public event MenuStackEventHandler StackChanged;

        public Menu GetMenuByType(System.Type type)
        {
            return GetViewByType(type);
        }

        public T GetMenuByType<T>() where T : Menu
        {
            return GetViewByType(typeof(T)) as T;
        }

        protected override void OnChange(Menu view, ViewsStackActionArgs<Menu>.ActionType action)
        {
            base.OnChange(view, action);
            MenuEvent menuEvent = action == ViewsStackActionArgs<Menu>.ActionType.Pop || action == ViewsStackActionArgs<Menu>.ActionType.Remove ? MenuEvent.Pop : MenuEvent.Push;
            StackChanged?.Invoke(this, new MenuEventArgs(menuEvent, view));
        }
    }
}

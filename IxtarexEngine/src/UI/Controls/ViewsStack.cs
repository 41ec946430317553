using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// A stack of views shown in DefaultContainer, the top one in front. A view created by Push
    /// or Unshift is built from its type (from its .ui file when it has one); views that are
    /// IViewsStackItem hear of each step, and Change is raised after every one.
    /// </summary>
    public class ViewsStack<T> where T : DisplayObjectContainer
    {
        List<T> views = new List<T>();

        public DisplayObjectContainer DefaultContainer { get; set; }

        public event EventHandler<ViewsStackActionArgs<T>> Change;

        public int Count
        {
            get { return views.Count; }
        }

        /// <summary>
        /// The view in front, or null.
        /// </summary>
        public T Top
        {
            get { return views.Count > 0 ? views[views.Count - 1] : null; }
        }

        public IEnumerable<T> Views
        {
            get { return views; }
        }

        /// <summary>
        /// Puts a new view of the type on top, the previous top losing the focus. A single-instance
        /// view already in the stack is removed first; one that may only be once on top is not
        /// pushed again and the top is returned.
        /// </summary>
        public T Push(Type type, params object[] args)
        {
            T top = Top;
            if (top != null && top.GetType() == type && (top as IViewsStackItem<T>)?.SingleInstanceOnTop == true)
                return top;

            T view = CreateView(type);
            if ((view as IViewsStackItem<T>)?.SingleInstance == true)
            {
                Remove(type);
                top = Top;
            }

            if (top != null)
                Item(top)?.OnFocusOut(new ViewsStackActionArgs<T>(this, top, ViewsStackActionArgs<T>.ActionType.FocusOut));

            views.Add(view);
            DefaultContainer?.AddChild(view);
            Added(view, ViewsStackActionArgs<T>.ActionType.Push, args);
            Item(view)?.OnFocusIn(new ViewsStackActionArgs<T>(this, view, ViewsStackActionArgs<T>.ActionType.FocusIn));
            OnChange(view, ViewsStackActionArgs<T>.ActionType.Push);
            return view;
        }

        /// <summary>
        /// Puts a new view of the type at the bottom, behind the others; it gets no focus.
        /// </summary>
        public T Unshift(Type type, params object[] args)
        {
            T view = CreateView(type);
            views.Insert(0, view);
            DefaultContainer?.AddChildAt(view, 0);
            Added(view, ViewsStackActionArgs<T>.ActionType.Unshift, args);
            OnChange(view, ViewsStackActionArgs<T>.ActionType.Unshift);
            return view;
        }

        /// <summary>
        /// Takes the top view off; the next one gets the focus. Null on an empty stack.
        /// </summary>
        public T Pop()
        {
            T view = Top;
            if (view == null)
                return null;

            Item(view)?.OnFocusOut(new ViewsStackActionArgs<T>(this, view, ViewsStackActionArgs<T>.ActionType.FocusOut));
            Item(view)?.OnPop(new ViewsStackActionArgs<T>(this, view, ViewsStackActionArgs<T>.ActionType.Pop));
            Take(view, ViewsStackActionArgs<T>.ActionType.Pop);

            T top = Top;
            if (top != null)
                Item(top)?.OnFocusIn(new ViewsStackActionArgs<T>(this, top, ViewsStackActionArgs<T>.ActionType.FocusIn));

            OnChange(view, ViewsStackActionArgs<T>.ActionType.Pop);
            return view;
        }

        public void PopAll()
        {
            while (Count > 0)
                Pop();
        }

        /// <summary>
        /// Pops until a view of the type is on top (everything when there is none).
        /// </summary>
        public void PopAllAbove(Type type)
        {
            while (Count > 0 && Top.GetType() != type)
                Pop();
        }

        /// <summary>
        /// Shows a view of the type on top: the views above one already in the stack are popped,
        /// otherwise the top view is replaced by a new one.
        /// </summary>
        public T Switch(Type type, params object[] args)
        {
            if (Contains(type))
            {
                PopAllAbove(type);
                return Top;
            }

            Pop();
            return Push(type, args);
        }

        /// <summary>
        /// Takes a view out wherever it is; removing the top one is a Pop.
        /// </summary>
        public void Remove(T view)
        {
            if (view == Top)
            {
                Pop();
                return;
            }
            if (!views.Contains(view))
                return;

            Item(view)?.OnPop(new ViewsStackActionArgs<T>(this, view, ViewsStackActionArgs<T>.ActionType.Remove));
            Take(view, ViewsStackActionArgs<T>.ActionType.Remove);
            OnChange(view, ViewsStackActionArgs<T>.ActionType.Remove);
        }

        public void Remove(Type type)
        {
            foreach (T view in views.Where(v => v.GetType() == type).ToList())
                Remove(view);
        }

        public bool Contains(Type type)
        {
            return IndexOf(type) >= 0;
        }

        /// <summary>
        /// The position from the bottom of the first view of the type, or -1.
        /// </summary>
        public int IndexOf(Type type)
        {
            return views.FindIndex(v => v.GetType() == type);
        }

        public T GetViewByType(Type type)
        {
            return views.FirstOrDefault(v => v.GetType() == type);
        }

        protected virtual T CreateView(Type type)
        {
            return (T)DisplayObject.Create(type);
        }

        static IViewsStackItem<T> Item(T view)
        {
            return view as IViewsStackItem<T>;
        }

        void Added(T view, ViewsStackActionArgs<T>.ActionType action, object[] args)
        {
            Item(view)?.OnAddedToStack(new ViewsStackActionArgs<T>(this, view, action));
            Item(view)?.OnPush(new ViewsStackActionArgs<T>(this, view, action), args);
        }

        void Take(T view, ViewsStackActionArgs<T>.ActionType action)
        {
            views.Remove(view);
            view.Parent?.RemoveChild(view);
            Item(view)?.OnRemovedFromStack(new ViewsStackActionArgs<T>(this, view, action));
            if (Item(view)?.DisposeOnRemove == true)
                view.Dispose();
        }

        protected virtual void OnChange(T view, ViewsStackActionArgs<T>.ActionType action)
        {
            Change?.Invoke(this, new ViewsStackActionArgs<T>(this, view, action));
        }
    }

    public class ViewsStackActionArgs<T> : EventArgs where T : DisplayObjectContainer
    {
        public enum ActionType
        {
            Push,
            Unshift,
            Pop,
            Remove,
            FocusIn,
            FocusOut
        }

        public ViewsStackActionArgs(ViewsStack<T> stack, T target, ActionType action)
        {
            Stack = stack;
            Target = target;
            Action = action;
        }

        public ViewsStack<T> Stack { get; private set; }

        /// <summary>
        /// The view the action is about.
        /// </summary>
        public T Target { get; private set; }

        public ActionType Action { get; private set; }
    }

    public static class ViewsStackExtensions
    {
        /// <summary>
        /// The views stack of the nearest owner up the display list, or null.
        /// </summary>
        public static ViewsStack<T> GetViewsStack<T>(this DisplayObject obj) where T : DisplayObjectContainer
        {
            for (DisplayObject o = obj; o != null; o = o.Parent)
            {
                if (o is IViewsStackOwner<T> owner)
                    return owner.ViewsStack;
            }
            return null;
        }

        /// <summary>
        /// The menu stack of the nearest owner up the display list, or null.
        /// </summary>
        public static MenuStack GetMenusStack(this DisplayObject obj)
        {
            for (DisplayObject o = obj; o != null; o = o.Parent)
            {
                if (o is IMenusStackOwner owner)
                    return owner.MenuStack;
            }
            return null;
        }
    }
}

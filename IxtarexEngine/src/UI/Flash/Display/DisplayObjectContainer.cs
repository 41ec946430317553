using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Templates;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// A display object holding an ordered list of children; the last child is drawn last and hit
    /// first.
    /// </summary>
    public abstract class DisplayObjectContainer : InteractiveObject
    {
        List<DisplayObject> children = new List<DisplayObject>();

        public event DisplayListEventHandler ChildAdded;
        public event DisplayListEventHandler ChildRemoved;

        /// <summary>
        /// When false, a hit on any child reports this container instead.
        /// </summary>
        [Category("Input")]
        public bool MouseChildren { get; set; } = true;

        [Browsable(false)]
        public DisplayObject[] Children
        {
            get { return children.ToArray(); }
        }

        [Browsable(false)]
        public int NumChildren
        {
            get { return children.Count; }
        }

        public DisplayObject AddChild(DisplayObject child)
        {
            return AddChildAt(child, children.Count);
        }

        /// <summary>
        /// A child that already has a parent is taken out of it first.
        /// </summary>
        public DisplayObject AddChildAt(DisplayObject child, int index)
        {
            if (child.Parent != null)
                child.Parent.RemoveChild(child);

            if (index > children.Count)
                index = children.Count;

            children.Insert(index, child);
            UpdateIndices(index);

            child.Parent = this;
            child.Stage = Stage;
            InvalidateCache();

            ChildAdded?.Invoke(this, new DisplayListEventArgs(child));

            return child;
        }

        public DisplayObject RemoveChild(DisplayObject child)
        {
            int index = children.IndexOf(child);
            if (index < 0)
                return null;

            return RemoveChildAt(index);
        }

        public DisplayObject RemoveChildAt(int index)
        {
            DisplayObject child = children[index];
            children.RemoveAt(index);
            UpdateIndices(index);

            child.cachedIndex = -1;
            child.Stage = null;
            child.Parent = null;
            InvalidateCache();

            ChildRemoved?.Invoke(this, new DisplayListEventArgs(child));

            return child;
        }

        public void RemoveAllChildren()
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                RemoveChildAt(i);
            }
        }

        public DisplayObject GetChildAt(int index)
        {
            return children[index];
        }

        public int GetChildIndex(DisplayObject child)
        {
            return children.IndexOf(child);
        }

        /// <summary>
        /// The first direct child with that name, or null.
        /// </summary>
        public DisplayObject GetChildByName(string name)
        {
            foreach (DisplayObject child in children)
            {
                if (child.Name == name)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// True for this container and for any object below it.
        /// </summary>
        public bool Contains(DisplayObject child)
        {
            while (child != null)
            {
                if (child == this)
                    return true;
                child = child.Parent;
            }
            return false;
        }

        public void SortChildren(IComparer<DisplayObject> comparer)
        {
            // List.Sort is not stable; equal children may swap places.
            children.Sort(comparer);
            UpdateIndices(0);
            InvalidateCache();
        }

        /// <summary>
        /// Every object below this container of type T, depth first, parents before children.
        /// </summary>
        public IEnumerable<T> EnumerateAllChildren<T>() where T : DisplayObject
        {
            foreach (DisplayObject child in Children)
            {
                if (child is T)
                    yield return (T)child;

                DisplayObjectContainer container = child as DisplayObjectContainer;
                if (container != null)
                {
                    foreach (T sub in container.EnumerateAllChildren<T>())
                        yield return sub;
                }
            }
        }

        /// <summary>
        /// Detaches this object and everything below it from the templates they were built from.
        /// </summary>
        public void UnbindTemplate()
        {
            ((ITemplatable)this).Template = null;
            foreach (DisplayObject child in children)
            {
                DisplayObjectContainer container = child as DisplayObjectContainer;
                if (container != null)
                    container.UnbindTemplate();
                else
                    ((ITemplatable)child).Template = null;
            }
        }

        void UpdateIndices(int from)
        {
            for (int i = from; i < children.Count; i++)
            {
                children[i].cachedIndex = i;
            }
        }

        internal override void SetStage(Stage value)
        {
            base.SetStage(value);

            foreach (DisplayObject child in children)
            {
                child.Stage = value;
            }
        }

        /// <summary>
        /// Children are tried from the top of the list down; hidden objects, masks and children
        /// that take no touches are skipped. The world matrix of each child is brought up to date
        /// before its plane is hit.
        /// </summary>
        internal override DisplayObject GetTopMost(Matrix matrix, Line3 ray, SelectionFlags selectionFlags)
        {
            if (!Visible)
                return null;

            if (HitRect.IsValid || (hitShape != null && hitShape.LocalBounds.IsValid))
                return base.GetTopMost(matrix, ray, selectionFlags);

            for (int i = children.Count - 1; i >= 0; i--)
            {
                DisplayObject child = children[i];

                if (!child.Visible)
                    continue;

                if (child.IsMask && (selectionFlags & SelectionFlags.Mask) == 0)
                    continue;

                // As in Flash, a container that is not mouse-enabled is no target itself, but its
                // children still take touches (unless it keeps them, MouseChildren false).
                InteractiveObject interactive = child as InteractiveObject;
                bool disabled = interactive != null && !interactive.MouseEnabled && (selectionFlags & SelectionFlags.IncludeDisabled) == 0;
                if (disabled && !(child is DisplayObjectContainer))
                    continue;

                child.GetAbsoluteMatrixCache();

                DisplayObject hit = child.GetTopMost(matrix, ray, selectionFlags);
                if (hit != null && !(disabled && hit == child))
                    return MouseChildren ? hit : this;
            }

            GetAbsoluteMatrixCache();
            return base.GetTopMost(matrix, ray, selectionFlags);
        }

        internal override bool CanHandleTouchEvents()
        {
            return MouseEnabled;
        }

        /// <summary>
        /// Children are displayed in list order. A masked child is queued between the mask's
        /// submission and the mask's release, so the engine draws it through the mask.
        /// </summary>
        internal override void DoDisplay(DisplayParams displayParams)
        {
            foreach (DisplayObject child in children)
            {
                if (!child.Visible || child.IsMask)
                    continue;

                DisplayObject mask = child.Mask;
                if (mask != null && displayParams.displayCallbackList != null)
                {
                    DisplayParams maskParams = displayParams;
                    maskParams.displayMode = DisplayMode.BeginSubmitMask;
                    displayParams.displayCallbackList.Add(new DisplayCallback(this, maskParams));

                    mask.GetAbsoluteMatrixCache();
                    maskParams.matrix = mask.Parent != null ? mask.Parent.GetAbsoluteMatrix() : Matrix.Identity;
                    maskParams.displayMode = DisplayMode.Normal;
                    displayParams.displayCallbackList.Add(new DisplayCallback(mask, DisplayObjectMatrix(mask, maskParams)));

                    maskParams.displayMode = DisplayMode.EndSubmitMask;
                    displayParams.displayCallbackList.Add(new DisplayCallback(this, maskParams));

                    child.GetAbsoluteMatrixCache();
                    DisplayParams childParams = DisplayObjectMatrix(child, displayParams);
                    displayParams.displayCallbackList.Add(new DisplayCallback(child, childParams));

                    maskParams.displayMode = DisplayMode.DisableMask;
                    displayParams.displayCallbackList.Add(new DisplayCallback(this, maskParams));
                }
                else
                {
                    child.Display(displayParams);
                }
            }

            DoHitShape(displayParams);
        }

        /// <summary>
        /// The parameters to render the object itself later: its world matrix and colour.
        /// </summary>
        static DisplayParams DisplayObjectMatrix(DisplayObject obj, DisplayParams parentParams)
        {
            DisplayParams p = parentParams;
            p.matrix = obj.Matrix * parentParams.matrix;
            p.colorTransform = obj.ColorTransform * parentParams.colorTransform;
            p.displayMode = DisplayMode.Normal;
            return p;
        }

        internal override bool PreRender()
        {
            bool ok = true;
            foreach (DisplayObject child in children)
            {
                if (!child.PreRender())
                    ok = false;
            }
            return ok;
        }

        /// <summary>
        /// The union of the children's bounds, in this object's space.
        /// </summary>
        public override Rectangle UpdateLocalBounds()
        {
            Rectangle bounds = Rectangle.Invalid;
            foreach (DisplayObject child in children)
            {
                Rectangle childBounds = child.WorldBounds;
                if (childBounds.IsValid)
                    bounds.Expand(childBounds);
            }
            return bounds.IsValid ? bounds : new Rectangle();
        }

        public override void Dispose()
        {
            foreach (DisplayObject child in Children)
            {
                child.Dispose();
            }
            base.Dispose();
        }
    }
}

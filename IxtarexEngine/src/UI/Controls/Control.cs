using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Base of the UI controls: a movie clip that places itself by its anchors (like BaseSprite),
    /// keeps named managed sprites (children such as BackgroundSprite, set in code or read from
    /// a .ui layout), and provides a value through IValueProvider.
    /// </summary>
    public class Control : MovieClip, IValueProvider
    {
        [Category("Layout")]
        public HorizontalAnchor HAnchor { get; set; }

        [Category("Layout")]
        public VerticalAnchor VAnchor { get; set; }

        [Category("Layout")]
        public float HPadding { get; set; }

        [Category("Layout")]
        public float VPadding { get; set; }

        [Category("Layout")]
        public Rectangle AnchorBounds { get; set; } = Rectangle.Invalid;

        [Browsable(false)]
        [TemplateIgnore(true)]
        public AnchorReference AnchorReference { get; set; }

        public Control()
        {
            ChildAdded += OnChildAdded;
            ChildRemoved += OnChildRemoved;
            AddedToStage += OnAddedToStage;
        }

        #region Managed sprites

        /// <summary>
        /// The names of the children that this control manages as its sprites.
        /// </summary>
        protected virtual IEnumerable<string> GetManagedSpritesNames()
        {
            return new[] { "BackgroundSprite" };
        }

        [Category("Sprites")]
        [TemplateIgnore(true)]
        public DisplayObject BackgroundSprite
        {
            get => GetSprite("BackgroundSprite");
            set => SetSprite(value, "BackgroundSprite");
        }

        public DisplayObject GetSprite(string spriteName)
        {
            return GetChildByName(spriteName);
        }

        /// <summary>
        /// Replaces the child of that name; the background goes below every other child.
        /// </summary>
        public void SetSprite(DisplayObject sprite, string spriteName)
        {
            DisplayObject old = GetSprite(spriteName);
            if (old == sprite)
                return;

            if (old != null)
                RemoveChild(old);

            if (sprite != null)
            {
                sprite.Name = spriteName;
                if (spriteName == "BackgroundSprite")
                    AddChildAt(sprite, 0);
                else
                    AddChild(sprite);
            }
        }

        protected virtual void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
        {
        }

        protected virtual void OnManagedSpriteRemoved(DisplayObject sprite, string spriteName)
        {
        }

        void OnChildAdded(DisplayObjectContainer sender, DisplayListEventArgs e)
        {
            if (GetManagedSpritesNames().Contains(e.Child.Name))
                OnManagedSpriteAdded(e.Child, e.Child.Name);
        }

        void OnChildRemoved(DisplayObjectContainer sender, DisplayListEventArgs e)
        {
            if (GetManagedSpritesNames().Contains(e.Child.Name))
                OnManagedSpriteRemoved(e.Child, e.Child.Name);
        }

        #endregion

        #region Layout

        void OnAddedToStage(object sender, EventArgs e)
        {
            TryUpdateLayout();
        }

        public void SetAnchors(VerticalAnchor vAnchor, float vPadding, HorizontalAnchor hAnchor, float hPadding)
        {
            VAnchor = vAnchor;
            VPadding = vPadding;
            HAnchor = hAnchor;
            HPadding = hPadding;
            TryUpdateLayout();
        }

        /// <summary>
        /// Lays out only on stage, where the parent's bounds are known.
        /// </summary>
        public void TryUpdateLayout()
        {
            if (Stage != null)
                UpdateLayout();
        }

        /// <summary>
        /// Shows the control; a subclass may animate its coming in.
        /// </summary>
        public virtual void Show()
        {
            Visible = true;
        }

        /// <summary>
        /// Hides the control; a subclass may animate its going out.
        /// </summary>
        public virtual void Hide()
        {
            Visible = false;
        }

        /// <summary>
        /// Aligns this control by its anchors in the rectangle that AnchorReference names, then lays out the child controls and sprites.
        /// </summary>
        public virtual void UpdateLayout()
        {
            if (Parent != null && (HAnchor != HorizontalAnchor.None || VAnchor != VerticalAnchor.None))
            {
                Rectangle reference = this.GetAnchorReferenceBounds(AnchorReference, AnchorBounds);

                if (reference.IsValid)
                    this.Align(reference, VAnchor, VPadding, HAnchor, HPadding);
            }

            foreach (DisplayObject child in Children)
            {
                (child as Control)?.TryUpdateLayout();
                (child as BaseSprite)?.TryUpdateLayout();
            }
        }

        #endregion

        #region Value

        /// <summary>
        /// The control's value as IValueProvider shows it; null for controls without one.
        /// </summary>
        [Browsable(false)]
        [TemplateIgnore(true)]
        protected virtual object ControlValue { get; set; }

        [Category("Value")]
        public string ValueID { get; set; }

        public event ValueChangeDelegate ValueChange;

        object IValueProvider.Value
        {
            get => ControlValue;
            set => ControlValue = value;
        }

        /// <summary>
        /// Raises ValueChange, unless the value did not change and force is off.
        /// </summary>
        protected void TriggerChange(object previousValue, object newValue, bool force)
        {
            if (!force && Equals(previousValue, newValue))
                return;

            ValueChange?.Invoke(this, new ValueChangeEventArgs(ValueID, previousValue, newValue));
        }

        #endregion

        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            return ResolveInteractiveObjectFastToken(fastTokenKey, level);
        }

        /// <summary>
        /// The token resolver that woven subclasses of controls call on their base.
        /// </summary>
        protected new static int ResolveFastToken(FastTokenKey fastTokenKey, int level)
        {
            return GetFastToken(fastTokenKey, level);
        }
    }

    /// <summary>
    /// Names the static property (of Type) that gives the sprite the editor shows for an empty
    /// sprite property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UISpriteAttribute : Attribute
    {
        public UISpriteAttribute(string defaultSpriteProperty, Type type)
        {
            DefaultSpriteProperty = defaultSpriteProperty;
            Type = type;
        }

        public string DefaultSpriteProperty { get; private set; }

        public Type Type { get; private set; }
    }
}

using System;
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Sprites
{
    /// <summary>
    /// A sprite that places itself: with anchors set, it is aligned in the rectangle that
    /// AnchorReference names, each time it comes on stage or its layout is asked for.
    /// </summary>
    public class BaseSprite : Sprite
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
        public AnchorReference AnchorReference { get; set; }

        public BaseSprite()
        {
            AddedToStage += OnAddedToStage;
        }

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

        public virtual void UpdateLayout()
        {
            if (HAnchor == HorizontalAnchor.None && VAnchor == VerticalAnchor.None)
                return;

            Rectangle reference = GetAnchorRectangle();
            if (reference.IsValid)
                this.Align(reference, VAnchor, VPadding, HAnchor, HPadding);
        }

        /// <summary>
        /// The anchor rectangle in the parent's space.
        /// </summary>
        protected Rectangle GetAnchorRectangle()
        {
            if (Parent == null)
                return Rectangle.Invalid;

            return this.GetAnchorReferenceBounds(AnchorReference, AnchorBounds);
        }

        protected static int __Accessor(FastTokenKey fastTokenKey, int level)
        {
            return ResolveInteractiveObjectFastToken(fastTokenKey, level);
        }
    }

    /// <summary>
    /// What a file load found: whether the file is there (or was read).
    /// </summary>
    public class LoadingResult
    {
        public LoadingResult(bool success)
        {
            Success = success;
        }

        public bool Success { get; set; }

        public string Path { get; set; }
    }
}

using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// A container with its own vector drawing, drawn below its children.
    /// </summary>
    public class Sprite : DisplayObjectContainer
    {
        Graphics graphics;

        /// <summary>
        /// Created on first use.
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                if (graphics == null)
                    graphics = new Graphics(this);
                return graphics;
            }
        }

        internal override void DoDisplay(DisplayParams displayParams)
        {
            graphics?.DoDisplay(displayParams);
            base.DoDisplay(displayParams);
        }

        /// <summary>
        /// Reached when no child is hit: the drawing itself takes the touch.
        /// </summary>
        internal override DisplayObject GetTopMost(Vector2 localPos)
        {
            if (graphics != null && graphics.LocalBounds.IsValid && graphics.LocalBounds.ContainsPoint(localPos) && graphics.HitTest(localPos))
                return this;
            return null;
        }

        public override Rectangle UpdateLocalBounds()
        {
            Rectangle bounds = base.UpdateLocalBounds();
            if (graphics != null && graphics.LocalBounds.IsValid)
            {
                if (bounds.IsValid)
                    bounds.Expand(graphics.LocalBounds);
                else
                    bounds = graphics.LocalBounds;
            }
            return bounds;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (graphics != null)
            {
                graphics.Dispose();
                graphics = null;
            }
        }
    }
}

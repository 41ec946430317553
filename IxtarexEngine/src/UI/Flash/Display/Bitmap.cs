/*
 * A display object that shows one BitmapData: drawing is handed to the picture, the bounds are its
 * width and height, and a touch hits when it lands inside those bounds. With no picture, nothing
 * is drawn and the bounds are an empty rectangle.
 */
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Shows a BitmapData at its own size, from the origin.
    /// </summary>
    public class Bitmap : DisplayObject
    {
        BitmapData bitmapData;

        public Bitmap()
        {
        }

        public Bitmap(BitmapData bitmapData)
        {
            BitmapData = bitmapData;
        }

        public BitmapData BitmapData
        {
            get { return bitmapData; }
            set
            {
                bitmapData = value;
                InvalidateCache();
            }
        }

        internal override void DoDisplay(DisplayParams displayParams)
        {
            bitmapData?.Display(displayParams);
        }

        internal override DisplayObject GetTopMost(Vector2 localPos)
        {
            // Only the rectangle is tested, so transparent pixels of the picture count as hits
            // too.
            return LocalBounds.ContainsPoint(localPos) ? this : null;
        }

        public override Rectangle UpdateLocalBounds()
        {
            if (bitmapData == null)
                return new Rectangle();
            return new Rectangle(0, 0, bitmapData.Width, bitmapData.Height);
        }
    }
}

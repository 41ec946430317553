/*
 * Draws a rectangle, optionally with rounded corners, as a concrete DrawingSprite. Each full
 * constructor lets the base set stroke and fill, stores the rectangle and corner sizes, then calls
 * Draw directly. The width/height overloads build a rectangle at the origin. DrawShape forwards
 * the stored values to DrawRectangle, and UpdateSize lets the base Width and Height setters resize
 * the rectangle without moving it.
 */
using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Sprites
{
    public class RectangleSprite : DrawingSprite
    {
        #region Keep in Sync Properties

        [Category("Configuration - Shape")]
        public float RoundedCornersEllipseWidth
        {
            get { return roundedCornersEllipseWidth; }
            set
            {
                roundedCornersEllipseWidth = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Shape")]
        public float RoundedCornersEllipseHeight
        {
            get { return roundedCornersEllipseHeight; }
            set
            {
                roundedCornersEllipseHeight = value;
                NeedsRedraw();
            }
        }

        #endregion

        /// <summary>
        /// Its X and Y stay as constructed; UpdateSize changes only the width and height.
        /// </summary>
        private Rectangle rectangle;
        /// <summary>
        /// A value of -1 in either corner field means no rounding.
        /// </summary>
        private float roundedCornersEllipseWidth;
        private float roundedCornersEllipseHeight;

        public RectangleSprite(Rectangle rectangle, Color32 lineColor, Color32 fillColor, float lineThickness = 1.0f,
			float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
            : base(lineColor, fillColor, lineThickness)
        {
            this.rectangle = rectangle;
            this.roundedCornersEllipseWidth = roundedCornersEllipseWidth;
            this.roundedCornersEllipseHeight = roundedCornersEllipseHeight;
            // The fields are assigned directly rather than through NeedsRedraw, so this call
            // produces the initial graphics.
            Draw();
        }

		/// <summary>
		/// For example, (50, 20, ...) yields a rectangle at (0, 0) that is 50 wide and 20 high.
		/// </summary>
		public RectangleSprite(float width, float height, Color32 lineColor, Color32 fillColor, float lineThickness = 1.0f,
			float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
            : this(new Rectangle(0, 0, width, height), lineColor, fillColor, lineThickness, roundedCornersEllipseWidth, roundedCornersEllipseHeight)
        {
        }

        public RectangleSprite(Rectangle rectangle, Color32 lineColor, BitmapData fillBitmapData,
            Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1.0f, 
			float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
            : base(lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness)
        {
            this.rectangle = rectangle;
            this.roundedCornersEllipseWidth = roundedCornersEllipseWidth;
            this.roundedCornersEllipseHeight = roundedCornersEllipseHeight;
            Draw();
        }

        public RectangleSprite(float width, float height, Color32 lineColor, BitmapData fillBitmapData,
            Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1.0f, float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
            : this(new Rectangle(0, 0, width, height), lineColor, fillBitmapData, fillMatrix2D, repeatFill,
                lineThickness, roundedCornersEllipseWidth, roundedCornersEllipseHeight)
        {
        }

        /// <summary>
        /// Defaults to a 100 by 100 square with a black outline, a dark gray fill, thickness 1 and
        /// square corners.
        /// </summary>
        public RectangleSprite()
            : this(100, 100, Color32.Black, Color32.DarkGray, 1.0f)
        {
        }

        private void DrawRectangle(Rectangle rectangle, float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
        {
            // Rounding applies if either value differs from -1. For example, (10, -1) still calls
            // DrawRoundRect, passing 10 and -1 unchanged.
            if (roundedCornersEllipseWidth != -1.0f || roundedCornersEllipseHeight != -1.0f)
            {
                Graphics.DrawRoundRect(rectangle, roundedCornersEllipseWidth, roundedCornersEllipseHeight);
            }
            else
            {
                Graphics.DrawRect(rectangle);
            }
        }

        protected override void DrawShape()
        {
            DrawRectangle(rectangle, roundedCornersEllipseWidth, roundedCornersEllipseHeight);
        }

        protected override void UpdateSize(float width, float height)
        {
            rectangle.Width = width;
            rectangle.Height = height;
        }
    }
}

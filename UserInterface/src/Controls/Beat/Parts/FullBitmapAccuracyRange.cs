/*
 * Shows an accuracy range as a stretched bitmap instead of drawn lines, by recomputing ImageBounds
 * each time a property changes. NeedsRedraw sizes a square from ReferenceRadius and OuterRatio,
 * widens it by BitmapContentPadding relative to the bitmap's width, then shifts it by ShapeOffset
 * and ScaleCenterPoint.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Controls.Beat.Parts
{
	public class FullBitmapAccuracyRange : ImageSprite, IBeatAccuracyRange
	{
		private float referenceRadius = 512;
		private float outerRatio = 1.0f;
		private float innerRatio = 0.5f;

		private Vector2 shapeOffset = new Vector2(0, 0);
		private Vector2 scaleCenterPoint = new Vector2(0, 0);
		private float bitmapContentPadding = 0;

		public Vector2 ShapeOffset
		{
			get => shapeOffset;
			set
			{
				shapeOffset = value;
				NeedsRedraw();
			}
		}

		public Vector2 ScaleCenterPoint
		{
			get => scaleCenterPoint;
			set
			{
				scaleCenterPoint = value;
				NeedsRedraw();
			}
		}

		public float BitmapContentPadding
		{
			get => bitmapContentPadding; 
			set
			{
				bitmapContentPadding = value;
				NeedsRedraw();
			}
		}

		public float ReferenceRadius
		{
			get => referenceRadius;
			set
			{
				if (referenceRadius != value)
				{
					referenceRadius = value;
					NeedsRedraw();
				}
			}
		}

		public float OuterRatio
		{
			get => outerRatio;
			set
			{
				if (outerRatio != value)
				{
					outerRatio = value;
					NeedsRedraw();
				}
			}
		}

		public float InnerRatio
		{
			get => innerRatio;
			set
			{
				if (innerRatio != value)
				{
					innerRatio = value;
					NeedsRedraw();
				}
			}
		}

		public FullBitmapAccuracyRange()
		{
			ScaleMode = Ixtarex.Engine.UI.Layout.ScaleMode.EXTEND;
		}

		private void NeedsRedraw()
		{
			// Without a bitmap this value falls back to twice ReferenceRadius.
			float imageRadius = Bitmap?.Width / Bitmap?.ScaleX ?? referenceRadius * 2;
			var contentRatio = (bitmapContentPadding * 2) / imageRadius;

			// Take into account the image content to correctly keep track of the accuracy ranges
			var radius = (referenceRadius + referenceRadius * contentRatio) * outerRatio;
			// Example: padding 32 and a width of 1024 at ScaleX 1 give contentRatio 0.0625, so
			// ReferenceRadius 512 and OuterRatio 1 give radius 544 and a 1088 square.
			var bounds = new Rectangle(-radius, -radius, radius * 2, radius * 2);
			bounds.X += ShapeOffset.X;
			bounds.Y += ShapeOffset.Y;

			// Each unit of ScaleCenterPoint moves the square against that axis by half its size;
			// with (0, 0) the corner stays where it is.
			var c = new Vector2(bounds.Left + bounds.Width * 0.5f * -scaleCenterPoint.X, bounds.Top + bounds.Height * 0.5f * -scaleCenterPoint.Y);
			bounds.X = c.X;
			bounds.Y = c.Y;

			ImageBounds = bounds;
		}

		bool IBeatAccuracyRange.Visible
		{
			get => Visible;
			set => Visible = value;
		}
	}
}

/*
 * Draws a bitmap into a Graphics object as a three-by-three grid of filled rectangles, so the
 * bitmap can be resized while its border areas keep their scale. The BitmapData setter caches the
 * bitmap size, Borders holds the inset sizes, and Width, Height or Resize set the target size.
 * Update reads all of these. It derives the centre rectangle through GetCenterRectangle, computes
 * the column and row edges for the target size, and issues nine bitmap fills whose matrices keep
 * the corners unscaled while the middle strips stretch.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;

namespace Ixtarex.Engine.UI.Drawing
{
	internal class BitmapDataSlicer
	{
		Ixtarex.Engine.UI.Flash.Geom.Rectangle centerRect;
		BitmapData bitmapData;
		float bitmapWidth;
		float bitmapHeight;
		/// <summary>
		/// Target size. Update treats zero or negative as the bitmap size and stores that value
		/// back here.
		/// </summary>
		float resizedWidth;
		float resizedHeight;
		
		public Ixtarex.Engine.UI.Flash.Geom.Rectangle Borders;
		public BitmapData BitmapData
		{
			get { return bitmapData; }
			set
			{
				bitmapData = value;
				if (bitmapData != null)
				{
					bitmapWidth = bitmapData.Width;
					bitmapHeight = bitmapData.Height;
				}
			}
		}

		public float Width
		{
			get { return resizedWidth; }
			set { resizedWidth = value; }
		}

		public float Height
		{
			get { return resizedHeight; }
			set { resizedHeight = value; }
		}

		public BitmapDataSlicer() { }

		public Ixtarex.Engine.UI.Flash.Geom.Rectangle GetCenterRectangle()
		{
				centerRect.X = Borders.Left;
				centerRect.Y = Borders.Top;
				centerRect.Width = bitmapWidth - (Borders.Left + Borders.Right);
				centerRect.Height = bitmapHeight - (Borders.Top + Borders.Bottom);
				
			return centerRect;
		}

		public void Resize(float width, float height)
		{
			resizedWidth = width;
			resizedHeight = height;
		}

		public void Update(Flash.Display.Graphics graphics)
		{
			graphics.Clear();
			if (BitmapData == null) return;

			Ixtarex.Engine.UI.Flash.Geom.Rectangle centerRect = GetCenterRectangle();

			// resize
			float W = (resizedWidth <= 0)  ?(resizedWidth = bitmapWidth) : resizedWidth;
			float H = (resizedHeight <= 0) ? (resizedHeight = bitmapHeight) : resizedHeight;
			// These offsets push the right column and bottom row so their bitmap pixels sit
			// against the far edge. A 30-wide bitmap drawn 50 wide gives changeW=20, which moves
			// bitmap x 20..30 to 40..50.
			float changeW = W - bitmapWidth;
			float changeH = H - bitmapHeight;

			// borders
			float x0 = 0;
			float y0 = 0;
			// Both branches give min(centerRect.Left, W/2), so a target narrower than the two
			// borders shrinks the left border. For example, W=14 with a Left of 10 gives x1=7.
			float x1 =	(W * 0.5f < centerRect.Left)	? centerRect.Left - (centerRect.Left - W * 0.5f) : centerRect.Left;
			float y1 =	(H * 0.5f < centerRect.Top) ? centerRect.Top - (centerRect.Top - H * 0.5f) : centerRect.Top;
			
			float HCW = bitmapWidth - centerRect.Width;
			if (HCW > W)
				HCW = W;
			float VCW = bitmapHeight - centerRect.Height;
			if (VCW > H)
				VCW = H;

			float spaceBetweenHorizontalBorders = System.Math.Max(0, W - HCW);
			float spaceBetweenVerticalBorders = System.Math.Max(0, H - VCW);
			// These are the stretch factors for the middle span. A 30x30 bitmap with 10-pixel
			// insets drawn at 50x40 has a 10 by 10 centre and spans of 30 by 20, giving 3 and 2.
			// An empty span yields 1 instead.
			float spaceRatioTop = spaceBetweenHorizontalBorders / centerRect.Width == 0 ? 1 : spaceBetweenHorizontalBorders / centerRect.Width;
			float spaceRatioLeft = spaceBetweenVerticalBorders / centerRect.Height == 0 ? 1 : spaceBetweenVerticalBorders / centerRect.Height;

			// Composed with the scale, this offset maps bitmap x to x*spaceRatioTop +
			// x1*(1-spaceRatioTop). Bitmap column x1 therefore stays at x1 and the centre
			// stretches from it. trB does the same vertically.
			float trA = x1 * spaceRatioTop * -1 + x1;
			float trB = y1 * spaceRatioLeft * -1 + y1;
			
			float x2 = x1 + spaceBetweenHorizontalBorders;
			float w2 =  W - x2;
			
			float y2 = y1 + spaceBetweenVerticalBorders;
			float h2 = H - y2;


			
			graphics.BeginBitmapFill(BitmapData);
			graphics.DrawRect(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(x0, y0, x1, y1));

			graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(spaceRatioTop, 1, 1)) * Matrix.TranslationMatrix(new Vector3(trA, 0, 0)));
			graphics.DrawRect(x1, y0, spaceBetweenHorizontalBorders, y1);

			graphics.BeginBitmapFill(BitmapData, Matrix.TranslationMatrix(new Vector3(changeW, 0, 0)));
			graphics.DrawRect(x2, y0, w2,y1);

			
			
			graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(1, spaceRatioLeft, 1)) * Matrix.TranslationMatrix(new Vector3(0, trB, 0)));
			graphics.DrawRect(x0, y1, x1, spaceBetweenVerticalBorders);

			graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(spaceRatioTop, spaceRatioLeft, 1)) * Matrix.TranslationMatrix(new Vector3(trA, trB, 0)));
			graphics.DrawRect(x1, y1, spaceBetweenHorizontalBorders, spaceBetweenVerticalBorders);

			graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(1, spaceRatioLeft, 1)) * Matrix.TranslationMatrix(new Vector3(changeW, trB, 0)));
			graphics.DrawRect(x2, y1, w2,spaceBetweenVerticalBorders);
			
			

			graphics.BeginBitmapFill(BitmapData, Matrix.TranslationMatrix(new Vector3(0, changeH, 0)));
			graphics.DrawRect(x0, y2, x1, h2);

			graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(spaceRatioTop, 1, 1)) * Matrix.TranslationMatrix(new Vector3(trA, changeH, 0)));
			graphics.DrawRect(x1,y2, spaceBetweenHorizontalBorders, h2);

			graphics.BeginBitmapFill(BitmapData, Matrix.TranslationMatrix(new Vector3(changeW, changeH, 0)));
			graphics.DrawRect(x2, y2, w2, h2);
			
			
			graphics.EndFill();
		}
	}
}

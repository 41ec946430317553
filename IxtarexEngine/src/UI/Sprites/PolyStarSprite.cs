/*
 * Draws either a regular polygon or a star centred on the origin as a DrawingSprite shape. Setters
 * call NeedsRedraw only when a value actually changes. DrawShape walks a Line2D's end point around
 * the centre from StartAngle, stepping the angle a fixed amount and drawing a line to each new
 * point. The constructors set the style and radius, and halve the radius for the star's inner
 * points, before calling Draw.
 */
using System;
using System.ComponentModel;

using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Linq;
using Ixtarex.Aspects;

using Point = Ixtarex.Engine.Math.Geom.Point;


namespace Ixtarex.Engine.UI.Sprites
{
	public class PolyStarSprite : DrawingSprite
	{
		public enum Shape
		{
			Polygon,
			Star
		}
		
		[Category("Configuration - Shape")]
		public float Radius
		{
			get { return this.radius; }
			set
			{
				if (this.radius != value)
				{
					this.radius = value;
					NeedsRedraw();
				}
			}
		}

		[Category("Configuration - Shape")]
		public float StarInnerRadius 
		{ 
			get {return this.starInnerRadius;} 
			set
			{
				if (this.starInnerRadius != value)
				{
					this.starInnerRadius = value;
					NeedsRedraw();
				}
			}
		}


		[Category("Configuration - Shape")]
		public Shape ShapeStyle 
		{ 
			get {return this.shapeStyle;} 
			set
			{
				if (this.shapeStyle != value)
				{
					this.shapeStyle = value;
					NeedsRedraw();
				}
			}
		}

		[Category("Configuration - Shape")]
		public int Sides 
		{ 
			get {return this.sides;} 
			set 
			{ 
				if (this.sides != value)
				{
					this.sides = value;
					NeedsRedraw();
				}
			}
		}

		[Category("Configuration - Shape")]
		public float StartAngle 
		{ 
			get {return this.startAngle;} 
			set 
			{ 
				if (this.startAngle != value)
				{
					this.startAngle = value;
					NeedsRedraw();
				}
			}
		}

		private float radius = 50;
		/// <summary>
		/// Only the Star style uses this, for the inward points between the tips.
		/// </summary>
		private float starInnerRadius = 25;
		private int sides = 5;
		private Shape shapeStyle;
		private float startAngle;
		private Line2D line;
		
		private const float degToRad = (float)System.Math.PI/180;
		
		public PolyStarSprite(Shape shapeStyle, float radius, Color32 lineColor, Color32 fillColor, float lineThickness = 1f): base(lineColor, fillColor, lineThickness)
		{
			this.shapeStyle = shapeStyle;
			this.radius = radius;
			this.starInnerRadius = radius * .5f;
			Draw();
		}

		public PolyStarSprite(Shape shapeStyle, float radius, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1f): base(lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness)
		{
			this.shapeStyle = shapeStyle;
			this.radius = radius;
			this.starInnerRadius = radius * .5f;
			Draw();
		}

		public PolyStarSprite() : this(Shape.Polygon, 50, Color32.Black, Color32.DarkGray, 1f) {}

		protected override void DrawShape()
		{
			// A star needs twice as many vertices as a polygon, so its step is half as large: with
			// 5 sides a star steps 36° and a polygon 72°.
			float angleStep = this.shapeStyle == Shape.Star ? (float)(System.Math.PI/this.sides) : (float)(2*System.Math.PI/this.sides);

            // A fresh line starts each draw at the start angle, so angles from an earlier draw do
            // not carry over.
            line = new Line2D();
            
			this.line.Magnitude = this.radius;
			this.line.Angle = this.startAngle * degToRad;
			Graphics.MoveTo(this.line.End.X, this.line.End.Y);

			if (this.shapeStyle == Shape.Star)
			{
				// Each step adds an inner point and then the next outer tip, turning 2 × π/sides
				// in total. After all sides the angle has gone through 2π and ends on the first
				// tip, closing the star.
				for (int step = 0; step < this.sides; step++)
				{
					this.line.Magnitude = this.starInnerRadius;
					this.line.Angle += angleStep;
					Graphics.LineTo(this.line.End.X, this.line.End.Y);
					
					this.line.Magnitude = this.radius;
					this.line.Angle += angleStep;
					Graphics.LineTo(this.line.End.X, this.line.End.Y);
				}
			}
			else
			{
				// After sides steps of 2π/sides the last line ends back on the starting vertex.
				for (int step = 0; step < this.sides; step++)
				{
					line.Angle += angleStep;
					Graphics.LineTo(this.line.End.X, this.line.End.Y);
				}
			}
		}

		protected override void UpdateSize(float width, float height)
		{
            // A 100 by 60 box gives a radius of 50; starInnerRadius is left unchanged.
            radius = System.Math.Max(width, height) * .5f;
		}
	}
}

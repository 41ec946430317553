/*
 * Draws a ring segment between an outer and an inner radius, or two full circles when the start
 * and end angles are equal. Shape setters store a new value and call NeedsRedraw only when it
 * differs. DrawShape builds the outline by moving a Line2D's end point forward along the outer
 * radius and back along the inner one. Both constructors set the radius and halve it for
 * innerRadius before calling Draw, so the fields are ready when the first shape is built.
 */
using System;
using System.ComponentModel;

using Ixtarex.Linq;
using Ixtarex.Utils.Runtime;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

using Point = Ixtarex.Engine.Math.Geom.Point;

namespace Ixtarex.Engine.UI.Sprites
{
	public class ArcSprite : DrawingSprite
	{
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
		public float InnerRadius 
		{ 
			get {return this.innerRadius;} 
			set
			{
				if (this.innerRadius != value)
				{
					this.innerRadius = value;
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

		[Category("Configuration - Shape")]
		public float EndAngle 
		{ 
			get {return this.endAngle;} 
			set
			{
				if (this.endAngle != value)
				{
					this.endAngle = value;
					NeedsRedraw();
				}
			}		
		}

		/// <summary>
		/// Angles are kept in degrees and only turned into radians inside DrawShape.
		/// </summary>
		private float startAngle;
		private float endAngle;
		private float radius = 50;
		private float innerRadius = 25;
		private Line2D line;
		private int sides = 50;
		/// <summary>
		/// The lower bound on the step per segment, in radians, so short arcs get fewer than sides
		/// segments.
		/// </summary>
		private float minIncrement = .05f;

		private const float degToRad = (float)System.Math.PI/180;

		public ArcSprite(float radius, Color32 lineColor, Color32 fillColor, float lineThickness = 1f): base(lineColor, fillColor, lineThickness)
		{
			this.radius = radius;
			this.innerRadius = radius * .5f;
			Draw();
		}

		public ArcSprite(float radius, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1f): base(lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness)
		{
			this.radius = radius;
			this.innerRadius = radius * .5f;
			Draw();
		}

		public ArcSprite() : this(50, Color32.Black, Color32.DarkGray, 1f) {}

		protected override void DrawShape()
		{
			// Equal angles are treated as a whole ring rather than an empty arc.
			if (this.startAngle == this.endAngle)
			{
				this.Graphics.DrawCircle(0,0,this.radius);
				this.Graphics.DrawCircle(0,0,this.innerRadius);
			}
			else
			{
				float startAngleInRad = GetAngleInRange(this.startAngle) * degToRad;
				float endAngleInRad = this.endAngle * degToRad;
				
				// This pushes the end past the start so the sweep always runs forward: start 270,
				// end 0 gives an end of 2π, a sweep from 270° to 360°.
				while (endAngleInRad <= startAngleInRad)
					endAngleInRad += 2 * (float)System.Math.PI;
				
                // For 0° to 90°, the sweep is about 1.571 rad, 1.571/50 ≈ 0.031 is below 0.05, so
                // the step is 0.05 and about 32 segments are drawn.
                float increment = System.Math.Max((endAngleInRad - startAngleInRad) / this.sides, this.minIncrement);

                line = new Line2D();

                line.Magnitude = this.radius;
                line.Angle = this.startAngle * degToRad;

                Graphics.MoveTo(line.End.X, line.End.Y);
				
				float angle = startAngleInRad;

				while (angle < endAngleInRad)
				{
					Graphics.LineTo(line.End.X, line.End.Y);
					line.Angle += increment;
					angle += increment;
				}

				// The loop can stop short of the end angle, so the exact end point on the outer
				// edge is drawn here.
				line.Angle = endAngleInRad;
				Graphics.LineTo(line.End.X, line.End.Y);

				line.Magnitude = this.innerRadius;
				
				// With no inner radius the inner walk is skipped and a single line goes to the end
				// point at radius zero or below.
				if (this.innerRadius > 0)
				{
					angle = endAngleInRad;

					while (angle > startAngleInRad)
					{
						Graphics.LineTo(line.End.X, line.End.Y);
						line.Angle -= increment;
						angle -= increment;
					}
				}
				else
				{
					Graphics.LineTo(line.End.X, line.End.Y);
				}
				
				// These lines bring the outline to the start angle on the inner edge, then back
				// out to the start on the outer edge, closing the shape.
				line.Angle = startAngleInRad;
				Graphics.LineTo(line.End.X, line.End.Y);
				line.Magnitude = this.radius;
				line.Angle = startAngleInRad;
				Graphics.LineTo(line.End.X, line.End.Y);
			}
		}

		protected override void UpdateSize(float width, float height)
		{
            // 100 by 60 gives a radius of 50; innerRadius is left as it was.
            radius = System.Math.Max(width, height) * .5f;
		}
		
		/// <summary>
		/// -30 becomes 330 by adding 360, and 450 becomes 90 through the modulo.
		/// </summary>
		private float GetAngleInRange(float value, float range = 360)
		{
			if (value >= 0 && value <= range)
				return value;

			while (value < 0)
				value += range;
			
			return value % range;
		}
	}
}

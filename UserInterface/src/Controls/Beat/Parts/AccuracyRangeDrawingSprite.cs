/*
 * Draws an accuracy range as two closed outlines of one polygon, an outer ring and an inner ring.
 * Subclasses fill points in unit coordinates, and DrawShape traces them at OuterRatio and again at
 * InnerRatio, mapping each point through ConvertPoint. Every property setter calls NeedsRedraw,
 * and UpdateSize refits the outer ring to the sprite's size.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Controls.Beat.Parts
{
	public abstract class AccuracyRangeDrawingSprite : DrawingSprite, IBeatAccuracyRange
	{
		private float referenceRadius = 512;
		private float outerRatio = 1.0f;
		private float innerRatio = 0.5f;

		/// <summary>
		/// Set by subclass constructors; with fewer than two points nothing is drawn.
		/// </summary>
		protected Vector2[] points;
		private Vector2 shapeOffset = new Vector2(0, 0);
		private Vector2 scaleCenterPoint = new Vector2(0, 0);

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

		public float ReferenceRadius
		{
			get => referenceRadius;
			set
			{
				// Only a changed value triggers a redraw, unlike ShapeOffset and ScaleCenterPoint,
				// which redraw on every set.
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

		public AccuracyRangeDrawingSprite()
		: base(Color32.Black, Color32.DarkGray, 1f)
		{

		}

		protected override void DrawShape()
		{
			DrawScaledShape(points, OuterRatio);
			DrawScaledShape(points, InnerRatio);
		}

		private void DrawScaledShape(Vector2[] points, float scale)
		{
			if (points == null || points.Length < 2)
			{
				return;
			}

			var lastPoint = ConvertPoint(points[0], scale);
			Graphics.MoveTo(lastPoint.X, lastPoint.Y);

			for (int i = 1, imax = points.Length; i < imax; i++)
			{
				var point = points[i];
				point = ConvertPoint(point, scale);
				Graphics.LineTo(point.X, point.Y);
			}

			// Ends with a line back to the first point, closing the outline.
			lastPoint = ConvertPoint(points[0], scale);
			Graphics.LineTo(lastPoint.X, lastPoint.Y);
		}

		/// <summary>
		/// Example: point (1, -1), ScaleCenterPoint (0, 0), scale 0.5 and ReferenceRadius 512 give
		/// (256, -256) before ShapeOffset is added.
		/// </summary>
		private Vector2 ConvertPoint(Vector2 point, float scale = 1)
		{
			point -= scaleCenterPoint;
			point *= scale * ReferenceRadius;
			point += shapeOffset;

			return point;
		}

		protected override void UpdateSize(float width, float height)
		{
			base.UpdateSize(width, height);

			// Fits the outer ring to half the smaller side: 300 by 200 gives 100 / 512, about
			// 0.195.
			OuterRatio = Math.Min(width, height) * 0.5f / ReferenceRadius;
			// InnerRatio is drawn from ReferenceRadius, not from the outer ring, so it is left as is
			// and the inner ring keeps the same size as before.
		}

		bool IBeatAccuracyRange.Visible
		{
			get => Visible;
			set => Visible = value;
		}
	}
}

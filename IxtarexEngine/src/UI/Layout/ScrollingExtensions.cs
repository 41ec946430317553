namespace Ixtarex.Engine.UI.Layout
{
	using Flash.Geom;
	using Ixtarex.Engine.UI.Animation.Easing;
	using System;

	public static class ScrollingExtensions
	{
		/// <summary>
		/// Evaluate a potential offset for a moving rectangle. The returned offset will instruct the given rectangle to be positionned entirely into its encompasing scrolling area,
		/// whether horizontally or vertically. If the rectangle is bigger than the scrolling area, the position can be anchored either to the center (default), to the top (for vertical scrolling area)
		/// or to the left (for horizontal scrolling area), in order to have a smoother transition into view. This value can be set with the anchorIfTooSmall parameter.
		/// 
		/// Usage example: Height positionning of scrolling list on Store slots (first slots happens to be too small to occupy the frame's entire height)
		/// </summary>
		public static Vector2 KeepInScrollingArea(this Rectangle movingRect, Rectangle area, Vector2 offset, Borders boundsStretch = new Borders(), HorizontalAnchor hAnchorIfTooSmall = HorizontalAnchor.None, VerticalAnchor vAnchorIfTooSmall = VerticalAnchor.None)
		{
			// A rect that fits discards the requested offset and is only snapped to the anchor;
			// None leaves it where it is.
			if (movingRect.Width <= area.Width)
			{
				offset.X = 0f;
				switch(hAnchorIfTooSmall)
				{
					case HorizontalAnchor.None:
						break;
					case HorizontalAnchor.Left:
						offset.X = area.Left - movingRect.Left;
						break;
					case HorizontalAnchor.Right:
						offset.X = area.Right - movingRect.Right;
						break;
					case HorizontalAnchor.Center:
					case HorizontalAnchor.Stretch:
					case HorizontalAnchor.BoundsStretch:
						offset.X = area.Center.X - movingRect.Center.X;
						break;
					default:
						break;
				}
			}

			if (movingRect.Height <= area.Height)
			{
				offset.Y = 0f;
				switch (vAnchorIfTooSmall)
				{
					case VerticalAnchor.None:
						break;
					case VerticalAnchor.Top:
						offset.Y = area.Top - movingRect.Top;
						break;
					case VerticalAnchor.Bottom:
						offset.Y = area.Bottom - movingRect.Bottom;
						break;
					case VerticalAnchor.Center:
					case VerticalAnchor.Stretch:
					case VerticalAnchor.BoundsStretch:
						offset.Y = area.Center.Y - movingRect.Center.Y;
						break;
					default:
						break;
				}
			}

			// Short-circuit
			if (offset.X == 0f && offset.Y == 0f)
				return offset;

			// Evaluate horizontal positionning
			if (movingRect.Width > area.Width)
			{
				// A larger rect may be dragged only until its edge would pass the matching area
				// edge; past that it is damped through the stretch zone.
				if (offset.X < 0f)
				{
					if (movingRect.Right + offset.X < area.Right)
					{
						offset.X = EvaluateBoundsStretchOffset(area.Right, area.Right + boundsStretch.Right, movingRect.Right, offset.X);
					}
				}
				else if (offset.X > 0f)
				{
					if (movingRect.Left + offset.X > area.Left)
					{
						offset.X = EvaluateBoundsStretchOffset(area.Left, area.Left + boundsStretch.Left, movingRect.Left, offset.X);
					}
				}
			}

			if (movingRect.Height > area.Height)
			{
				if (offset.Y < 0f)
				{
					if (movingRect.Bottom + offset.Y < area.Bottom)
					{
						offset.Y = EvaluateBoundsStretchOffset(area.Bottom, area.Bottom + boundsStretch.Bottom, movingRect.Bottom, offset.Y);
					}
				}
				else if (offset.Y > 0f)
				{
					if (movingRect.Top + offset.Y > area.Top)
					{
						offset.Y = EvaluateBoundsStretchOffset(area.Top, area.Top + boundsStretch.Top, movingRect.Top, offset.Y);
					}
				}
			}


			return offset;
		}

		/// <summary>
		/// Reports how far the moved rect's trailing edge would cross into the area, per axis, and
		/// zero on an axis that stays covered.
		/// </summary>
		public static Vector2 GoingOutOfBounds(this Rectangle movingRect, Rectangle area, Vector2 offset)
		{
			Vector2 goingOutBy = new Vector2();

			// Evaluate horizontal positionning
			if (offset.X < 0f)
			{
				if (movingRect.Right + offset.X < area.Right)
				{
					goingOutBy.X = (movingRect.Right + offset.X) - area.Right;
				}
			}
			else if (offset.X > 0f)
			{
				if (movingRect.Left + offset.X > area.Left)
				{
					goingOutBy.X = (movingRect.Left + offset.X) - area.Left;
				}
			}

			if (offset.Y < 0f)
			{
				if (movingRect.Bottom + offset.Y < area.Bottom)
				{
					goingOutBy.Y = (movingRect.Bottom + offset.Y) - area.Bottom;
				}
			}
			else if (offset.Y > 0f)
			{
				if (movingRect.Top + offset.Y > area.Top)
				{
					goingOutBy.Y = (movingRect.Top + offset.Y) - area.Top;
				}
			}

			return goingOutBy;
		}

		private static float EvaluateBoundsStretchOffset(float begin, float end, float current, float offset)
		{
			float futurePosition = current + offset;
			float range = end - begin;
			// Overshoot as a fraction of the stretch range, clamped to [-1, 1], so travel never
			// exceeds the stretch border.
			float clampedPosition = ((futurePosition - begin) / range).Clamp(-1f, 1f);

			// A zero stretch range pins the edge exactly to begin, with no elastic give.
			if (range == 0)
				return begin - current;


			if (clampedPosition != 0f)
			{
				float currentPositionTowardEnd = ((current - begin) / range).Clamp(-1f, 1f);

				// Damping grows as the edge goes deeper into the stretch zone: at the midpoint 0.5
				// the factor is 0.5^4, about 0.06.
				float softOffset = (float)Quartic.EaseIn(1f - System.Math.Abs((clampedPosition + currentPositionTowardEnd) / 2f), 0, 1, 1);

				float usableOffset = clampedPosition - currentPositionTowardEnd;
				// Example: range 40, current at 0, future at 20 gives usable 0.5 and soft factor
				// 0.75^4 ≈ 0.32, for an offset of about 6.3.
				offset = range * usableOffset * softOffset;
			}

			return offset;
		}

		private static float Clamp(this float value, float min, float max)
		{
			return System.Math.Max(System.Math.Min(value, max), min);
		}
	}
}

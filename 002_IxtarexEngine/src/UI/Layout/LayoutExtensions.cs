using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
	public static class LayoutExtensions
	{
		/// <summary>
		/// The bounds that the object is aligned by, in the space of targetSpace (its parent when
		/// null).
		/// </summary>
		public static Rectangle GetAlignmentBounds(this DisplayObject obj, DisplayObject targetSpace = null)
		{
			if (targetSpace == null)
				targetSpace = obj.Parent;
			if (targetSpace == null)
				return obj.WorldBounds;
			return obj.GetBounds(targetSpace);
		}

		/// <summary>
		/// The union of the objects' alignment bounds; an empty rectangle when none is valid.
		/// </summary>
		public static Rectangle GetAlignmentBounds(this IEnumerable<DisplayObject> objs, DisplayObject targetSpace)
		{
			Rectangle bounds = Rectangle.Invalid;
			foreach (DisplayObject obj in objs)
			{
				Rectangle b = obj.GetAlignmentBounds(targetSpace);
				if (b.IsValid)
					bounds.Expand(b);
			}
			return bounds.IsValid ? bounds : new Rectangle();
		}

		/// <summary>
		/// Moves (and for Stretch resizes) the object so that its alignment bounds sit in the
		/// reference rectangle as the anchors say, each padding inset from the anchored side.
		/// </summary>
		public static void Align(this DisplayObject obj, Rectangle reference, VerticalAnchor vAnchor, float vPadding, HorizontalAnchor hAnchor, float hPadding)
		{
			Rectangle bounds = obj.GetAlignmentBounds();

			switch (hAnchor)
			{
				case HorizontalAnchor.Left:
					obj.X += reference.Left + hPadding - bounds.Left;
					break;
				case HorizontalAnchor.Right:
					obj.X += reference.Right - hPadding - bounds.Right;
					break;
				case HorizontalAnchor.Center:
					obj.X += reference.Center.X + hPadding - bounds.Center.X;
					break;
				case HorizontalAnchor.Stretch:
				case HorizontalAnchor.BoundsStretch:
					if (bounds.Width > 0)
					{
						obj.Width = reference.Width - 2 * hPadding;
						bounds = obj.GetAlignmentBounds();
					}
					obj.X += reference.Left + hPadding - bounds.Left;
					break;
			}

			switch (vAnchor)
			{
				case VerticalAnchor.Top:
					obj.Y += reference.Top + vPadding - bounds.Top;
					break;
				case VerticalAnchor.Bottom:
					obj.Y += reference.Bottom - vPadding - bounds.Bottom;
					break;
				case VerticalAnchor.Center:
					obj.Y += reference.Center.Y + vPadding - bounds.Center.Y;
					break;
				case VerticalAnchor.OUTSIDE_TOP:
					obj.Y += reference.Top - vPadding - bounds.Bottom;
					break;
				case VerticalAnchor.Stretch:
				case VerticalAnchor.BoundsStretch:
					if (bounds.Height > 0)
					{
						obj.Height = reference.Height - 2 * vPadding;
						bounds = obj.GetAlignmentBounds();
					}
					obj.Y += reference.Top + vPadding - bounds.Top;
					break;
			}
		}
	}
}

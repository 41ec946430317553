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
		/// The rectangle, in the parent's space, that the reference names: the own anchor bounds
		/// (the parent's bounds while they are invalid), the parent's bounds, or the bounds of the
		/// nearest container control above the parent (the parent's while there is none).
		/// </summary>
		public static Rectangle GetAnchorReferenceBounds(this DisplayObject obj, AnchorReference anchorReference, Rectangle anchorBounds)
		{
			DisplayObjectContainer parent = obj.Parent;
			switch (anchorReference)
			{
				case AnchorReference.Parent:
					return parent.LocalBounds;
				case AnchorReference.ParentContainer:
					DisplayObject container = parent.GetParentOfType<Controls.ContainerControl>();
					return container == null ? parent.LocalBounds : parent.GlobalToLocal(container.LocalToGlobal(container.LocalBounds));
				default:
					return anchorBounds.IsValid ? anchorBounds : parent.LocalBounds;
			}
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

		/// <summary>
		/// Places the object against the reference rectangle (in its parent's space): inside, it
		/// is aligned to the anchored edge (or centre) with the padding; outside, it is put just
		/// beyond that edge, the padding apart. None leaves that direction alone.
		/// </summary>
		public static void PositionRelativeTo(this DisplayObject obj, Rectangle reference, VerticalAnchor vAnchor, float vPadding, bool vInside, HorizontalAnchor hAnchor, float hPadding, bool hInside)
		{
			Vector2 offset = GetPositionOffset(obj.GetAlignmentBounds(), reference, vAnchor, vPadding, vInside, hAnchor, hPadding, hInside);
			obj.X += offset.X;
			obj.Y += offset.Y;
		}

		public static void PositionRelativeTo(this DisplayObject obj, DisplayObject reference, VerticalAnchor vAnchor, float vPadding, bool vInside, HorizontalAnchor hAnchor, float hPadding, bool hInside)
		{
			obj.PositionRelativeTo(reference.GetAlignmentBounds(obj.Parent), vAnchor, vPadding, vInside, hAnchor, hPadding, hInside);
		}

		/// <summary>
		/// Moves the objects together, as one block, against the reference rectangle.
		/// </summary>
		public static void PositionRelativeTo(this IEnumerable<DisplayObject> objs, Rectangle reference, VerticalAnchor vAnchor, float vPadding, bool vInside, HorizontalAnchor hAnchor, float hPadding, bool hInside)
		{
			List<DisplayObject> list = new List<DisplayObject>(objs);
			if (list.Count == 0)
				return;

			Vector2 offset = GetPositionOffset(list.GetAlignmentBounds(list[0].Parent), reference, vAnchor, vPadding, vInside, hAnchor, hPadding, hInside);
			foreach (DisplayObject obj in list)
			{
				obj.X += offset.X;
				obj.Y += offset.Y;
			}
		}

		/// <summary>
		/// Lines the objects up in a row, spacing apart, in the middle of the bounds.
		/// </summary>
		public static void Distribute(this IEnumerable<DisplayObject> objs, Rectangle bounds, float spacing)
		{
			objs.Distribute(bounds, VerticalAnchor.Center, 0f, false, HorizontalAnchor.Center, spacing, false);
		}

		/// <summary>
		/// Lines the objects up: in a row, hSpacing apart, when a horizontal anchor is given,
		/// otherwise in a column, vSpacing apart (with the auto flag, spread over the bounds
		/// instead). The line is then placed against the bounds by both anchors, OUTSIDE_TOP
		/// putting it above them.
		/// </summary>
		public static void Distribute(this IEnumerable<DisplayObject> objs, Rectangle bounds, VerticalAnchor vAnchor = VerticalAnchor.None, float vSpacing = 0f, bool autoVSpacing = false, HorizontalAnchor hAnchor = HorizontalAnchor.None, float hSpacing = 0f, bool autoHSpacing = false)
		{
			List<DisplayObject> list = new List<DisplayObject>(objs);
			if (list.Count == 0 || (vAnchor == VerticalAnchor.None && hAnchor == HorizontalAnchor.None))
				return;

			bool row = hAnchor != HorizontalAnchor.None;
			float total = 0;
			foreach (DisplayObject obj in list)
			{
				Rectangle b = obj.GetAlignmentBounds();
				total += row ? b.Width : b.Height;
			}

			float spacing = row ? hSpacing : vSpacing;
			if ((row ? autoHSpacing : autoVSpacing) && list.Count > 1)
				spacing = ((row ? bounds.Width : bounds.Height) - total) / (list.Count - 1);

			float at = 0;
			foreach (DisplayObject obj in list)
			{
				Rectangle b = obj.GetAlignmentBounds();
				if (row)
				{
					obj.X += at - b.Left;
					at += b.Width + spacing;
				}
				else
				{
					obj.Y += at - b.Top;
					at += b.Height + spacing;
				}
			}

			list.PositionRelativeTo(bounds, vAnchor, 0, vAnchor != VerticalAnchor.OUTSIDE_TOP, hAnchor, 0, true);
		}

		static Vector2 GetPositionOffset(Rectangle bounds, Rectangle reference, VerticalAnchor vAnchor, float vPadding, bool vInside, HorizontalAnchor hAnchor, float hPadding, bool hInside)
		{
			Vector2 offset = Vector2.Zero;

			switch (hAnchor)
			{
				case HorizontalAnchor.Left:
					offset.X = hInside ? reference.Left + hPadding - bounds.Left : reference.Left - hPadding - bounds.Right;
					break;
				case HorizontalAnchor.Right:
					offset.X = hInside ? reference.Right - hPadding - bounds.Right : reference.Right + hPadding - bounds.Left;
					break;
				case HorizontalAnchor.Center:
				case HorizontalAnchor.Stretch:
				case HorizontalAnchor.BoundsStretch:
					offset.X = reference.Center.X + hPadding - bounds.Center.X;
					break;
			}

			switch (vAnchor)
			{
				case VerticalAnchor.Top:
					offset.Y = vInside ? reference.Top + vPadding - bounds.Top : reference.Top - vPadding - bounds.Bottom;
					break;
				case VerticalAnchor.OUTSIDE_TOP:
					offset.Y = reference.Top - vPadding - bounds.Bottom;
					break;
				case VerticalAnchor.Bottom:
					offset.Y = vInside ? reference.Bottom - vPadding - bounds.Bottom : reference.Bottom + vPadding - bounds.Top;
					break;
				case VerticalAnchor.Center:
				case VerticalAnchor.Stretch:
				case VerticalAnchor.BoundsStretch:
					offset.Y = reference.Center.Y + vPadding - bounds.Center.Y;
					break;
			}

			return offset;
		}
	}
}

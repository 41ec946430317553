using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
	/// <summary>
	/// Base of the layouts: aligns the visible children of its container inside the reference
	/// bounds (ReferenceBounds when valid, else the container's local bounds), by
	/// the anchors and spacings. Changes re-run the layout unless it is suspended.
	/// </summary>
	public abstract class UILayout : ILayout
	{
		DisplayObjectContainer container;
		VerticalAnchor vAnchor;
		HorizontalAnchor hAnchor;
		float hSpacing;
		float vSpacing;
		bool autoHSpacing;
		bool autoVSpacing;
		int suspendCount;

		[Browsable(false)]
		public DisplayObjectContainer Container
		{
			get { return container; }
			set
			{
				container = value;
				TryUpdateLayout();
			}
		}

		/// <summary>
		/// The area to lay out in, in the container's space; invalid to use the container's
		/// bounds.
		/// </summary>
		public Rectangle ReferenceBounds { get; set; } = Rectangle.Invalid;

		public VerticalAnchor VAnchor
		{
			get { return vAnchor; }
			set { vAnchor = value; TryUpdateLayout(); }
		}

		public HorizontalAnchor HAnchor
		{
			get { return hAnchor; }
			set { hAnchor = value; TryUpdateLayout(); }
		}

		public virtual float HSpacing
		{
			get { return hSpacing; }
			set { hSpacing = value; TryUpdateLayout(); }
		}

		public virtual float VSpacing
		{
			get { return vSpacing; }
			set { vSpacing = value; TryUpdateLayout(); }
		}

		/// <summary>
		/// Spreads the objects over the whole width, whatever HSpacing says.
		/// </summary>
		public virtual bool AutoHSpacing
		{
			get { return autoHSpacing; }
			set { autoHSpacing = value; TryUpdateLayout(); }
		}

		public virtual bool AutoVSpacing
		{
			get { return autoVSpacing; }
			set { autoVSpacing = value; TryUpdateLayout(); }
		}

		public virtual void UpdateLayout()
		{
		}

		/// <summary>
		/// Lays out now, unless suspended or without a container.
		/// </summary>
		public void TryUpdateLayout()
		{
			if (suspendCount == 0 && container != null)
				UpdateLayout();
		}

		public void SuspendLayout()
		{
			suspendCount++;
		}

		/// <summary>
		/// The last resume lays out once.
		/// </summary>
		public void ResumeLayout()
		{
			if (suspendCount > 0 && --suspendCount == 0)
				TryUpdateLayout();
		}

		protected virtual IEnumerable<DisplayObject> GetObjectsToAlign()
		{
			return container.Children.Where(child => child.Visible).ToList();
		}

		protected virtual Rectangle GetReferenceBounds(DisplayObjectContainer container)
		{
			if (ReferenceBounds.IsValid)
				return ReferenceBounds;
			return container.LocalBounds;
		}

		protected void Align(DisplayObject obj, Rectangle reference, VerticalAnchor vAnchor, HorizontalAnchor hAnchor)
		{
			obj.Align(reference, vAnchor, 0, hAnchor, 0);
		}

		/// <summary>
		/// Places the objects one after the other, across (horizontal) and/or down (vertical),
		/// HSpacing/VSpacing apart or spread over the bounds with the Auto spacings; the block is
		/// put in the bounds by the anchor of that direction.
		/// </summary>
		protected void Distribute(IEnumerable<DisplayObject> objects, Rectangle bounds, bool vertical, bool horizontal, VerticalAnchor vAnchor, HorizontalAnchor hAnchor)
		{
			List<DisplayObject> objs = objects.ToList();
			if (objs.Count == 0)
				return;

			if (horizontal)
			{
				float total = objs.Sum(o => o.GetAlignmentBounds().Width);
				float spacing = AutoHSpacing && objs.Count > 1 ? (bounds.Width - total) / (objs.Count - 1) : HSpacing;
				float span = total + spacing * (objs.Count - 1);
				float x = hAnchor == HorizontalAnchor.Right ? bounds.Right - span
					: hAnchor == HorizontalAnchor.Center ? bounds.Center.X - span / 2
					: bounds.Left;
				foreach (DisplayObject obj in objs)
				{
					Rectangle b = obj.GetAlignmentBounds();
					obj.X += x - b.Left;
					x += b.Width + spacing;
				}
			}

			if (vertical)
			{
				float total = objs.Sum(o => o.GetAlignmentBounds().Height);
				float spacing = AutoVSpacing && objs.Count > 1 ? (bounds.Height - total) / (objs.Count - 1) : VSpacing;
				float span = total + spacing * (objs.Count - 1);
				float y = vAnchor == VerticalAnchor.Bottom ? bounds.Bottom - span
					: vAnchor == VerticalAnchor.Center ? bounds.Center.Y - span / 2
					: bounds.Top;
				foreach (DisplayObject obj in objs)
				{
					Rectangle b = obj.GetAlignmentBounds();
					obj.Y += y - b.Top;
					y += b.Height + spacing;
				}
			}
		}
	}

	/// <summary>
	/// Stacks the children from top to bottom.
	/// </summary>
	public class VerticalLayout : UILayout
	{
		public override void UpdateLayout()
		{
			base.UpdateLayout();

			if (Container == null)
				return;

			IEnumerable<DisplayObject> objectsToAlign = GetObjectsToAlign();
			Rectangle refBounds = GetReferenceBounds(Container);

			if (HAnchor != HorizontalAnchor.None)
			{
				foreach (DisplayObject child in objectsToAlign)
				{
					Align(child, refBounds, VerticalAnchor.None, HAnchor);
				}
			}

			VerticalAnchor anchorToUse = VAnchor == VerticalAnchor.None ? VerticalAnchor.Top : VAnchor;
			Distribute(objectsToAlign, refBounds, true, false, anchorToUse, HorizontalAnchor.None);
		}
	}
}

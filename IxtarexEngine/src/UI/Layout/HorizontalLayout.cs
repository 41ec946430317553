/*
 * Lays out a container's children in a row. When a vertical anchor is set, each child is first
 * aligned vertically against the container's reference bounds, then all children are distributed
 * horizontally using the horizontal anchor.
 */
namespace Ixtarex.Engine.UI.Layout
{
	using Flash.Display;
    using Flash.Geom;
    using System.Collections.Generic;

	public class HorizontalLayout : UILayout
	{
		public HorizontalLayout() : base()
		{

		}

		public override void UpdateLayout()
		{
			base.UpdateLayout();

			// Without a container there is nothing to lay out, so the method stops after the base
			// update.
			if (Container == null)
				return;

			IEnumerable<DisplayObject> objectsToAlign = GetObjectsToAlign();

			Rectangle refBounds = GetReferenceBounds(Container);


			// Resize and align objects individually
			if (VAnchor != VerticalAnchor.None)
			{
				foreach (DisplayObject child in objectsToAlign)
				{
					Align(child, refBounds, VAnchor, HorizontalAnchor.None);
				}
			}

			// A None horizontal anchor falls back to Left for the distribution step.
			HorizontalAnchor anchorToUse = HAnchor;
			if (anchorToUse == HorizontalAnchor.None)
				anchorToUse = HorizontalAnchor.Left;

			Distribute(objectsToAlign, refBounds, false, true, VerticalAnchor.None, anchorToUse);
		}

	}
}

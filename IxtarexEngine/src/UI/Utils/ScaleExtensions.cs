using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Utils
{
	public static class ScaleExtensions
	{
		/// <summary>
		/// Scales the object so that its own bounds fill the area as the mode says (stretched,
		/// fitted whole, or covering it with its ratio kept) and centres it on the area. An object
		/// with no bounds is left as it is.
		/// </summary>
		public static void ScaleTo(this DisplayObject obj, Rectangle area, ScaleMode mode)
		{
			obj.ScaleX = obj.ScaleY = 1f;
			Rectangle bounds = obj.LocalBounds;
			if (!bounds.IsValid)
			{
				return;
			}

			float scaleX = area.Width / bounds.Width;
			float scaleY = area.Height / bounds.Height;
			switch (mode)
			{
				case ScaleMode.None:
					scaleX = scaleY = 1f;
					break;
				case ScaleMode.FitLetterBox:
					scaleX = scaleY = System.Math.Min(scaleX, scaleY);
					break;
				case ScaleMode.Cover:
				case ScaleMode.EXTEND:
					scaleX = scaleY = System.Math.Max(scaleX, scaleY);
					break;
			}

			obj.ScaleX = scaleX;
			obj.ScaleY = scaleY;
			obj.X = area.X + (area.Width - bounds.Width * scaleX) * 0.5f - bounds.X * scaleX;
			obj.Y = area.Y + (area.Height - bounds.Height * scaleY) * 0.5f - bounds.Y * scaleY;
		}
	}
}

using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Filters
{
	/// <summary>
	/// Colours a display object through its colour transform; the object's alpha (held in the same
	/// transform) is kept.
	/// </summary>
	public static class Colorize
	{
		/// <summary>
		/// Mixes the colour over the object, as much as the colour's alpha says: alpha 0 leaves it
		/// as it is, 255 paints it in the colour.
		/// </summary>
		public static void Tint(DisplayObject obj, Color32 color)
		{
			if (obj == null)
			{
				return;
			}

			float amount = color.A / 255f;
			ColorTransform transform = obj.ColorTransform;
			transform.red = new Vector2(1f - amount, color.R * amount);
			transform.green = new Vector2(1f - amount, color.G * amount);
			transform.blue = new Vector2(1f - amount, color.B * amount);
			obj.ColorTransform = transform;
		}

		/// <summary>
		/// 1 gives the object's own colours, 0 a flat grey: the colours are drawn toward the middle
		/// grey as the saturation falls.
		/// </summary>
		public static void SetSaturation(DisplayObject obj, float saturation)
		{
			Tint(obj, new Color32(128, 128, 128, (byte)((1f - System.Math.Max(0f, System.Math.Min(saturation, 1f))) * 255f)));
		}

		/// <summary>
		/// Takes back a tint or a saturation change.
		/// </summary>
		public static void ClearColorTransform(DisplayObject obj)
		{
			Tint(obj, new Color32(0, 0, 0, 0));
		}
	}
}

/*
 * Converts a Rectangle to and from a comma-separated string of X, Y, Width and Height, always in
 * the invariant culture so a decimal separator is never a comma that would break the split; other
 * source and target types go to the expandable-object base.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	/// <summary>
	/// Writes a rectangle as "x, y, width, height" and reads it back, so templates hold it as one
	/// value.
	/// </summary>
	public class RectangleTypeConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);

			string[] parts = text.Split(',');
			float[] v = new float[4];
			// Missing parts stay 0 and parts past the fourth are ignored: "1, 2" gives a rectangle
			// at (1, 2) sized 0 by 0. A part that isn't a number makes float.Parse throw.
			for (int i = 0; i < parts.Length && i < 4; i++)
			{
				v[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
			}
			return new Rectangle(v[0], v[1], v[2], v[3]);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is Rectangle)
			{
				Rectangle r = (Rectangle)value;
				return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", r.X, r.Y, r.Width, r.Height);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}

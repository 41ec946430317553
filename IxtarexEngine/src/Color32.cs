using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A color of four bytes, in the order R, G, B, A that the native side reads.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Color32
	{
		public byte R;

		public byte G;

		public byte B;

		public byte A;

		public Color32(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// The color with another alpha.
		/// </summary>
		public Color32(Color32 color, byte a)
		{
			R = color.R;
			G = color.G;
			B = color.B;
			A = a;
		}

		public static readonly Color32 Black = new Color32(0, 0, 0, 255);

		public static readonly Color32 White = new Color32(255, 255, 255, 255);

		public static readonly Color32 Red = new Color32(255, 0, 0, 255);

		public static readonly Color32 Green = new Color32(0, 255, 0, 255);

		public static readonly Color32 Blue = new Color32(0, 0, 255, 255);

		public static readonly Color32 Cyan = new Color32(0, 255, 255, 255);

		public static readonly Color32 Yellow = new Color32(255, 255, 0, 255);

		public static readonly Color32 Gray = new Color32(128, 128, 128, 255);

		public static readonly Color32 DarkGray = new Color32(64, 64, 64, 255);

		/// <summary>
		/// From 0xAARRGGBB.
		/// </summary>
		public static Color32 FromARGB(uint argb)
		{
			return new Color32((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));
		}

		/// <summary>
		/// To 0xAARRGGBB.
		/// </summary>
		public uint ToARGB()
		{
			return ((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | B;
		}

		public Color ToColor()
		{
			return new Color(R / 255.0f, G / 255.0f, B / 255.0f, A / 255.0f);
		}

		public override string ToString()
		{
			return $"({R}, {G}, {B}, {A})";
		}
	}
}

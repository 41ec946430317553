using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A color of four floats R, G, B, A, nominally 0 to 1; 16 bytes as the native side reads it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Color
	{
		public float R;

		public float G;

		public float B;

		public float A;

		public Color(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public static readonly Color Black = new Color(0, 0, 0, 1);

		public static readonly Color White = new Color(1, 1, 1, 1);

		public static readonly Color Yellow = new Color(1, 1, 0, 1);

		public static readonly Color Grey = new Color(0.5f, 0.5f, 0.5f, 1);

		/// <summary>
		/// The flat normal (0, 0, 1) as a normal map texel.
		/// </summary>
		public static readonly Color DefaultNormal = new Color(0.5f, 0.5f, 1, 1);

		public static Color GammaToLinear(Color color)
		{
			return color.ToLinearGamma();
		}

		/// <summary>
		/// From sRGB gamma to linear; alpha is kept.
		/// </summary>
		public Color ToLinearGamma()
		{
			return new Color(ToLinear(R), ToLinear(G), ToLinear(B), A);
		}

		/// <summary>
		/// From linear to sRGB gamma; alpha is kept.
		/// </summary>
		public Color ToSrgbGamma()
		{
			return new Color(ToSrgb(R), ToSrgb(G), ToSrgb(B), A);
		}

		private static float ToLinear(float c)
		{
			return c <= 0.04045f ? c / 12.92f : (float)System.Math.Pow((c + 0.055f) / 1.055f, 2.4f);
		}

		private static float ToSrgb(float c)
		{
			return c <= 0.0031308f ? c * 12.92f : 1.055f * (float)System.Math.Pow(c, 1 / 2.4f) - 0.055f;
		}

		public Vector3 ToVector3()
		{
			return new Vector3(R, G, B);
		}

		/// <summary>
		/// Each channel clamped to 0..1 and rounded to a byte.
		/// </summary>
		public Color32 ToColor32()
		{
			return new Color32(ToByte(R), ToByte(G), ToByte(B), ToByte(A));
		}

		private static byte ToByte(float c)
		{
			return (byte)System.Math.Round(GameMath.Clamp01(c) * 255);
		}

		public static Color operator *(Color color, float f)
		{
			return new Color(color.R * f, color.G * f, color.B * f, color.A * f);
		}

		public override string ToString()
		{
			return $"({R}, {G}, {B}, {A})";
		}
	}
}

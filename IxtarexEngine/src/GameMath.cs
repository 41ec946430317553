/*
 * Wraps System.Math for float and Angle values, casting each double result to float, and adds
 * integer bounds and interpolation; the smoothing steps clamp their factor through Clamp01, Lerp
 * does not.
 */
namespace Ixtarex.Engine
{
	/// <summary>
	/// Float math and interpolation. Trigonometry takes and gives Angle.
	/// </summary>
	public static class GameMath
	{
		public static float Sin(Angle angle)
		{
			return (float)System.Math.Sin(angle.Radians);
		}

		public static float Cos(Angle angle)
		{
			return (float)System.Math.Cos(angle.Radians);
		}

		public static float Tan(Angle angle)
		{
			return (float)System.Math.Tan(angle.Radians);
		}

		public static Angle Atan(float value)
		{
			return Angle.FromRadians((float)System.Math.Atan(value));
		}

		public static Angle Atan2(float y, float x)
		{
			return Angle.FromRadians((float)System.Math.Atan2(y, x));
		}

		public static float Sqrt(float value)
		{
			return (float)System.Math.Sqrt(value);
		}

		public static float Pow(float value, float power)
		{
			return (float)System.Math.Pow(value, power);
		}

		public static float Log(float value, float newBase)
		{
			return (float)System.Math.Log(value, newBase);
		}

		public static float Floor(float value)
		{
			return (float)System.Math.Floor(value);
		}

		public static float Round(float value)
		{
			// System.Math.Round sends midpoints to the even neighbour, so 2.5 gives 2 and 3.5
			// gives 4.
			return (float)System.Math.Round(value);
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp01(float value)
		{
			// A NaN fails both comparisons and comes back as NaN.
			return value < 0 ? 0 : (value > 1 ? 1 : value);
		}

		public static float Lerp(float from, float to, float factor)
		{
			// The factor is not clamped, so 2 gives from + 2 × (to - from), past to.
			return from + (to - from) * factor;
		}

		public static Vector3 Lerp(Vector3 from, Vector3 to, float factor)
		{
			return from + (to - from) * factor;
		}

		/// <summary>
		/// 3t² - 2t³ of the factor clamped to 0..1.
		/// </summary>
		public static float SmoothStep(float factor)
		{
			float t = Clamp01(factor);
			// Factored as t²(3 - 2t); for t = 0.25 that is 0.0625 × 2.5 = 0.15625.
			return t * t * (3 - 2 * t);
		}

		/// <summary>
		/// 6t⁵ - 15t⁴ + 10t³ of the factor clamped to 0..1.
		/// </summary>
		public static float SmootherStep(float factor)
		{
			float t = Clamp01(factor);
			// Horner form of the polynomial; for t = 0.5 it gives 0.125 × (0.5 × -12 + 10) = 0.5.
			return t * t * t * (t * (t * 6 - 15) + 10);
		}
	}
}

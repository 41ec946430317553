/*
 * Keeps an angle as a float of radians and converts to or from degrees only at the edges.
 * Arithmetic, comparison and equality all act on the stored radians, and nothing wraps on its own:
 * FromDegrees(370) stays above 2 pi until Normalize folds it, and 0 and 2 pi compare unequal.
 */
using System;

namespace Ixtarex.Engine
{
	public enum AngleNormalizeMode
	{
		/// <summary>
		/// From 0 (included) to 2 pi (excluded).
		/// </summary>
		ZeroTwoPi
	}

	/// <summary>
	/// An angle, kept in radians.
	/// </summary>
	public struct Angle : IEquatable<Angle>
	{
		private Angle(float radians)
		{
			Radians = radians;
		}

		public float Radians { get; private set; }

		/// <summary>
		/// The conversion uses float constants, so FromDegrees(x).Degrees may differ from x in its
		/// last bits.
		/// </summary>
		public float Degrees => Radians * (180.0f / (float)System.Math.PI);

		public static readonly Angle Zero = new Angle(0);

		public static Angle FromRadians(float radians)
		{
			return new Angle(radians);
		}

		public static Angle FromDegrees(float degrees)
		{
			return new Angle(degrees * ((float)System.Math.PI / 180.0f));
		}

		/// <summary>
		/// Compares the stored radians without wrapping them, so 370 degrees clamped to 0..90
		/// degrees gives 90, not 10.
		/// </summary>
		public Angle Clamp(Angle min, Angle max)
		{
			return this < min ? min : (this > max ? max : this);
		}

		public Angle Normalize(AngleNormalizeMode mode)
		{
			float twoPi = 2.0f * (float)System.Math.PI;
			// In C#, % keeps the sign of the dividend, so -pi/2 stays -pi/2 here and the next step
			// lifts it to 3 pi/2.
			float r = Radians % twoPi;
			if (r < 0)
				r += twoPi;
			return new Angle(r);
		}

		public static Angle operator +(Angle a, Angle b)
		{
			return new Angle(a.Radians + b.Radians);
		}

		public static Angle operator -(Angle a, Angle b)
		{
			return new Angle(a.Radians - b.Radians);
		}

		public static Angle operator -(Angle a)
		{
			return new Angle(-a.Radians);
		}

		public static Angle operator *(Angle a, float f)
		{
			return new Angle(a.Radians * f);
		}

		public static Angle operator *(float f, Angle a)
		{
			return new Angle(a.Radians * f);
		}

		public static Angle operator /(Angle a, float f)
		{
			return new Angle(a.Radians / f);
		}

		public static bool operator <(Angle a, Angle b)
		{
			return a.Radians < b.Radians;
		}

		public static bool operator >(Angle a, Angle b)
		{
			return a.Radians > b.Radians;
		}

		public static bool operator ==(Angle a, Angle b)
		{
			return a.Radians == b.Radians;
		}

		public static bool operator !=(Angle a, Angle b)
		{
			return a.Radians != b.Radians;
		}

		/// <summary>
		/// Uses exact float equality, as == and GetHashCode do, so two angles that differ only by
		/// rounding are not equal.
		/// </summary>
		public bool Equals(Angle other)
		{
			return Radians == other.Radians;
		}

		public override bool Equals(object obj)
		{
			return obj is Angle other && Equals(other);
		}

		public override int GetHashCode()
		{
			return Radians.GetHashCode();
		}

		public override string ToString()
		{
			return $"{Degrees}°";
		}
	}
}

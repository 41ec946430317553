using System;

namespace Ixtarex.Engine
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;

		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// X and Y of v; Z is dropped.
		/// </summary>
		public Vector2(Vector3 v)
		{
			X = v.X;
			Y = v.Y;
		}

		public static readonly Vector2 Zero = new Vector2(0, 0);

		public static readonly Vector2 One = new Vector2(1, 1);

		/// <summary>
		/// This is a "no value" marker. == is never true for NaN components, so test for it with
		/// IsNaN.
		/// </summary>
		public static readonly Vector2 NaN = new Vector2(float.NaN, float.NaN);

		public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y);

		public float Length => (float)System.Math.Sqrt(X * X + Y * Y);

		/// <summary>
		/// This skips the square root, so compare it with a squared radius: for radius 3, compare
		/// against 9.
		/// </summary>
		public float DistanceSq(Vector2 other)
		{
			float dx = other.X - X;
			float dy = other.Y - Y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// The unsigned angle between the two directions, from 0 to 180 degrees.
		/// </summary>
		public Angle AngleBetween(Vector2 other)
		{
			// This is Atan2 of |cross| and dot. (1,0) and (0,1) give atan2(1, 0), which is 90
			// degrees; (1,0) and (-1,0) give 180. Both lengths scale the two terms alike, so the
			// inputs need not be normalized.
			return GameMath.Atan2(System.Math.Abs(X * other.Y - Y * other.X), X * other.X + Y * other.Y);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2 operator *(Vector2 a, float f)
		{
			return new Vector2(a.X * f, a.Y * f);
		}

		public static Vector2 operator /(Vector2 a, Vector2 b)
		{
			// Division is component by component. A zero component of b gives infinity, or NaN for
			// 0/0.
			return new Vector2(a.X / b.X, a.Y / b.Y);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 other && this == other;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(X, Y);
		}

		public override string ToString()
		{
			return $"({X}, {Y})";
		}
	}
}

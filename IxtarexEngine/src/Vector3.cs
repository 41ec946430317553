using System;

namespace Ixtarex.Engine
{
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;

		public float Y;

		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 xy, float z)
		{
			X = xy.X;
			Y = xy.Y;
			Z = z;
		}

		public static readonly Vector3 Zero = new Vector3(0, 0, 0);

		public static readonly Vector3 Right = new Vector3(1, 0, 0);

		public static readonly Vector3 Up = new Vector3(0, 1, 0);

		/// <summary>
		/// The view direction of an unrotated object.
		/// </summary>
		public static readonly Vector3 Front = new Vector3(0, 0, 1);

		public static readonly Vector3 NaN = new Vector3(float.NaN, float.NaN, float.NaN);

		/// <summary>
		/// X, Y and Z by index 0, 1 and 2.
		/// </summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
					// Any index other than 0, 1 or 2 throws.
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z);

		public float Length => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);

		public float Dot(Vector3 other)
		{
			return X * other.X + Y * other.Y + Z * other.Z;
		}

		public float Distance(Vector3 other)
		{
			return (other - this).Length;
		}

		public void Normalize()
		{
			// This replaces the value in place. GetNormalized and Normalize(v) instead return a
			// new vector and leave their source unchanged.
			this = GetNormalized();
		}

		public Vector3 GetNormalized()
		{
			// A zero vector has Length 0, so every component becomes 0/0, which is NaN.
			return this / Length;
		}

		public static Vector3 Normalize(Vector3 v)
		{
			return v.GetNormalized();
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			// Cross(Right, Up) gives (0, 0, 1), which is Front.
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>
		/// The signed angle from axis to v, both seen in the plane perpendicular to around.
		/// </summary>
		public static Angle AngleAroundAxis(Vector3 v, Vector3 axis, Vector3 around)
		{
			// Both vectors lose their component along around, which must be unit length for this
			// to project. With around = Front, v = (1, 0, 5) becomes (1, 0, 0).
			Vector3 vp = v - around * v.Dot(around);
			Vector3 ap = axis - around * axis.Dot(around);
			// The sign comes from the cross product along around. axis = Right, v = Up, around =
			// Front gives atan2(1, 0), which is +90 degrees; swapping axis and v gives -90.
			return GameMath.Atan2(Cross(ap, vp).Dot(around), ap.Dot(vp));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.X, -a.Y, -a.Z);
		}

		public static Vector3 operator *(Vector3 a, float f)
		{
			return new Vector3(a.X * f, a.Y * f, a.Z * f);
		}

		public static Vector3 operator *(float f, Vector3 a)
		{
			return a * f;
		}

		/// <summary>
		/// Axis by axis (a scale applied to a vector).
		/// </summary>
		public static Vector3 operator *(Vector3 a, Vector3 b)
		{
			// (2, 3, 4) * (1, 0, -1) gives (2, 0, -4).
			return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		}

		public static Vector3 operator /(Vector3 a, float f)
		{
			return new Vector3(a.X / f, a.Y / f, a.Z / f);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector3 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 other && this == other;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(X, Y, Z);
		}

		public override string ToString()
		{
			return $"({X}, {Y}, {Z})";
		}
	}
}

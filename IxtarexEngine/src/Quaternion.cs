namespace Ixtarex.Engine
{
	/// <summary>
	/// A rotation, as a unit quaternion (X, Y, Z, W).
	/// </summary>
	public struct Quaternion
	{
		public float X;

		public float Y;

		public float Z;

		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

		/// <summary>
		/// The rotation b then a.
		/// </summary>
		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
				a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
				a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
				a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
		}

		/// <summary>
		/// The rotation by angle around the unit axis.
		/// </summary>
		public static Quaternion FromAngleAxis(Angle angle, Vector3 axis)
		{
			float s = GameMath.Sin(angle / 2);
			return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, GameMath.Cos(angle / 2));
		}

		/// <summary>
		/// The rotation about Y by yaw, then about the turned X by pitch.
		/// </summary>
		public static Quaternion FromYawPitch(Angle yaw, Angle pitch)
		{
			return FromAngleAxis(yaw, Vector3.Up) * FromAngleAxis(pitch, Vector3.Right);
		}

		public static Quaternion Slerp(Quaternion from, Quaternion to, float factor)
		{
			float cos = from.X * to.X + from.Y * to.Y + from.Z * to.Z + from.W * to.W;
			// The shorter way round: q and -q are the same rotation.
			if (cos < 0)
			{
				to = new Quaternion(-to.X, -to.Y, -to.Z, -to.W);
				cos = -cos;
			}
			float a, b;
			if (cos > 0.9999f)
			{
				a = 1 - factor;
				b = factor;
			}
			else
			{
				float theta = (float)System.Math.Acos(cos);
				float sin = (float)System.Math.Sin(theta);
				a = (float)System.Math.Sin((1 - factor) * theta) / sin;
				b = (float)System.Math.Sin(factor * theta) / sin;
			}
			return new Quaternion(
				from.X * a + to.X * b,
				from.Y * a + to.Y * b,
				from.Z * a + to.Z * b,
				from.W * a + to.W * b).GetNormalized();
		}

		/// <summary>
		/// Spherical quadrangle interpolation from q1 to q2 with the control points a and b
		/// (see GetInnerQuadrangle).
		/// </summary>
		public static Quaternion Squad(Quaternion q1, Quaternion q2, Quaternion a, Quaternion b, float factor)
		{
			return Slerp(Slerp(q1, q2, factor), Slerp(a, b, factor), 2 * factor * (1 - factor));
		}

		/// <summary>
		/// The Squad control point at q1 between its neighbours q0 and q2. A tension of 0 gives
		/// the usual smooth curve; a negative tension rounds it more, a positive one less.
		/// </summary>
		public static Quaternion GetInnerQuadrangle(Quaternion q0, Quaternion q1, Quaternion q2, float tension)
		{
			Quaternion inv = q1.Inverse();
			Vector3 l0 = Log(inv * q0);
			Vector3 l2 = Log(inv * q2);
			return q1 * Exp((l0 + l2) * (-(1 - tension) / 4));
		}

		/// <summary>
		/// The half rotation vector of a unit quaternion.
		/// </summary>
		private static Vector3 Log(Quaternion q)
		{
			if (q.W < 0)
				q = new Quaternion(-q.X, -q.Y, -q.Z, -q.W);
			Vector3 v = new Vector3(q.X, q.Y, q.Z);
			float sin = v.Length;
			if (sin < 1e-6f)
				return v;
			return v * ((float)System.Math.Atan2(sin, q.W) / sin);
		}

		private static Quaternion Exp(Vector3 v)
		{
			float theta = v.Length;
			if (theta < 1e-6f)
				return new Quaternion(v.X, v.Y, v.Z, 1).GetNormalized();
			Vector3 u = v * ((float)System.Math.Sin(theta) / theta);
			return new Quaternion(u.X, u.Y, u.Z, (float)System.Math.Cos(theta));
		}

		public Quaternion GetNormalized()
		{
			float length = (float)System.Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			return new Quaternion(X / length, Y / length, Z / length, W / length);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			return q.Rotate(v);
		}

		public Quaternion Inverse()
		{
			return new Quaternion(-X, -Y, -Z, W);
		}

		public Vector3 Rotate(Vector3 v)
		{
			Vector3 u = new Vector3(X, Y, Z);
			Vector3 t = Vector3.Cross(u, v) * 2.0f;
			return v + t * W + Vector3.Cross(u, t);
		}

		public override string ToString()
		{
			return $"({X}, {Y}, {Z}, {W})";
		}
	}
}

namespace Ixtarex.Engine.Math
{
	/// <summary>
	/// A rotation as a unit quaternion (X, Y, Z, W), the same value as Ixtarex.Engine.Quaternion
	/// and converted to and from it implicitly.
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

		public static implicit operator Ixtarex.Engine.Quaternion(Quaternion q)
		{
			return new Ixtarex.Engine.Quaternion(q.X, q.Y, q.Z, q.W);
		}

		public static implicit operator Quaternion(Ixtarex.Engine.Quaternion q)
		{
			return new Quaternion(q.X, q.Y, q.Z, q.W);
		}

		public static Quaternion FromYawPitch(Angle yaw, Angle pitch)
		{
			return Ixtarex.Engine.Quaternion.FromYawPitch(yaw, pitch);
		}

		/// <summary>
		/// The shortest rotation that turns the unit vector from into the unit vector to.
		/// </summary>
		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 axis = Vector3.Cross(from, to);
			float cos = from.Dot(to);
			if (cos < -0.9999f)
			{
				// Opposite directions: half a turn around any axis perpendicular to from.
				axis = Vector3.Cross(from, System.Math.Abs(from.X) < 0.9f ? Vector3.Right : Vector3.Up).GetNormalized();
				return new Quaternion(axis.X, axis.Y, axis.Z, 0);
			}
			return new Ixtarex.Engine.Quaternion(axis.X, axis.Y, axis.Z, 1 + cos).GetNormalized();
		}

		/// <summary>
		/// The rotation that turns Vector3.Front to the unit vector forward and Vector3.Up
		/// toward up.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 right = Vector3.Cross(up, forward).GetNormalized();
			Vector3 newUp = Vector3.Cross(forward, right);
			// The rotation matrix has right, newUp and forward as its columns.
			float trace = right.X + newUp.Y + forward.Z;
			float x, y, z, w;
			if (trace > 0)
			{
				float s = 0.5f / GameMath.Sqrt(trace + 1);
				w = 0.25f / s;
				x = (newUp.Z - forward.Y) * s;
				y = (forward.X - right.Z) * s;
				z = (right.Y - newUp.X) * s;
			}
			else if (right.X > newUp.Y && right.X > forward.Z)
			{
				float s = 2 * GameMath.Sqrt(1 + right.X - newUp.Y - forward.Z);
				w = (newUp.Z - forward.Y) / s;
				x = 0.25f * s;
				y = (newUp.X + right.Y) / s;
				z = (forward.X + right.Z) / s;
			}
			else if (newUp.Y > forward.Z)
			{
				float s = 2 * GameMath.Sqrt(1 + newUp.Y - right.X - forward.Z);
				w = (forward.X - right.Z) / s;
				x = (newUp.X + right.Y) / s;
				y = 0.25f * s;
				z = (forward.Y + newUp.Z) / s;
			}
			else
			{
				float s = 2 * GameMath.Sqrt(1 + forward.Z - right.X - newUp.Y);
				w = (right.Y - newUp.X) / s;
				x = (forward.X + right.Z) / s;
				y = (forward.Y + newUp.Z) / s;
				z = 0.25f * s;
			}
			return new Quaternion(x, y, z, w);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return (Ixtarex.Engine.Quaternion)a * (Ixtarex.Engine.Quaternion)b;
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			return ((Ixtarex.Engine.Quaternion)q).Rotate(v);
		}

		public override string ToString()
		{
			return $"({X}, {Y}, {Z}, {W})";
		}
	}
}

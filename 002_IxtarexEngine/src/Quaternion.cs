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

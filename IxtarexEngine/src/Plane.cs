namespace Ixtarex.Engine
{
	/// <summary>
	/// The points p with Normal.Dot(p) == Distance.
	/// </summary>
	public struct Plane
	{
		private Vector3 normal;

		private float distance;

		public static Plane FromPointNormal(Vector3 point, Vector3 normal)
		{
			return new Plane { normal = normal, distance = normal.Dot(point) };
		}

		/// <summary>
		/// Where the line through Start and End meets the plane; Vector3.NaN when they are
		/// parallel.
		/// </summary>
		public Vector3 IntersectWithLine(Line3 line)
		{
			Vector3 direction = line.End - line.Start;
			float d = normal.Dot(direction);
			if (d == 0)
				return Vector3.NaN;
			return line.Start + direction * ((distance - normal.Dot(line.Start)) / d);
		}
	}
}

namespace Ixtarex.Engine
{
	public static class PrimitiveTypeExtensions
	{
		public static bool IsTriangle(this PrimitiveType type)
		{
			return type == PrimitiveType.TriangleList || type == PrimitiveType.IndexedTriangleList;
		}

		/// <summary>
		/// Whether each primitive after the first shares all but one vertex with the one before.
		/// </summary>
		public static bool IsStrip(this PrimitiveType type)
		{
			return type == PrimitiveType.LineStripList || type == PrimitiveType.IndexedLineStripList;
		}

		/// <summary>
		/// The vertices of one primitive: 1 for points, 2 for lines, 3 for triangles.
		/// </summary>
		public static int Size(this PrimitiveType type)
		{
			return type == PrimitiveType.PointList ? 1 : type.IsTriangle() ? 3 : 2;
		}

		/// <summary>
		/// Whether the part's vertices are drawn through an index buffer.
		/// </summary>
		public static bool IsIndexed(this PrimitiveType type)
		{
			return type == PrimitiveType.IndexedTriangleList || type == PrimitiveType.IndexedLineList || type == PrimitiveType.IndexedLineStripList;
		}
	}
}

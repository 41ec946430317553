using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Adds simple colored shapes to a mesh as new parts (geometry components, editor gizmos).
	/// </summary>
	public static class GeometryFactory
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct ColoredVertex
		{
			[VertexPosition]
			public Vector3 Position;

			[VertexColor(0)]
			public Color32 Color;

			public ColoredVertex(Vector3 position, Color32 color)
			{
				Position = position;
				Color = color;
			}
		}

		/// <summary>
		/// A part with no vertices, which keeps the mesh a custom one.
		/// </summary>
		public static void CreateEmpty(MeshComponent mesh)
		{
			mesh.AddPart<ColoredVertex>(PrimitiveType.PointList, 0);
		}

		/// <summary>
		/// A box of the given size (edge lengths) around center.
		/// </summary>
		public static void CreateCube(MeshComponent mesh, Vector3 center, Vector3 size, Color32 color, Material material = null)
		{
			ColoredVertex[] vertices = new ColoredVertex[8];
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
				vertices[i] = new ColoredVertex(center + corner * size, color);
			}
			ushort[] indices =
			{
				0, 2, 1, 1, 2, 3,
				4, 5, 6, 5, 7, 6,
				0, 1, 4, 1, 5, 4,
				2, 6, 3, 3, 6, 7,
				0, 4, 2, 2, 4, 6,
				1, 3, 5, 3, 7, 5
			};
			MeshPart<ColoredVertex> part = mesh.AddPart<ColoredVertex>(PrimitiveType.IndexedTriangleList, vertices.Length, indices.Length, material);
			part.SetVertices(vertices);
			part.SetIndices(indices);
		}

		/// <summary>
		/// A cube with edges of length size around center.
		/// </summary>
		public static void CreateCube(MeshComponent mesh, Vector3 center, float size, Color32 color, Material material = null)
		{
			CreateCube(mesh, center, new Vector3(size, size, size), color, material);
		}

		public static void CreateLine(MeshComponent mesh, Vector3 from, Vector3 to, Color32 color, Material material = null)
		{
			CreateLines(mesh, color, material, from, to);
		}

		/// <summary>
		/// A line from from to to with a head at to: two lines headLength long, opening headWidth
		/// on each side.
		/// </summary>
		public static void CreateArrow(MeshComponent mesh, Vector3 from, Vector3 to, Color32 color, Material material, float headLength, float headWidth)
		{
			Vector3 direction = (to - from).GetNormalized();
			Vector3 side = Vector3.Cross(direction, Vector3.Up);
			if (side.Length < 1e-4f)
			{
				side = Vector3.Cross(direction, Vector3.Right);
			}
			side = side.GetNormalized() * headWidth;
			Vector3 back = to - direction * headLength;
			CreateLines(mesh, color, material, from, to, to, back + side, to, back - side);
		}

		private static void CreateLines(MeshComponent mesh, Color32 color, Material material, params Vector3[] points)
		{
			ColoredVertex[] vertices = new ColoredVertex[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				vertices[i] = new ColoredVertex(points[i], color);
			}
			mesh.AddPart<ColoredVertex>(PrimitiveType.LineList, vertices.Length, 0, material).SetVertices(vertices);
		}
	}
}

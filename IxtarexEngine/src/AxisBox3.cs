using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An axis-aligned box between two corners.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AxisBox3
	{
		public Vector3 MinEdge;

		public Vector3 MaxEdge;

		/// <summary>
		/// The cube centred on point with edges of length size.
		/// </summary>
		public static AxisBox3 FromPointSize(Vector3 point, float size)
		{
			Vector3 half = new Vector3(size, size, size) * 0.5f;
			return new AxisBox3 { MinEdge = point - half, MaxEdge = point + half };
		}

		public Vector3 Center => (MinEdge + MaxEdge) * 0.5f;

		/// <summary>
		/// The size along each axis.
		/// </summary>
		public Vector3 Extent => MaxEdge - MinEdge;
	}
}

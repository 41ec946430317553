using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public static class Profiler
	{
		/// <summary>
		/// What the native renderer drew in its last frame.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SceneStats
		{
			public int DrawCalls;

			public int Triangles;

			public int VisibleNodes;

			public int TotalNodes;
		}
	}
}

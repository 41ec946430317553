using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The native scratch heap of the calling thread, used while loading.
	/// </summary>
	public static class ProcessBufferHeap
	{
		public static void SetMaxSize(uint bytes)
		{
			ProcessBufferHeap_SetMaxSize(bytes);
		}

		public static void SetSize(uint bytes)
		{
			ProcessBufferHeap_SetSize(bytes);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ProcessBufferHeap_SetMaxSize(uint bytes);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ProcessBufferHeap_SetSize(uint bytes);
	}
}

using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The native factory that builds scene nodes from Collada files.
	/// </summary>
	public static class IrrFactory
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void IrrFactory_SetSkipColladaRootNodeChildren([MarshalAs(UnmanagedType.U1)] bool skip);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IrrFactory_GetSkipColladaRootNodeChildren();

		/// <summary>
		/// Whether binding an animation to a Collada root leaves its child nodes out (they keep
		/// the nodes of their own game objects).
		/// </summary>
		public static bool SkipColladaRootNodeChildren
		{
			get { return IrrFactory_GetSkipColladaRootNodeChildren(); }
			set { IrrFactory_SetSkipColladaRootNodeChildren(value); }
		}
	}
}

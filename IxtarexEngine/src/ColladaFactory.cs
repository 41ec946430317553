using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The native factory that builds the scenes and materials of Collada files: the shader
	/// defines set here apply to the shaders it compiles from then on.
	/// </summary>
	public static class ColladaFactory
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaFactory_AddShaderDefine(string define);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaFactory_RemoveShaderDefine(string define);

		public static void AddShaderDefine(string define)
		{
			ColladaFactory_AddShaderDefine(define);
		}

		public static void RemoveShaderDefine(string define)
		{
			ColladaFactory_RemoveShaderDefine(define);
		}
	}
}

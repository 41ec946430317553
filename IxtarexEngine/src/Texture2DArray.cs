using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An array of two-dimensional textures of one size, which a shader samples by layer.
	/// </summary>
	public class Texture2DArray : Texture
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool Texture2DArray_IsSupported();

		private Texture2DArray(string fileName, System.IntPtr handle) : base(fileName, handle)
		{
		}

		/// <summary>
		/// Whether the device's driver has texture arrays.
		/// </summary>
		public static bool Enabled => Texture2DArray_IsSupported();
	}
}

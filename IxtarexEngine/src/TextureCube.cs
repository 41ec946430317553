using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A cube texture: six square faces (see TextureCubeFace).
	/// </summary>
	public class TextureCube : Texture
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr TextureCube_FromSolidColor(IntPtr color);

		internal TextureCube(string fileName, IntPtr handle) : base(fileName, handle)
		{
		}

		/// <summary>
		/// A cube whose six 1 x 1 faces have that color.
		/// </summary>
		public static unsafe TextureCube FromSolidColor(Color color)
		{
			return new TextureCube(null, TextureCube_FromSolidColor((IntPtr)(&color)));
		}
	}
}

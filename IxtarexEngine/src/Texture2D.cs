using System;
using System.Runtime.InteropServices;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A two-dimensional texture.
	/// </summary>
	public class Texture2D : Texture
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Texture2D_Create(int width, int height, PixelFormat format);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Texture2D_SetPixels(IntPtr self, IntPtr pixels, int size);

		internal Texture2D(string fileName, IntPtr handle) : base(fileName, handle)
		{
		}

		/// <summary>
		/// A width x height texture whose pixels the generator gives (a Color, or a Color32).
		/// </summary>
		public static Texture2D FromGenerator<T>(int width, int height, Func<int, int, T> generator, PixelFormat format) where T : struct
		{
			Color32[] pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					object pixel = generator(x, y);
					pixels[y * width + x] = pixel is Color color ? color.ToColor32() : (Color32)pixel;
				}
			}
			Texture2D texture = new Texture2D(null, Texture2D_Create(width, height, format));
			using (PinnedPointer pinned = new PinnedPointer(pixels))
			{
				Texture2D_SetPixels(texture.Handle, (IntPtr)pinned, pixels.Length * 4);
			}
			return texture;
		}

		/// <summary>
		/// A 1 x 1 texture of that color.
		/// </summary>
		public static Texture2D FromSolidColor(Color color, PixelFormat format)
		{
			return FromGenerator(1, 1, (x, y) => color, format);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A texture of the native renderer, read from a data file or generated. Live textures are
	/// listed by file, so that a changed file (AutoMake) reloads them. A name made by MakeName
	/// stands for a texture of one color, which FromFile generates instead of reading a file.
	/// </summary>
	public abstract class Texture : IDisposable
	{
		[Flags]
		public enum CreateOptions
		{
			None = 0,
			/// <summary>
			/// The pixels are sRGB, read linear by the shaders.
			/// </summary>
			SRGB = 1,
			MipMaps = 2,
			Default = MipMaps
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr Texture_FromFile(string fileName, CreateOptions options);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Texture_Reload(IntPtr self, string fileName);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Texture_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Texture_SetWrapMode(IntPtr self, TextureWrap wrapMode);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern TextureWrap Texture_GetWrapMode(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Texture_SetFilter(IntPtr self, TextureFilter filter);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern TextureFilter Texture_GetFilter(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern PixelFormat Texture_GetFormat(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Texture_GetWidth(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Texture_GetHeight(IntPtr self);

		private static readonly List<WeakReference<Texture>> live = new List<WeakReference<Texture>>();

		private const string ColorNamePrefix = "#";

		protected Texture(string fileName, IntPtr handle)
		{
			FileName = fileName;
			Handle = handle;
			lock (live)
			{
				live.Add(new WeakReference<Texture>(this));
			}
		}

		/// <summary>
		/// The data file, relative to the data path (a MakeName name for a generated texture).
		/// </summary>
		public string FileName { get; private set; }

		/// <summary>
		/// The file the texture was read from; null for a generated texture.
		/// </summary>
		public string SourceFileName => FileName != null && !FileName.StartsWith(ColorNamePrefix, StringComparison.Ordinal) ? FileName : null;

		public IntPtr Handle { get; private set; }

		public TextureWrap WrapMode
		{
			get { return Texture_GetWrapMode(Handle); }
			set { Texture_SetWrapMode(Handle, value); }
		}

		public TextureFilter Filter
		{
			get { return Texture_GetFilter(Handle); }
			set { Texture_SetFilter(Handle, value); }
		}

		public PixelFormat Format => Texture_GetFormat(Handle);

		public int Width => Texture_GetWidth(Handle);

		public int Height => Texture_GetHeight(Handle);

		protected virtual void Reload()
		{
			if (SourceFileName != null)
			{
				Texture_Reload(Handle, SourceFileName);
			}
		}

		/// <summary>
		/// The name of a texture of the given type ("Texture2D", "Texture2DArray", "TextureCube")
		/// and of one color, that FromFile and the material parameters read as that texture.
		/// </summary>
		public static string MakeName(string type, Color color, bool srgb)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}({2},{3},{4},{5}){6}", ColorNamePrefix, type, color.R, color.G, color.B, color.A, srgb ? " srgb" : "");
		}

		/// <summary>
		/// The texture of a data file, or the one-color texture of a MakeName name.
		/// </summary>
		public static Texture FromFile(string fileName, CreateOptions options)
		{
			if (fileName.StartsWith(ColorNamePrefix, StringComparison.Ordinal))
			{
				int open = fileName.IndexOf('(');
				string type = fileName.Substring(ColorNamePrefix.Length, open - ColorNamePrefix.Length);
				float[] c = fileName.Substring(open + 1, fileName.IndexOf(')') - open - 1).Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
				Color color = new Color(c[0], c[1], c[2], c[3]);
				PixelFormat format = fileName.EndsWith(" srgb", StringComparison.Ordinal) ? PixelFormat.R8G8B8A8_UNorm_SRgb : PixelFormat.R8G8B8A8_UNorm;
				return type == "TextureCube" ? TextureCube.FromSolidColor(color) : (Texture)Texture2D.FromSolidColor(color, format);
			}
			return new Texture2D(fileName, Texture_FromFile(GameApplication.GetAbsolutePath(fileName), options));
		}

		/// <summary>
		/// Reloads the live textures read from that file.
		/// </summary>
		public static void OnDataChanged(string filePath)
		{
			List<Texture> changed = new List<Texture>();
			lock (live)
			{
				live.RemoveAll(x => !x.TryGetTarget(out _));
				foreach (WeakReference<Texture> reference in live)
				{
					if (reference.TryGetTarget(out Texture texture) && string.Equals(texture.FileName, filePath, StringComparison.OrdinalIgnoreCase))
					{
						changed.Add(texture);
					}
				}
			}
			changed.ForEach(x => x.Reload());
		}

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
			{
				Texture_Destruct(Handle);
				Handle = IntPtr.Zero;
			}
		}
	}
}

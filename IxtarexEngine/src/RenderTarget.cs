using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A render target of the native renderer: a color texture (ColorTexture) with a depth buffer,
	/// that the scene or a blit is drawn into; ScreenRenderTarget is the device's screen. Targets
	/// made for a frame (GetPooledTarget) go back to the pool with ReleasePooledTarget.
	/// </summary>
	public class RenderTarget : IDisposable
	{
		#region extern

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr RenderTarget_Construct(int width, int height, PixelFormat pixelFormat, DepthFormat depthFormat, RenderTargetOptions options);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr RenderTarget_ConstructFromTarget(IntPtr source, TextureCubeFace face, int mipLevel, [MarshalAs(UnmanagedType.U1)] bool withDepth);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr RenderTarget_ConstructAntialiased(IntPtr resolveTarget, AntialiasingSetting setting);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr RenderTarget_GetScreen();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RenderTarget_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int RenderTarget_GetWidth(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int RenderTarget_GetHeight(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr RenderTarget_GetColorTexture(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RenderTarget_ShareDepthFrom(IntPtr self, IntPtr other);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RenderTarget_SetFullViewport(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RenderTarget_BlitTexture(IntPtr self, IntPtr texture, IntPtr material, BlitTextureOptions options);

		#endregion

		private static RenderTarget screen;

		private static readonly List<RenderTarget> pool = new List<RenderTarget>();

		private readonly bool owned;

		private Texture colorTexture;

		private PixelFormat[] formats;

		private RenderTarget(IntPtr handle, bool owned)
		{
			Handle = handle;
			this.owned = owned;
		}

		public RenderTarget(int width, int height, PixelFormat pixelFormat, DepthFormat depthFormat, RenderTargetOptions options)
			: this(RenderTarget_Construct(width, height, pixelFormat, depthFormat, options), true)
		{
			RenderTarget_SetFullViewport(Handle);
		}

		/// <summary>
		/// A target that draws into a face and mip level of the source's color texture (the
		/// source's depth buffer too, with withDepth).
		/// </summary>
		public RenderTarget(RenderTarget source, TextureCubeFace face, int mipLevel, bool withDepth)
			: this(RenderTarget_ConstructFromTarget(source.Handle, face, mipLevel, withDepth), true)
		{
		}

		/// <summary>
		/// A multisampled target that resolves into resolveTarget.
		/// </summary>
		public RenderTarget(RenderTarget resolveTarget, AntialiasingSetting setting)
			: this(RenderTarget_ConstructAntialiased(resolveTarget.Handle, setting), true)
		{
		}

		public IntPtr Handle { get; private set; }

		public static RenderTarget ScreenRenderTarget => screen ?? (screen = new RenderTarget(RenderTarget_GetScreen(), false));

		public int Width => RenderTarget_GetWidth(Handle);

		public int Height => RenderTarget_GetHeight(Handle);

		/// <summary>
		/// The texture the target's colors are drawn into.
		/// </summary>
		public Texture ColorTexture => colorTexture ?? (colorTexture = new Texture2D(null, RenderTarget_GetColorTexture(Handle)));

		/// <summary>
		/// Draws with the other target's depth buffer (its own again with null).
		/// </summary>
		public void ShareDepthFrom(RenderTarget other)
		{
			RenderTarget_ShareDepthFrom(Handle, other?.Handle ?? IntPtr.Zero);
		}

		public void SetFullViewport()
		{
			RenderTarget_SetFullViewport(Handle);
		}

		/// <summary>
		/// Draws the texture over the whole target through the material.
		/// </summary>
		public void BlitTexture(Texture texture, Material material, BlitTextureOptions options)
		{
			RenderTarget_BlitTexture(Handle, texture.Handle, material?.Handle ?? IntPtr.Zero, options);
		}

		/// <summary>
		/// A free target of the pool of that size and color format (the first of formats), made
		/// when the pool has none.
		/// </summary>
		public static RenderTarget GetPooledTarget(int width, int height, PixelFormat[] formats, DepthFormat depthFormat)
		{
			lock (pool)
			{
				RenderTarget target = pool.FirstOrDefault(x => x.Width == width && x.Height == height && x.formats.SequenceEqual(formats));
				if (target != null)
				{
					pool.Remove(target);
					return target;
				}
			}
			return new RenderTarget(width, height, formats.FirstOrDefault(), depthFormat, RenderTargetOptions.None) { formats = formats };
		}

		public static void ReleasePooledTarget(RenderTarget target)
		{
			lock (pool)
			{
				pool.Add(target);
			}
		}

		public void Dispose()
		{
			if (owned && Handle != IntPtr.Zero)
			{
				RenderTarget_Destruct(Handle);
			}
			Handle = IntPtr.Zero;
		}
	}
}

/*
 * Wraps one native drawing object behind a Flash-style vector API: fills, line style, moveTo and
 * lineTo paths, clearing, anti-aliasing, hit testing and rendering. The public constructor creates
 * the native object, every method forwards the handle through Self, and with default construction
 * Dispose destroys it, after which calls throw ObjectDisposedException. Colors are passed by the
 * address of a local copy, while bitmap, matrix and gradient data arrive as raw pointers owned by
 * the caller.
 */
#pragma warning disable 109
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class NativeGraphics : IDisposable, INativeReference
	{

		/// <summary>
		/// Fails fast with ObjectDisposedException once CloseHandle has zeroed the handle, instead
		/// of passing a null pointer to the native side.
		/// </summary>
		[TemplateIgnore] IntPtr INativeReference.Self => self == IntPtr.Zero ? throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name)) : self;

		[TemplateIgnore]
		private IntPtr self = IntPtr.Zero;

		/// <summary>
		/// disposed keeps Dispose2 from running twice; autoDestroy false means the native object is
		/// owned elsewhere and is never destroyed here.
		/// </summary>
		private bool disposed = false;
		private bool autoDestroy = true;

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeGraphics_Construct();

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_Render", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_Render(IntPtr self, RenderNativeData data);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_beginFill", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_beginFill(IntPtr self, IntPtr color);

		/// <summary>
		/// U1 marshals the bool as one byte, matching a native one-byte bool instead of the default
		/// four-byte BOOL.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "NativeGraphics_beginBitmapFill", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_beginBitmapFill(IntPtr self, IntPtr bitmapInfo, IntPtr matrix4, [MarshalAs(UnmanagedType.U1)] bool repeat);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_beginGradientFill", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_beginGradientFill(IntPtr self, GradientType type, IntPtr colors, IntPtr ratios, int colorCount, IntPtr matrix4);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_endFill", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_endFill(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_lineStyle", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_lineStyle(IntPtr self, IntPtr color, float thickness);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_moveTo", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_moveTo(IntPtr self, float x, float y);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_lineTo", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_lineTo(IntPtr self, float x, float y);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_clear", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_clear(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_enableAntiAliasing", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeGraphics_enableAntiAliasing(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool enable);

		/// <summary>
		/// The result is read back as a single byte as well.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "NativeGraphics_isEnabledAntiAliasing", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool NativeGraphics_isEnabledAntiAliasing(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "NativeGraphics_hitTest", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool NativeGraphics_hitTest(IntPtr self, float x, float y);

		/// <summary>
		/// Calls the virtual ConstructNative, so a subclass can supply its own handle, and whether
		/// it gets destroyed, through InitSelf.
		/// </summary>
		public NativeGraphics()
		{
			ConstructNative();
		}

		protected event Action Disposing;

		/// <summary>
		/// Suppressing finalization for handles not owned here skips the leak warning, since this
		/// object has nothing to release.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero)
			{
				if (autoDestroy)
				{
					NativeGraphics_Destruct(self);
					self = IntPtr.Zero;
				}
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Repeat calls do nothing; Disposing fires only for explicit disposal and before the
		/// handle is destroyed, so handlers can still use Self.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Only warns; the native object is not destroyed from the finalizer.
		/// </summary>
		~NativeGraphics()
		{
			Console.WriteLine("WARNING: Object of type NativeGraphics was not disposed");
			// disposal of managed resources in finalizer is not allowed
		}

		protected virtual void ConstructNative()
		{
			InitSelf(NativeGraphics_Construct());
		}

		public void Render(RenderNativeData data)
		{
			NativeGraphics_Render(((INativeReference)this).Self, data);
		}

		/// <summary>
		/// Takes the address of the by-value parameter, so the native side reads a copy valid for
		/// this call only.
		/// </summary>
		public unsafe void beginFill(Color32 color)
		{
			NativeGraphics_beginFill(((INativeReference)this).Self, (IntPtr)(&color));
		}

		/// <summary>
		/// The bitmap info and matrix pointers pass through unchanged; the caller keeps them valid
		/// for the call.
		/// </summary>
		public void beginBitmapFill(IntPtr bitmapInfo, IntPtr matrix4, [MarshalAs(UnmanagedType.U1)] bool repeat)
		{
			NativeGraphics_beginBitmapFill(((INativeReference)this).Self, bitmapInfo, matrix4, repeat);
		}

		/// <summary>
		/// colorCount travels alongside the raw colors and ratios pointers, which carry no length
		/// of their own.
		/// </summary>
		public void beginGradientFill(GradientType type, IntPtr colors, IntPtr ratios, int colorCount, IntPtr matrix4)
		{
			NativeGraphics_beginGradientFill(((INativeReference)this).Self, type, colors, ratios, colorCount, matrix4);
		}

		public void endFill()
		{
			NativeGraphics_endFill(((INativeReference)this).Self);
		}

		public unsafe void lineStyle(Color32 color, float thickness)
		{
			NativeGraphics_lineStyle(((INativeReference)this).Self, (IntPtr)(&color), thickness);
		}

		public void moveTo(float x, float y)
		{
			NativeGraphics_moveTo(((INativeReference)this).Self, x, y);
		}

		public void lineTo(float x, float y)
		{
			NativeGraphics_lineTo(((INativeReference)this).Self, x, y);
		}

		public void clear()
		{
			NativeGraphics_clear(((INativeReference)this).Self);
		}

		public void enableAntiAliasing([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			NativeGraphics_enableAntiAliasing(((INativeReference)this).Self, enable);
		}

		public bool isEnabledAntiAliasing()
		{
			return NativeGraphics_isEnabledAntiAliasing(((INativeReference)this).Self);
		}

		public bool hitTest(float x, float y)
		{
			return NativeGraphics_hitTest(((INativeReference)this).Self, x, y);
		}

		/// <summary>
		/// Passed by value to beginGradientFill as its underlying int, so Linear is 0 and Radial is
		/// 1; reordering the members changes what the native side receives.
		/// </summary>
		public enum GradientType
		{
			Linear,
			Radial
		}
	}
}

/*
 * Wraps a native bitmap object from the nativeengine library. The constructor calls the virtual
 * ConstructNative, which creates the native object and registers it as owned. Each public method
 * except GetNativeSelf passes the checked pointer from INativeReference.Self to the matching
 * export, so such calls after Dispose throw ObjectDisposedException. Disposal raises Disposing,
 * destroys the owned native object once and zeroes the pointer, while the finalizer only writes a
 * warning.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public class NativeBitmapData : IDisposable, INativeReference
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_Destruct( IntPtr self );
		
		#region Disposable
		[TemplateIgnore(true)]
		IntPtr selfPtr;
		
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self 
		{ 
			get 
			{ 
				if ( selfPtr == IntPtr.Zero )
				{ 
					throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name));
				}
				return selfPtr; 
			} 
		}
		
		/// <summary>
		/// Raised only by an explicit Dispose, before CloseHandle runs, so handlers still see a
		/// live native object.
		/// </summary>
		protected event Action Disposing;	
		
		bool autoDestroy = true;
		
		/// <summary>
		/// Both ConstructNative and subclasses reach ownership through here; passing false makes
		/// disposal leave the native object alive and suppresses the finalizer.
		/// </summary>
		protected void InitSelf( IntPtr _self, bool autoDestroy = true)
		{
			selfPtr = _self;
			this.autoDestroy = autoDestroy;
			if( !autoDestroy )
			{
				System.GC.SuppressFinalize( this );
			}
		}

		private void CloseHandle()
		{
			// Zeroing selfPtr after the destroy call keeps a second CloseHandle from destroying
			// the same native object again.
			if( selfPtr != IntPtr.Zero && autoDestroy )
			{
				NativeBitmapData_Destruct( selfPtr );
				selfPtr = IntPtr.Zero;
			}
		}

		#region IDisposable implementation
		void IDisposable.Dispose()
		{
			Dispose2( true );
			System.GC.SuppressFinalize( this );
		}
		#endregion
			
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}
		
		bool disposed = false;
		protected virtual void Dispose2( bool disposing )
		{
			// Only the first call does any work; the disposing flag gates the Disposing event,
			// while CloseHandle runs either way.
			if( !disposed )
			{
				if (disposing)
				{
					if (Disposing != null)
					{
						Disposing();
					}
				}
				
				// Release unmanaged resources.
				// If disposing is false,
				// only the following code is executed.
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Runs only if finalization was not suppressed by Dispose or by InitSelf with autoDestroy
		/// false; it reports the missed disposal and frees nothing.
		/// </summary>
		~NativeBitmapData()
		{
			System.Console.WriteLine("WARNING: Object of type NativeBitmapData was not disposed");
		}

		#endregion

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr NativeBitmapData_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_Init(IntPtr self, int width, int height, [MarshalAs( UnmanagedType.U1 )] bool transparent);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool NativeBitmapData_InitFromFile(IntPtr self, string path);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool NativeBitmapData_InitFromTexture(IntPtr self, IntPtr glitchTexture);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr NativeBitmapData_GetPath(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int NativeBitmapData_GetWidth(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int NativeBitmapData_GetHeight(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr NativeBitmapData_GetTextureHandle(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr NativeBitmapData_GetBitmapInfoHandle(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_BeginBufferedRender(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_EndBufferedRender(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_RenderList(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_Render(IntPtr self, RenderNativeData data);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_RenderAlphaMask(IntPtr self, RenderNativeData data, RenderNativeData maskData, IntPtr maskBitmapData);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_Clear(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_FillRect(IntPtr self, float x, float y, float w, float h, IntPtr color);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		unsafe static extern void NativeBitmapData_SetRegion(IntPtr self, IntPtr uvMin, IntPtr uvMax);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeBitmapData_SetDisplaySize (IntPtr self, int width, int height);
		
		/// <summary>
		/// The virtual call runs before any derived constructor body, so an override cannot rely on
		/// state that the body sets.
		/// </summary>
		public NativeBitmapData()
		{
			ConstructNative();
		}

		/// <summary>
		/// Returns the raw pointer without the disposal check, so after Dispose it yields
		/// IntPtr.Zero instead of throwing.
		/// </summary>
		public IntPtr GetNativeSelf()
		{
			return selfPtr;
		}
		
		// Used when deriving this class in C#
		protected virtual void ConstructNative () {
			InitSelf(NativeBitmapData_Construct(), true);
		}

		public void Init(int width, int height, [MarshalAs( UnmanagedType.U1)] bool transparent)
		{
			NativeBitmapData_Init(((INativeReference)this).Self, width, height, transparent);
		}

		public bool InitFromFile(string path)
		{
			// The result is the native success flag, marshalled from a single byte.
			return NativeBitmapData_InitFromFile(((INativeReference)this).Self, path);
		}

		public bool InitFromTexture(IntPtr glitchTexture)
		{
			return NativeBitmapData_InitFromTexture(((INativeReference)this).Self, glitchTexture);
		}

		public string GetPath()
		{
			// PtrToStringAnsi copies the native characters into a managed string and yields null
			// when the native side returns a zero pointer.
			return Marshal.PtrToStringAnsi(NativeBitmapData_GetPath(((INativeReference)this).Self));
		}

		public int GetWidth()
		{
			return NativeBitmapData_GetWidth(((INativeReference)this).Self);
		}

		public int GetHeight()
		{
			return NativeBitmapData_GetHeight(((INativeReference)this).Self);
		}

		public IntPtr GetTextureHandle()
		{
			return NativeBitmapData_GetTextureHandle(((INativeReference)this).Self);
		}

		public IntPtr GetBitmapInfoHandle()
		{
			return NativeBitmapData_GetBitmapInfoHandle(((INativeReference)this).Self);
		}

		public void BeginBufferedRender()
		{
			NativeBitmapData_BeginBufferedRender(((INativeReference)this).Self);
		}

		public void EndBufferedRender()
		{
			NativeBitmapData_EndBufferedRender(((INativeReference)this).Self);
		}

		public void RenderList()
		{
			NativeBitmapData_RenderList(((INativeReference)this).Self);
		}

		public void Render(RenderNativeData data)
		{
			NativeBitmapData_Render(((INativeReference)this).Self, data);
		}

		public void RenderAlphaMask(RenderNativeData data, RenderNativeData maskData, IntPtr maskBitmapData)
		{
			NativeBitmapData_RenderAlphaMask(((INativeReference)this).Self, data, maskData, maskBitmapData);
		}
		
		public void Clear()
		{
			NativeBitmapData_Clear(((INativeReference)this).Self);
		}
		
		public unsafe void FillRect(float x, float y, float w, float h, Color32 color)
		{
			// color is a by-value copy on this method's stack, so the pointer handed to the native
			// side is valid only for the duration of the call.
			NativeBitmapData_FillRect(((INativeReference)this).Self, x, y, w, h, new IntPtr(&color));
		}


		public unsafe void SetRegion(Vector2 uvMin, Vector2 uvMax)
		{
			// As in FillRect, both pointers refer to stack copies of the arguments and stop being
			// valid once this call returns.
			NativeBitmapData_SetRegion(((INativeReference)this).Self, new IntPtr(&uvMin), new IntPtr(&uvMax));
		}

		public void SetDisplaySize(int width, int height)
		{
			NativeBitmapData_SetDisplaySize(((INativeReference)this).Self, width, height);
		}
	}
}

/*
 * Exposes a native animation set to managed code: each public method passes the stored native
 * pointer through a protected static helper to an export of the nativeengine library. The members
 * let callers add ColladaDatabase libraries, compile the set and create animators, which come back
 * as raw pointers. Disposal raises Disposing, destroys the native set once and zeroes the pointer
 * that INativeReference.Self returns.
 */
using System;
using System.Runtime.InteropServices;

using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Collections;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Wraps a native animation set. The constructor stores the native pointer in handle and
	/// hands it to InitSelf as selfPtr, which disposal destroys.
	/// </summary>
	public class AnimationSet : IDisposable, INativeReference
	{
		/// <summary>
		/// Pointer used by every forwarding method; it is assigned only in the constructor and,
		/// unlike selfPtr, is never cleared by disposal.
		/// </summary>
		IntPtr handle;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimationSet_Destruct (IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimationSet_Create_private ();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimationSet_AddAnimationLibrary_private (IntPtr animationSet, IntPtr animationDatabase);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimationSet_Compile_private (IntPtr animationSet);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimationSet_CreateAnimator_private (IntPtr animationSet);

		public AnimationSet ()
		{
			handle = Create_private ();
			InitSelf( handle );
		}

		public void AddAnimationLibrary(ColladaDatabase database)
		{
			AddAnimationLibrary_private(handle, database.Handle);
		}

		public void Compile()
		{
			Compile_private(handle);
		}

		public IntPtr CreateAnimator()
		{
			// The animator comes back as a raw pointer; this class neither tracks it nor releases
			// it.
			return CreateAnimator_private(handle);
		}

		public IntPtr Handle {
			get {
				return handle;
			}
		}
		#region Disposable
		[TemplateIgnore(true)]
		IntPtr selfPtr;
		
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self 
		{ 
			get 
			{ 
				// CloseHandle zeroes selfPtr after destroying the native object, so any use of
				// Self after Dispose throws here instead of returning a stale pointer.
				if ( selfPtr == IntPtr.Zero )
				{ 
					throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name));
				}
				return selfPtr; 
			} 
		}
		
		/// <summary>
		/// Raised only from an explicit Dispose, and before the native object is destroyed, so
		/// handlers can still reach it.
		/// </summary>
		protected event Action Disposing;	
		
		bool autoDestroy = true;
		
		protected void InitSelf( IntPtr _self, bool autoDestroy = true)
		{
			selfPtr = _self;
			this.autoDestroy = autoDestroy;
			// With autoDestroy false the native object is not owned: CloseHandle skips the destroy
			// call and the finalizer is suppressed.
			if( !autoDestroy )
			{
				System.GC.SuppressFinalize( this );
			}
		}

		private void CloseHandle()
		{
			if( selfPtr != IntPtr.Zero && autoDestroy )
			{
				AnimationSet_Destruct( selfPtr );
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
			// The disposed flag turns every Dispose call after the first into a no-op.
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
		/// Runs only when neither Dispose nor InitSelf with autoDestroy false suppressed
		/// finalization; it reports the missed disposal on the console and calls no native
		/// function.
		/// </summary>
		~AnimationSet()
		{
			System.Console.WriteLine("WARNING: Object of type AnimationSet was not disposed");
		}

		#endregion
		protected static IntPtr Create_private()
		{
			return  AnimationSet_Create_private();
		}

		protected static void AddAnimationLibrary_private(IntPtr animationSet, IntPtr animationDatabase)
		{
			AnimationSet_AddAnimationLibrary_private(animationSet, animationDatabase);
		}

		protected static void Compile_private(IntPtr animationSet)
		{
			AnimationSet_Compile_private(animationSet);
		}

		protected static IntPtr CreateAnimator_private(IntPtr animationSet)
		{
			return AnimationSet_CreateAnimator_private(animationSet);
		}
	}
}

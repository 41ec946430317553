/*
 * Wraps a native ColladaManager object from the nativeengine library and forwards each public call
 * to it through P/Invoke. The constructor creates the native object and stores its handle. Every
 * forwarding method reads the handle through INativeReference.Self, which throws once the handle
 * has been cleared. As an engine system, it listens for GameApplication data changes between
 * OnCreate and OnDestroy and releases the database of each changed file.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public class ColladaManager : ISystem, INativeReference, IDisposable
	{
		/// <summary>
		/// Native handle. IntPtr.Zero marks it as destroyed, and Self turns that into an
		/// ObjectDisposedException.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Guards Dispose2 so the Disposing handlers and native destruction run at most once.
		/// </summary>
		private bool disposed = false;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaManager_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaManager_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaManager_GetDatabase(IntPtr self, string fileName, IntPtr factory);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaManager_GetDatabase0(IntPtr self, string fileName);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaManager_ReleaseDatabase(IntPtr self, string fileName);

		/// <summary>
		/// Booleans in these imports are passed as single bytes (U1).
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaManager_ReleaseDatabase0(IntPtr self, string fileName, [MarshalAs(UnmanagedType.U1)] bool forceRemoveFromCache);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaManager_ReleaseAllDatabases(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaManager_ReleaseAllDatabases0(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool clearAllDatabase);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaManager_KeepInCache(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool keep);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ColladaManager_IsCacheActivated(IntPtr self);

		/// <summary>
		/// When false, this wrapper does not own the native object. CloseHandle then leaves it
		/// alive and keeps the handle set, so Self still returns it after Dispose.
		/// </summary>
		private bool autoDestroy = true;

		[Ixtarex.Util.PreserveAttribute]
		public ColladaManager()
		{
			ConstructNative();
		}

		void ISystem.OnCreate()
		{
			GameApplication.Instance.DataChanged += FileSystem_DataChanged;
		}

		void ISystem.OnDestroy()
		{
			GameApplication.Instance.DataChanged -= FileSystem_DataChanged;
		}

		void ISystem.OnUpdate(double dt)
		{
		}

		private void FileSystem_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
		{
			// Uses the one-argument overload, so the database for the reported file path is
			// released with the native default behaviour.
			ReleaseDatabase(e.FilePath);
		}

		[Ixtarex.Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			
			// A non-owning wrapper has nothing to destroy, so its finalizer warning is suppressed.
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}
		
		private void CloseHandle()
		{
			if ((self != IntPtr.Zero) && autoDestroy)
			{
				ColladaManager_Destruct(self);
				// Clearing the handle makes later calls through Self throw instead of passing a
				// destroyed pointer to native code.
				self = IntPtr.Zero;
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
		
		protected virtual void Dispose2(bool disposing)
		{
			if(!this.disposed)
			{
				// Disposing handlers are raised only when disposing is true. The handle is closed
				// either way.
				if(disposing)
				{
					var handler = Disposing;
					if ( handler!=null)
						handler();
				}
				CloseHandle();
				disposed = true;
			}
		}
		
		~ColladaManager()
		{
			// The finalizer only prints this warning. The native object is destroyed solely
			// through Dispose.
			System.Console.WriteLine("WARNING: Object of type ColladaManager was not disposed");
		}
					
		/// <summary>
		/// Called from the base constructor, so an override runs before the subclass constructor
		/// body and must not rely on fields that body sets.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf(ColladaManager_Construct());
		}

		public IntPtr GetDatabase(string fileName, IntPtr factory)
		{
			return ColladaManager_GetDatabase(((INativeReference)this).Self, fileName, factory);
		}

		public IntPtr GetDatabase(string fileName)
		{
			return ColladaManager_GetDatabase0(((INativeReference)this).Self, fileName);
		}

		public void ReleaseDatabase(string fileName)
		{
			ColladaManager_ReleaseDatabase(((INativeReference)this).Self, fileName);
		}

		public void ReleaseDatabase(string fileName, [MarshalAs(UnmanagedType.U1)] bool forceRemoveFromCache)
		{
			ColladaManager_ReleaseDatabase0(((INativeReference)this).Self, fileName, forceRemoveFromCache);
		}

		public void ReleaseAllDatabases()
		{
			ColladaManager_ReleaseAllDatabases(((INativeReference)this).Self);
		}

		public void ReleaseAllDatabases([MarshalAs(UnmanagedType.U1)] bool clearAllDatabase)
		{
			ColladaManager_ReleaseAllDatabases0(((INativeReference)this).Self, clearAllDatabase);
		}

		public void KeepInCache([MarshalAs(UnmanagedType.U1)] bool keep)
		{
			ColladaManager_KeepInCache(((INativeReference)this).Self, keep);
		}

		public bool IsCacheActivated()
		{
			return ColladaManager_IsCacheActivated(((INativeReference)this).Self);
		}
	}
}

/*
 * Bridges managed code to a native Flash renderer and keeps the managed registries around it:
 * loaded SWF files, a class-name-to-definition table merged across them, native objects tied to
 * weakly held owners, dirty bitmaps and timers. A single lazily created instance builds its native
 * handle first, then loads the default file and hands that file's handle to the native side.
 * Loading and unloading files go through the application's Context.Send. GarbageNativeObjects,
 * ProcessDirtyBitmapData and UpdateActiveTimers act only when called, using elapsed time or state
 * queued between calls. Disposal tears down registered native objects and files before the native
 * engine itself, and the rendering methods forward the handle to native exports.
 */
#pragma warning disable 109
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Templates;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine
{
	public class FlashEngine : IDisposable, INativeReference
	{
		private static FlashEngine instance;
		/// <summary>
		/// Created on first access, so the first touch of Instance also does native construction
		/// and loads the default file.
		/// </summary>
		public static FlashEngine Instance { get {
				if (instance == null) {
					instance = new FlashEngine();
				}
				return instance;
			}
		}

		public event EventHandler ObjectCreated;

		/// <summary>
		/// Summed frame time since the last weak-owner sweep; reset to zero once it reaches
		/// gcIntervalMS.
		/// </summary>
		TimeSpan gcTimeAccumulator;
		const int gcIntervalMS = 2000; // 2 sec intervals, this should get enough reation on menus vs the GC allocation

		SWFFile defaultSWFFile;
		public SWFFile DefaultSWFFile {get{return defaultSWFFile;}
			private set{ defaultSWFFile = value;}}

		/// <summary>
		/// Merged classes from all the loaded swf files. This way we don't have to keep multiple swf files loaded in
		/// memory unless there are actual character instances derived from them.
		/// </summary>
		Dictionary<string, CharacterDefinition> mergedClassMap =
			new Dictionary<string, CharacterDefinition>();
		/// <summary>
		/// Loaded files keyed by the name given to GetFile; the default file sits here too, under
		/// the name the constructor passes to AddFile.
		/// </summary>
		Dictionary<string, SWFFile> swfFiles =
			new Dictionary<string, SWFFile>();

		// could also just use a collection here, don't think we need a key for the swfFile in this case
		Dictionary<IDisposable, WeakReference> nativeObjects =
			new Dictionary<IDisposable, WeakReference>();

		/// <summary>
		/// Native objects waiting to be dropped from nativeObjects; filled by the sweep and by
		/// DisposeNativeObjectDeferred, drained on every GarbageNativeObjects call, and guarded by
		/// the nativeObjects lock.
		/// </summary>
		List<IDisposable> disposedNativeObject = new List<IDisposable>();

		/// <summary>
		/// A set, so a bitmap queued several times between passes is rendered once by
		/// ProcessDirtyBitmapData.
		/// </summary>
		HashSet<BitmapData> dirtyBitmapDatas = new HashSet<BitmapData>();

		/// <summary>
		/// Weak references so registering a timer does not keep it alive; timers that have been
		/// collected are pruned in UpdateActiveTimers.
		/// </summary>
		List<WeakReference<Timer>> activeTimers = new List<WeakReference<Timer>>();

		/// <summary>
		/// Order matters: ConstructNative must set the handle before SetDefaultFile_private reads
		/// Self, which would otherwise throw ObjectDisposedException; subscribing to Disposing here
		/// makes Dispose release the managed registries before the native handle is destroyed.
		/// </summary>
		FlashEngine()
		{
			ConstructNative();
			Disposing += FlashEngine_Disposing;

			AddFile("", out defaultSWFFile);

			SetDefaultFile_private(((INativeReference)defaultSWFFile).Self);
		}

		void FlashEngine_Disposing()
		{
			// Disposes every registered native object whether or not its owner is still alive,
			// then empties the registry.
			foreach (IDisposable n in nativeObjects.Keys)
			{
				n.Dispose();
			}
			nativeObjects.Clear();

			// ToArray snapshots the files so removals from swfFiles during the loop, such as
			// UnregisterFile makes, don't break enumeration.
			foreach (SWFFile f in swfFiles.Values.ToArray())
			{
				f.Dispose();
			}
		}

		/// <summary>
		/// Has no body; reaching it through Instance is what constructs the engine.
		/// </summary>
		public void EnsureInitialized()
		{
		}

		public void OnObjectCreated(object source)
		{
			ObjectCreated?.Invoke(source, EventArgs.Empty);
		}

		/// <summary>
		/// Ties a native object to an owner held only weakly; once the owner is collected, the next
		/// sweep in GarbageNativeObjects disposes the object. Registering the same object twice
		/// throws ArgumentException from Dictionary.Add.
		/// </summary>
		public void RegisterNativeObject(IDisposable nativeObject, object owner)
		{
			lock(nativeObjects)
			{
				nativeObjects.Add(nativeObject, new WeakReference(owner));
			}
		}

		/// <summary>
		/// Disposes and unregisters in one step under the lock; for an object that was never
		/// registered, Remove simply returns false.
		/// </summary>
		public void DisposeNativeObject(IDisposable nativeObject)
		{
			lock(nativeObjects)
			{
				nativeObject.Dispose();
				nativeObjects.Remove(nativeObject);
			}
		}

		/// <summary>
		/// Only queues the object under the lock; the next GarbageNativeObjects call drops it from
		/// the registry.
		/// </summary>
		public void DisposeNativeObjectDeferred(IDisposable nativeObject)
		{
			lock(nativeObjects)
			{
				disposedNativeObject.Add(nativeObject);
			}
		}

		/// <summary>
		/// Sweeps at most once per gcIntervalMS of accumulated frame time, but drains the pending
		/// list on every call. Example: at 16 ms per frame the accumulator reaches 2000 on the
		/// 125th call, so owners collected in between are found then and the accumulator restarts
		/// at zero.
		/// </summary>
		public void GarbageNativeObjects()
		{
			gcTimeAccumulator += TimeSpan.FromMilliseconds(GameApplication.Instance.ApplicationDeltaTime.Milliseconds);
			if(gcTimeAccumulator.TotalMilliseconds >= gcIntervalMS)
			{
				gcTimeAccumulator = new TimeSpan();
				lock(nativeObjects)
				{
					// Dead entries are disposed here but only queued for removal, since removing
					// from a Dictionary while enumerating it throws InvalidOperationException.
					foreach (KeyValuePair<IDisposable, WeakReference> n in nativeObjects)
					{
						if (!n.Value.IsAlive)
						{
							n.Key.Dispose();
							disposedNativeObject.Add(n.Key);
						}
					}
				}
			}
			// Runs on every call, so deferred entries leave the registry on the next call rather
			// than waiting for the interval.
			lock(nativeObjects)
			{
				foreach (IDisposable n in disposedNativeObject)
				{
					nativeObjects.Remove(n);
				}
				disposedNativeObject.Clear();
			}
		}

		/// <summary>
		/// Throws FileNotFoundException before any lookup if the stream is absent; otherwise the
		/// cached file is returned, or the file is loaded and cached inside the Context.Send
		/// callback, whose captured result is returned.
		/// </summary>
		public SWFFile GetFile(string filename)
		{
			if (!GlfStream.Exists(filename))
			{
				throw new FileNotFoundException(filename);
			}

			SWFFile result = null;
			GameApplication.Instance.Context.Send((_) => {
				if (!swfFiles.TryGetValue(filename, out result)) {
					AddFile(filename, out result);
				}}, null);

			return result;
		}

		/// <summary>
		/// Removes this file's class names from the merged table only where the stored definition
		/// came from this file.
		/// </summary>
		internal void UnregisterFile(SWFFile swfFile)
		{
			// Example: files A then B both map "Button"; AddFile kept A's definition, so
			// unregistering B finds a different reference and leaves A's entry, while
			// unregistering A removes the name even though B also defines it. The keys are copied
			// with ToList before iterating.
			GameApplication.Instance.Context.Send((_) =>
			{
				foreach (int i in swfFile.symbolMapping.Keys.ToList())
				{
					string s = swfFile.symbolMapping[i];
					CharacterDefinition current;
					if (swfFile.definitions.ContainsKey(i) && mergedClassMap.TryGetValue(s, out current) && ReferenceEquals(current, swfFile.definitions[i]))
						mergedClassMap.Remove(s);
				}
				swfFiles.Remove(swfFile.filename);
			}, null);
		}

		/// <summary>
		/// The first file to map a class name wins; later files with the same name are ignored for
		/// that name, and symbols without a definition are skipped. Adding a filename already
		/// present throws, which GetFile avoids by checking swfFiles first.
		/// </summary>
		private void AddFile(string fileName, out SWFFile swfFile)
		{
			swfFile = new SWFFile(fileName);
			swfFiles.Add(fileName, swfFile);
			foreach (int i in swfFile.symbolMapping.Keys)
			{
				string cname = swfFile.symbolMapping[i];
				if (swfFile.definitions.ContainsKey(i))
				{
					CharacterDefinition d = swfFile.definitions[i];
					if (!mergedClassMap.ContainsKey(cname))
						mergedClassMap.Add(cname, d);
				}
			}
		}

		/// <summary>
		/// Returns null for an unknown name; a null name throws ArgumentNullException from the
		/// dictionary.
		/// </summary>
		public CharacterDefinition GetDefinition(string className)
		{
			CharacterDefinition result = null;
			mergedClassMap.TryGetValue(className, out result);
			return result;
		}

		/// <summary>
		/// Null when no loaded file defines the class; otherwise a new instance from the definition
		/// that won in AddFile.
		/// </summary>
		public DisplayObject CreateDisplayObject(string className)
		{
			CharacterDefinition d = GetDefinition(className);
			if(d == null)
				return null;
			return d.CreateInstance();
		}

		internal void QueueDirtyBitmapData(BitmapData bitmapData)
		{
			if(!dirtyBitmapDatas.Contains(bitmapData))
			{
				dirtyBitmapDatas.Add(bitmapData);
			}
		}

		internal void RemoveDirtyBitmapData(BitmapData bitmapData)
		{
			if(dirtyBitmapDatas.Contains(bitmapData))
			{
				dirtyBitmapDatas.Remove(bitmapData);
			}
		}

		/// <summary>
		/// Renders each queued bitmap once, then empties the set, so a bitmap must be queued again
		/// to render in a later pass.
		/// </summary>
		internal void ProcessDirtyBitmapData()
		{
			foreach(BitmapData b in dirtyBitmapDatas)
			{
				b.RenderList();
			}
			dirtyBitmapDatas.Clear();
		}

		internal void RegisterTimer(Timer t)
		{
			activeTimers.Add(new WeakReference<Timer>(t));
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift unvisited entries; timers registered during
		/// an Update are appended past the current index and wait for the next call.
		/// </summary>
		internal void UpdateActiveTimers(Time deltaTime)
		{
			for (int i = activeTimers.Count-1; i >= 0; i--)
			{
				Timer t = null;
				if(activeTimers[i].TryGetTarget(out t))
					t.Update(deltaTime);
				else
					activeTimers.RemoveAt(i);
			}
		}

		/// <summary>
		/// Throws ObjectDisposedException once CloseHandle has zeroed the handle, so every native
		/// forwarding method below fails fast after disposal instead of passing a null pointer.
		/// </summary>
		[TemplateIgnore]
		IntPtr INativeReference.Self => self == IntPtr.Zero ? throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name)) : self;

		[TemplateIgnore]
		private IntPtr self = IntPtr.Zero;
		protected event Action Disposing;

		private bool disposed = false;
		private bool autoDestroy = true;

		/// <summary>
		/// With autoDestroy false the native object is treated as owned elsewhere: CloseHandle will
		/// not destroy it and the finalizer is suppressed.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if(!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Zeroing self after destruction makes later Self access throw; with autoDestroy false the
		/// handle is left as is, so Self keeps returning it after disposal.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero)
			{
				if (autoDestroy)
				{
					FlashEngine_Destruct(self);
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
		/// The disposed flag makes repeated Dispose calls no-ops; the Disposing event fires only on
		/// explicit disposal, before the handle closes.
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
		/// Only reports the leak; the native handle is not destroyed from here.
		/// </summary>
		~FlashEngine()
		{
			Console.WriteLine("WARNING: Object of type FlashEngine was not disposed");
			// disposal of managed resources in finalizer is not allowed
		}

		protected virtual void ConstructNative()
		{
			InitSelf(FlashEngine_Construct());
		}

		[DllImport("nativeengine", EntryPoint = "FlashEngine_Destruct", CallingConvention = CallingConvention.Cdecl)]
		// Constructors/Destructors require special naming
		private static extern void FlashEngine_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_Construct", CallingConvention = CallingConvention.Cdecl)]
		// Constructors/Destructors require special naming
		private static extern IntPtr FlashEngine_Construct();

        public void BeginSubmitMask()
		{
			FlashEngine_BeginSubmitMask(((INativeReference)this).Self);
		}

        public void EndSubmitMask()
		{
			FlashEngine_EndSubmitMask(((INativeReference)this).Self);
		}

        public void DisableMask()
		{
			FlashEngine_DisableMask(((INativeReference)this).Self);
		}

        public void SetBlendMode(int blendMode)
		{
			FlashEngine_SetBlendMode(((INativeReference)this).Self, blendMode);
		}

        public void AddFilter(IntPtr fParams, IntPtr bParams, int Id)
		{
			FlashEngine_AddFilter(((INativeReference)this).Self, fParams, bParams, Id);
		}

        public void BeginFilter(float x, float y, float width, float height)
		{
			FlashEngine_BeginFilter(((INativeReference)this).Self, x, y, width, height);
		}

        public void EndFilter(float x, float y, float width, float height)
		{
			FlashEngine_EndFilter(((INativeReference)this).Self, x, y, width, height);
		}

        public IntPtr CreateDisplayContext()
		{
			return FlashEngine_CreateDisplayContext(((INativeReference)this).Self);
		}

        public void ReleaseDisplayContext(IntPtr dc)
		{
			FlashEngine_ReleaseDisplayContext(((INativeReference)this).Self, dc);
		}

        public void SetDisplayContext(IntPtr dc)
		{
			FlashEngine_SetDisplayContext(((INativeReference)this).Self, dc);
		}

        public void ExecuteTargetDisplayLists(IntPtr dc)
		{
			FlashEngine_ExecuteTargetDisplayLists(((INativeReference)this).Self, dc);
		}

        public void ExecuteDisplayLists(IntPtr dc)
		{
			FlashEngine_ExecuteDisplayLists(((INativeReference)this).Self, dc);
		}

        public float GetFontMaxScale()
		{
			return FlashEngine_GetFontMaxScale(((INativeReference)this).Self);
		}

        public void SetFontMaxScale(float maxScale)
		{
			FlashEngine_SetFontMaxScale(((INativeReference)this).Self, maxScale);
		}

        public void SetFontScale(float maxScale)
		{
			FlashEngine_SetFontScale(((INativeReference)this).Self, maxScale);
		}

        /// <summary>
        /// Passes the address of a stack local for the native side to write into; the pointer is
        /// valid only during this call, and the filled value is returned by copy.
        /// </summary>
        public unsafe Vector2 GetGlyphTextureCacheSize()
		{
			Vector2 ret = default(Vector2);


			FlashEngine_GetGlyphTextureCacheSize(((INativeReference)this).Self, (IntPtr)(&ret));


			return ret;
		}

        /// <summary>
        /// Passes the address of the parameter's own copy, valid only during the native call.
        /// </summary>
        public unsafe void SetGlyphTextureCacheSize(Vector2 size)
		{
			FlashEngine_SetGlyphTextureCacheSize(((INativeReference)this).Self, (IntPtr)(&size));
		}

        public unsafe Vector2 GetBitmapTextureCacheSize()
		{
			Vector2 ret = default(Vector2);


			FlashEngine_GetBitmapTextureCacheSize(((INativeReference)this).Self, (IntPtr)(&ret));


			return ret;
		}

        public unsafe void SetBitmapTextureCacheSize(Vector2 size)
		{
			FlashEngine_SetBitmapTextureCacheSize(((INativeReference)this).Self, (IntPtr)(&size));
		}

		protected void SetDefaultFile_private(IntPtr file)
		{
			FlashEngine_SetDefaultFile_private(((INativeReference)this).Self, file);
		}

		[DllImport("nativeengine", EntryPoint = "FlashEngine_SetDefaultFile_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_SetDefaultFile_private(IntPtr self, IntPtr file);

		/// <summary>
		/// Each export takes the engine handle first; the Cdecl convention and EntryPoint must
		/// match the native library's exports.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "FlashEngine_BeginSubmitMask", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_BeginSubmitMask(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_EndSubmitMask", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_EndSubmitMask(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_DisableMask", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_DisableMask(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_SetBlendMode", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_SetBlendMode(IntPtr self, int blendMode);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_AddFilter", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_AddFilter(IntPtr self, IntPtr fParams, IntPtr bParams, int Id);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_BeginFilter", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_BeginFilter(IntPtr self, float x, float y, float width, float height);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_EndFilter", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_EndFilter(IntPtr self, float x, float y, float width, float height);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_CreateDisplayContext", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr FlashEngine_CreateDisplayContext(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_ReleaseDisplayContext", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_ReleaseDisplayContext(IntPtr self, IntPtr dc);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_SetDisplayContext", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_SetDisplayContext(IntPtr self, IntPtr dc);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_ExecuteTargetDisplayLists", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_ExecuteTargetDisplayLists(IntPtr self, IntPtr dc);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_ExecuteDisplayLists", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_ExecuteDisplayLists(IntPtr self, IntPtr dc);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_GetFontMaxScale", CallingConvention = CallingConvention.Cdecl)]
		private static extern float FlashEngine_GetFontMaxScale(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_SetFontMaxScale", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_SetFontMaxScale(IntPtr self, float maxScale);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_SetFontScale", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_SetFontScale(IntPtr self, float maxScale);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_GetGlyphTextureCacheSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_GetGlyphTextureCacheSize(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_SetGlyphTextureCacheSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_SetGlyphTextureCacheSize(IntPtr self, IntPtr size);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_GetBitmapTextureCacheSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_GetBitmapTextureCacheSize(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", EntryPoint = "FlashEngine_SetBitmapTextureCacheSize", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlashEngine_SetBitmapTextureCacheSize(IntPtr self, IntPtr size);
	}

}

/*
 * Wraps a native game-option object from the "nativeengine" library and exposes its settings and
 * device details to managed code. As an engine system, on creation it may pass an option JSON
 * asset to the native side, then copies every int, float, boolean and string option into a
 * dictionary. It registers that dictionary with the performance option system as a provider. Each
 * frame it forwards the elapsed time to the native update. Native strings arrive as pointers that
 * are copied into managed strings and then freed, and once the handle is cleared, any wrapper call
 * throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Runtime.Serialization.Json;

namespace Ixtarex.Engine
{
	public class GameOptionManager : ISystem, IPerformanceOptionProvider, IDisposable, INativeReference
	{
		/// <summary>
		/// Marker substring: any string option whose value contains it anywhere is kept out of the
		/// options dictionary by LoadGameOptions.
		/// </summary>
		public string GameOptionsDefaultStringValue { get; set; } = "GAMEOPTION_NONE";
		/// <summary>
		/// Option name to boxed int, float, bool or string value. The provider interface hands out
		/// this same instance, so it is cleared and refilled in place, and a holder of the Options
		/// reference sees the new contents.
		/// </summary>
		private Dictionary<string, object> options = new Dictionary<string, object>();

		/// <summary>
		/// Decides whether CloseHandle destroys the native object. InitSelf overwrites it.
		/// </summary>
		private bool autoDestroy = true;

		[Preserve]
		public GameOptionManager()
		{
			// The native object exists from construction onward, before OnCreate, because every
			// wrapper call reads it through INativeReference.Self.
			ConstructNative();
		}

		/// <summary>
		/// Options are loaded before the provider is added, so the dictionary is already filled
		/// when PerformanceOptionSystem first sees it.
		/// </summary>
		void ISystem.OnCreate()
		{
			LoadGameOptions();
			GameApplication.Instance.GetSystem<PerformanceOptionSystem>().AddProvider(this);
		}

		void ISystem.OnUpdate(double dt)
		{
			// The engine's double delta is narrowed to float for the native update.
			Update_private((float)dt);
		}

		void ISystem.OnDestroy()
		{
			// Only unregisters the provider. The native handle stays alive until Dispose is
			// called.
			GameApplication.Instance.GetSystem<PerformanceOptionSystem>().RemoveProvider(this);
		}

		/// <summary>
		/// Each of these string properties makes a new native call on every read and frees the
		/// returned string, so nothing is cached between reads.
		/// </summary>
		public string DeviceArchitecture => ConvertToString(DeviceArchitecture_private);

		public string DeviceBuildDevice => ConvertToString(DeviceBuildDevice_private);

		public string DeviceBuildProduct => ConvertToString(DeviceBuildProduct_private);

		public string DeviceChipset => ConvertToString(DeviceChipset_private);

		public string DeviceClientId => ConvertToString(DeviceClientId_private);

		public string DeviceFirmware => ConvertToString(DeviceFirmware_private);

		public string DeviceGPU => ConvertToString(DeviceGPU_private);

		public string DeviceId => ConvertToString(DeviceId_private);

		public string DeviceManufacturer => ConvertToString(DeviceManufacturer_private);

		public string DeviceMicroArchitecture => ConvertToString(DeviceMicroArchitecture_private);

		public string DeviceModel => ConvertToString(DeviceModel_private);

		public string DevicePlatform => ConvertToString(DevicePlatform_private);

		public string DeviceSOC => ConvertToString(DeviceSOC_private);

		/// <summary>
		/// Constant asset name, so the empty check in LoadGameOptions always passes and only
		/// GlfStream.Exists decides whether loading goes on.
		/// </summary>
		public string GameOptionsDefaultJson => "GameOptions_android.json";

		//IPerformanceOptionProvider
		IReadOnlyDictionary<string, object> IPerformanceOptionProvider.Options => options;

		/// <summary>
		/// Takes ownership of ptr: it copies the text, then destroys the native string. The pointer
		/// must not be used again or passed here a second time.
		/// </summary>
		private string ConvertToString(IntPtr ptr) {
			string result = MoreMarshal.NativeStringToString(ptr);
			MoreMarshal.DestroyNativeString(ptr);
			return result;
		}

		/// <summary>
		/// On Linux it returns at once and leaves the dictionary untouched. If the native side is
		/// not initialized and the asset is missing, it also returns before Clear, so earlier
		/// contents stay (empty on the first call). If already initialized, the JSON step is
		/// skipped and only the read-back runs.
		/// </summary>
		private void LoadGameOptions(){
			if( PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Linux ) {
				return;
			}

			if ( !IsGameOptionInitialized() )
			{
				string sContent = "";
				if ( !string.IsNullOrEmpty( GameOptionsDefaultJson ) && GlfStream.Exists( GameOptionsDefaultJson ) )
				{
					sContent = AssetStream.ReadAllText( GameOptionsDefaultJson, false );
				}
				else
				{
					return;
				}

				// The client id becomes an empty string when either the definition component or
				// its ClientID is null.
				string gameId = GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameDefinitionComponent?.ClientID ?? "";
				// The JSON text itself is passed, not the asset name.
				InitializeGameOption(sContent, gameId);
			}

			// Cleared only after initialization succeeded or was already done. The loops assign
			// with the indexer in the order int, float, boolean, string, so a name that appears in
			// two lists keeps the later value. Example: "x" as int 3 and as string "hi" ends as
			// "hi". If the string contains the marker, the int 3 stays.
			options.Clear();

			{
			int intOptionsCount = GetIntOptionsCount();
			for (int i = 0; i < intOptionsCount; ++i )
			{
				// The name pointer is freed only after the copied name has been used for the value
				// lookup.
				IntPtr nameptr = GetIntOptionName(i);
				string name = MoreMarshal.NativeStringToString(nameptr);
				// The value is fetched by name, not by index, and stored boxed.
				options[name] = GetOptionInt(name);
				MoreMarshal.DestroyNativeString(nameptr);
			}
			}
			{
			int floatOptionsCount = GetFloatOptionsCount();
			for (int i = 0; i < floatOptionsCount; ++i )
			{
				IntPtr nameptr = GetFloatOptionName(i);
				string name = MoreMarshal.NativeStringToString(nameptr);
				options[name] = GetOptionFloat(name);
				MoreMarshal.DestroyNativeString(nameptr);
			}
			}
			{
			int booleanOptionsCount = GetBooleanOptionsCount();
			for (int i = 0; i < booleanOptionsCount; ++i )
			{
				IntPtr nameptr = GetBooleanOptionName(i);
				string name = MoreMarshal.NativeStringToString(nameptr);
				options[name] = GetOptionBoolean(name);
				MoreMarshal.DestroyNativeString(nameptr);
			}
			}
			{
			int stringOptionsCount = GetStringOptionsCount();
			for (int i = 0; i < stringOptionsCount; ++i )
			{
				IntPtr nameptr = GetStringOptionName(i);
				string name = MoreMarshal.NativeStringToString(nameptr);
				// The value pointer is freed below whether or not the value is stored.
				IntPtr valueptr = GetOptionString(name);
				string value = MoreMarshal.NativeStringToString(valueptr);
				// This is a substring test, so a value like the marker plus a suffix is also
				// dropped.
				if ( !value.Contains( GameOptionsDefaultStringValue ) )
				{
					options[name] = value;
				}
				MoreMarshal.DestroyNativeString(valueptr);
				MoreMarshal.DestroyNativeString(nameptr);
			}
			}
		}

		/// <summary>
		/// Raised at most once, from Dispose2 when called with disposing true. The finalizer never
		/// raises it.
		/// </summary>
		protected event Action Disposing;
		/// <summary>
		/// Native handle. Zero means none was created or it has been destroyed.
		/// </summary>
		[Templates.TemplateIgnore(true)]
		private IntPtr self;
		/// <summary>
		/// Guards Dispose2 so repeated Dispose calls raise Disposing and call CloseHandle only
		/// once.
		/// </summary>
		private bool disposed;
		[Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			// Every wrapper method and property reads the handle here, so all of them throw once
			// self is zero.
			get { if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); return self; }
		}
		/// <summary>
		/// With autoDestroy false, finalization is suppressed and CloseHandle will never destroy
		/// the handle, so this wrapper never frees the native object.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy) GC.SuppressFinalize(this);
		}
		/// <summary>
		/// self is zeroed only when the object is actually destroyed. With autoDestroy false the
		/// handle stays set, and calls keep working after Dispose.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				GameOptionManager_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		void IDisposable.Dispose()
		{
			// Suppressing finalization after Dispose2 keeps the finalizer's warning from printing
			// for a disposed instance.
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The public method routes through the explicit interface method, so both entry points
		/// share one path.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}
		/// <summary>
		/// Virtual so subclasses can add their own cleanup. The disposed flag is set even when
		/// CloseHandle leaves the handle in place.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var handler = Disposing;
					if (handler != null) handler();
				}
				CloseHandle();
				disposed = true;
			}
		}
		/// <summary>
		/// Only logs a warning. It does not call Dispose2, so the native object is released only
		/// through Dispose.
		/// </summary>
		~GameOptionManager()
		{
			Console.WriteLine(string.Format("WARNING: Object of type {0} was not disposed", "GameOptionManager"));
		}
		/// <summary>
		/// Called only from CloseHandle, and only when autoDestroy is set.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void GameOptionManager_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_Construct();
		/// <summary>
		/// Virtual and called from the base constructor, so a subclass override runs before the
		/// subclass's own constructor body and field initializers complete. The handle is
		/// registered with autoDestroy true.
		/// </summary>
		protected virtual void ConstructNative()
		{
			var ret = GameOptionManager_Construct();
			InitSelf(ret);
		}
		/// <summary>
		/// The native bool is marshaled as one byte.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool GameOptionManager_IsGameOptionEnabled(IntPtr self);
		public bool IsGameOptionEnabled()
		{
			return GameOptionManager_IsGameOptionEnabled(((INativeReference)this).Self);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool GameOptionManager_IsGameOptionInitialized(IntPtr self);
		/// <summary>
		/// LoadGameOptions uses this to skip feeding JSON again once the native side holds options.
		/// </summary>
		public bool IsGameOptionInitialized()
		{
			return GameOptionManager_IsGameOptionInitialized(((INativeReference)this).Self);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void GameOptionManager_InitializeGameOption(IntPtr self, string gameoptionsJson, string clientId);
		/// <summary>
		/// Takes JSON content and a client id. LoadGameOptions passes an empty id when none is
		/// defined.
		/// </summary>
		public void InitializeGameOption(string gameoptionsJson, string clientId)
		{
			GameOptionManager_InitializeGameOption(((INativeReference)this).Self, gameoptionsJson, clientId);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetIntOptionsCount(IntPtr self);
		/// <summary>
		/// Each count pairs with the matching name-by-index getter. LoadGameOptions uses indices 0
		/// to count minus 1.
		/// </summary>
		public int GetIntOptionsCount()
		{
			return GameOptionManager_GetIntOptionsCount(((INativeReference)this).Self);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetFloatOptionsCount(IntPtr self);
		public int GetFloatOptionsCount()
		{
			return GameOptionManager_GetFloatOptionsCount(((INativeReference)this).Self);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetBooleanOptionsCount(IntPtr self);
		public int GetBooleanOptionsCount()
		{
			return GameOptionManager_GetBooleanOptionsCount(((INativeReference)this).Self);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetStringOptionsCount(IntPtr self);
		public int GetStringOptionsCount()
		{
			return GameOptionManager_GetStringOptionsCount(((INativeReference)this).Self);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetIntOptionName(IntPtr self, int index);
		/// <summary>
		/// Returns a raw native string the caller must free with MoreMarshal.DestroyNativeString,
		/// as LoadGameOptions does after copying it. The same holds for the other name getters.
		/// </summary>
		public IntPtr GetIntOptionName(int index)
		{
			return GameOptionManager_GetIntOptionName(((INativeReference)this).Self, index);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetFloatOptionName(IntPtr self, int index);
		public IntPtr GetFloatOptionName(int index)
		{
			return GameOptionManager_GetFloatOptionName(((INativeReference)this).Self, index);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetBooleanOptionName(IntPtr self, int index);
		public IntPtr GetBooleanOptionName(int index)
		{
			return GameOptionManager_GetBooleanOptionName(((INativeReference)this).Self, index);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetStringOptionName(IntPtr self, int index);
		public IntPtr GetStringOptionName(int index)
		{
			return GameOptionManager_GetStringOptionName(((INativeReference)this).Self, index);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetOptionInt(IntPtr self, string pref);
		/// <summary>
		/// Looks up by option name, so a name from GetIntOptionName can be fed straight back here.
		/// </summary>
		public int GetOptionInt(string pref)
		{
			return GameOptionManager_GetOptionInt(((INativeReference)this).Self, pref);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern float GameOptionManager_GetOptionFloat(IntPtr self, string pref);
		public float GetOptionFloat(string pref)
		{
			return GameOptionManager_GetOptionFloat(((INativeReference)this).Self, pref);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool GameOptionManager_GetOptionBoolean(IntPtr self, string pref);
		public bool GetOptionBoolean(string pref)
		{
			return GameOptionManager_GetOptionBoolean(((INativeReference)this).Self, pref);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetOptionString(IntPtr self, string pref);
		/// <summary>
		/// Unlike the numeric getters, this returns a native string pointer owned by the caller,
		/// who must convert and then destroy it.
		/// </summary>
		public IntPtr GetOptionString(string pref)
		{
			return GameOptionManager_GetOptionString(((INativeReference)this).Self, pref);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetLoadedProfileName(IntPtr self, string profileType);
		/// <summary>
		/// Also returns a caller-owned native string pointer. Nothing in this class converts or
		/// frees it.
		/// </summary>
		public IntPtr GetLoadedProfileName(string profileType)
		{
			return GameOptionManager_GetLoadedProfileName(((INativeReference)this).Self, profileType);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceId_private(IntPtr self);
		/// <summary>
		/// These protected pointer properties each return a fresh native string on every read. The
		/// public string properties above wrap them with ConvertToString, which frees the string.
		/// </summary>
		protected IntPtr DeviceId_private
		{
			get { return GameOptionManager_GetDeviceId_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceClientId_private(IntPtr self);
		protected IntPtr DeviceClientId_private
		{
			get { return GameOptionManager_GetDeviceClientId_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceManufacturer_private(IntPtr self);
		protected IntPtr DeviceManufacturer_private
		{
			get { return GameOptionManager_GetDeviceManufacturer_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceModel_private(IntPtr self);
		protected IntPtr DeviceModel_private
		{
			get { return GameOptionManager_GetDeviceModel_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDevicePlatform_private(IntPtr self);
		protected IntPtr DevicePlatform_private
		{
			get { return GameOptionManager_GetDevicePlatform_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceGPU_private(IntPtr self);
		protected IntPtr DeviceGPU_private
		{
			get { return GameOptionManager_GetDeviceGPU_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetDeviceCPUNumCores(IntPtr self);
		/// <summary>
		/// The numeric device properties return plain ints, so nothing needs freeing.
		/// </summary>
		public int DeviceCPUNumCores
		{
			get { return GameOptionManager_GetDeviceCPUNumCores(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetDeviceCPUMaxFrequency(IntPtr self);
		public int DeviceCPUMaxFrequency
		{
			get { return GameOptionManager_GetDeviceCPUMaxFrequency(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceBuildDevice_private(IntPtr self);
		protected IntPtr DeviceBuildDevice_private
		{
			get { return GameOptionManager_GetDeviceBuildDevice_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceBuildProduct_private(IntPtr self);
		protected IntPtr DeviceBuildProduct_private
		{
			get { return GameOptionManager_GetDeviceBuildProduct_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceChipset_private(IntPtr self);
		protected IntPtr DeviceChipset_private
		{
			get { return GameOptionManager_GetDeviceChipset_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceArchitecture_private(IntPtr self);
		protected IntPtr DeviceArchitecture_private
		{
			get { return GameOptionManager_GetDeviceArchitecture_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceMicroArchitecture_private(IntPtr self);
		protected IntPtr DeviceMicroArchitecture_private
		{
			get { return GameOptionManager_GetDeviceMicroArchitecture_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceFirmware_private(IntPtr self);
		protected IntPtr DeviceFirmware_private
		{
			get { return GameOptionManager_GetDeviceFirmware_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetDeviceTotalMemory(IntPtr self);
		public int DeviceTotalMemory
		{
			get { return GameOptionManager_GetDeviceTotalMemory(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetDevicePixelWidth(IntPtr self);
		public int DevicePixelWidth
		{
			get { return GameOptionManager_GetDevicePixelWidth(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetDevicePixelHeight(IntPtr self);
		public int DevicePixelHeight
		{
			get { return GameOptionManager_GetDevicePixelHeight(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr GameOptionManager_GetDeviceSOC_private(IntPtr self);
		protected IntPtr DeviceSOC_private
		{
			get { return GameOptionManager_GetDeviceSOC_private(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetDeviceGraphicsFeatureLevel(IntPtr self);
		public int DeviceGraphicsFeatureLevel
		{
			get { return GameOptionManager_GetDeviceGraphicsFeatureLevel(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int GameOptionManager_GetDeviceTotalStorageSize(IntPtr self);
		public int DeviceTotalStorageSize
		{
			get { return GameOptionManager_GetDeviceTotalStorageSize(((INativeReference)this).Self); }
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void GameOptionManager_Update_private(IntPtr self, float dt);
		/// <summary>
		/// Called every frame through ISystem.OnUpdate, with the delta already narrowed to float.
		/// </summary>
		protected void Update_private(float dt)
		{
			GameOptionManager_Update_private(((INativeReference)this).Self, dt);
		}

	}
}

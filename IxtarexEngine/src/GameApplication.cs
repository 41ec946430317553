/*
 * Runs the engine's application object: it wraps a native application handle, keeps a registry of
 * engine systems, owns the list of worlds and drives the per-frame update and render loop. Native
 * code calls _UpdateWorlds every frame. That call first applies queued system additions and
 * removals, then runs items posted to Context, updates each world, and then renders either inline
 * or by handing work to a render thread through RenderContext. The constructor's order matters:
 * the native object, then Instance, then systems, then game-definition reads, then the first world
 * and its level. Dispose runs the Disposing handler, which tears down worlds, the loading pool,
 * the context, native state and systems, and then destructs the native handle.
 */
using Ixtarex.Identity;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using Ixtarex.Logs;
using Ixtarex.Collections;
using Ixtarex.Authentication;
using System.Collections.Generic;
using Ixtarex.Localization;
using Ixtarex.Network;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine.Graphics;
using System.Diagnostics;
using System.Text;
using ThreadPool = Ixtarex.Util.ThreadPool;

namespace Ixtarex.Engine
{
	/// <summary>
	/// There is one application object: the constructor sets the static Instance, which native
	/// callbacks and static helpers read, and Destroy disposes it and clears Instance again.
	/// </summary>
	public class GameApplication : IDisposable, INativeReference
	{
		public string Facebook { get; internal set; } = "";

		public string GameApi { get; internal set; } = "";

		public string GameCenter { get; internal set; } = "";

		public string GameCircle { get; internal set; } = "";

		public string Msn { get; internal set; } = "";

		public string GLLive { get; internal set; } = "";

		/// <summary>
		/// Queue of delegates meant for the rendering side. In None mode Render drains it inline
		/// with ExecuteItems; otherwise it is passed to the RenderThread created when a threaded
		/// mode is applied.
		/// </summary>
		public GameSynchronizationContext RenderContext { get; } = new GameSynchronizationContext();

		/// <summary>
		/// The editor always starts without a render thread; the setter below also forces None in
		/// the editor.
		/// </summary>
		private RenderThreadMode renderThreadMode = MainLoop.IsEditor ? RenderThreadMode.None : RenderThreadMode.Swap;

		/// <summary>
		/// Types queued by AddSystem; they are only instantiated on the next CreatePendingSystems
		/// call.
		/// </summary>
		private List<Type> systemsToAdd = new List<Type>();

		/// <summary>
		/// Types queued for teardown; DestroyPendingSystems resolves them through systemMap, so
		/// each must name a live system.
		/// </summary>
		private List<Type> systemsToRemove = new List<Type>();

		/// <summary>
		/// Creation order of live systems, which is also the order OnUpdate is called in each
		/// frame.
		/// </summary>
		private List<ISystem> systems = new List<ISystem>();

		/// <summary>
		/// Keyed by each system's exact runtime type, so GetSystem&lt;T&gt; only finds a system by
		/// its concrete type. Adding a second system of the same type throws at Dictionary.Add.
		/// </summary>
		private Dictionary<Type, ISystem> systemMap = new Dictionary<Type, ISystem>();

		/// <summary>
		/// Installed as the constructing thread's SynchronizationContext; items posted to it run in
		/// UpdateWorlds before the worlds update.
		/// </summary>
		public GameSynchronizationContext Context { get; } = new GameSynchronizationContext();

		/// <summary>
		/// The first entry is what World returns when no world has been set explicitly.
		/// </summary>
		public ObservableList<World> Worlds = new ObservableList<World>();

		/// <summary>
		/// Callback that native code uses to log. Native Fatal, Error, Warning and Debug map to the
		/// managed level of the same name; any other level, Info included, is logged as Info.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(Logger.LogFunction))]
		private static void NativeLog(Logger.LogLevel logLevel, string category, string log)
		{
			LogLevel managedLevel = LogLevel.Info;
			switch (logLevel)
			{
			case Logger.LogLevel.Fatal:
				managedLevel = LogLevel.Fatal;
				break;
			case Logger.LogLevel.Error:
				managedLevel = LogLevel.Error;
				break;
			case Logger.LogLevel.Warning:
				managedLevel = LogLevel.Warning;
				break;
			case Logger.LogLevel.Debug:
				managedLevel = LogLevel.Debug;
				break;
			}
			Log.AddEntry(managedLevel, log, category, null, null);
		}

		/// <summary>
		/// The native call returns an int, which is cast directly to the enum.
		/// </summary>
		public ReachabilityStatus GetReachabilityStatus()
		{
			return (ReachabilityStatus)GetReachabilityStatus_private();
		}

		/// <summary>
		/// Static shortcut that needs Instance to exist and a FileSystemManager to be registered;
		/// otherwise GetSystem yields null and the call throws.
		/// </summary>
		public static string GetRelativeToDataPath(string absolutePath)
		{
			return Instance.GetSystem<FileSystemManager>().GetRelativeToDataPath(absolutePath);
		}

		public static string GetAbsolutePath(string relativeToDataPath)
		{
			return Instance.GetSystem<FileSystemManager>().GetAbsolutePath(relativeToDataPath);
		}

		/// <summary>
		/// Runs from Dispose2 before CloseHandle, so the native handle is still valid here. That
		/// matters because Destroy_private and the RemoveSystem_private calls made by
		/// DestroySystems both go through Self.
		/// </summary>
		private void GameApplication_Disposing()
		{
			// The worlds are copied to an array first, so the list is already empty while each
			// world is being disposed.
			World[] worldsToDispose = Worlds.ToArray();
			Worlds.Clear();
			foreach (World world in worldsToDispose)
			{
				world.Dispose();
			}
			loadingThreadPool?.Dispose();
			loadingThreadPool = null;
			Context.Dispose();
			GameLog.RemoveLoggers();
			Destroy_private();
			DestroySystems();
		}

		/// <summary>
		/// In AutoMake builds, this subscription lets a changed data file reach Texture so it can
		/// react to that path.
		/// </summary>
		private void GameApplication_DataChanged(object sender, DataChangedEventArgs e)
		{
			Texture.OnDataChanged(e.FilePath);
		}

		/// <summary>
		/// The delegates handed to native code are kept in static fields so they stay reachable and
		/// are not collected while native code may still call them.
		/// </summary>
		private static Logger.LogFunction NativeLogDelegate = NativeLog;

		private static UpdateWorldsFunction _UpdateWorldsDelegate = _UpdateWorlds;

		private static AppMinimizedFunction _AppMinimizedDelegate = _OnAppMinimized;

		private static AppResumedFunction _OnAppResumedDelegate = _OnAppResumed;

		private static AppFocusLostFunction _OnAppFocusLostDelegate = _OnAppFocusLost;

		private static AppFocusGainedFunction _OnAppFocusGainedDelegate = _OnAppFocusGained;

		private static SignalTaskFunction _SignalTaskDelegate = _SignalTask;

		private GameDefinitionComponent defs;

		/// <summary>
		/// Cached lazily. If GameDefinition or its component is missing, null is returned and defs
		/// stays null, so the next access looks it up again.
		/// </summary>
		public GameDefinitionComponent Defs => defs ?? (defs = GameDefinition?.GetComponent<GameDefinitionComponent>());

		/// <summary>
		/// Prefers a positive age from the CRM AdsComponent and otherwise reads "age" from local
		/// storage, defaulting to 0. For example, a component age of null with a stored age of 25
		/// gives 25; with no local storage, the result is the component age or 0.
		/// </summary>
		public int Age
		{
			get
			{
				AdsComponent userComponent = World.GetCRM()?.GetUserComponent<AdsComponent>();
				if ((userComponent != null && userComponent.Age.HasValue && userComponent.Age > 0) || World.GetLocalStorage() == null)
				{
					return userComponent?.Age ?? 0;
				}
				return World.GetLocalStorage().Get("age", 0);
			}
		}

		/// <summary>
		/// Gives the profile alias only when the synchronization says this is a client or a server
		/// slave; in every other case it is empty. GetSynchronization is not null-checked.
		/// </summary>
		public string Alias
		{
			get
			{
				string result = "";
				if (World.GetSynchronization().IsClient || World.GetSynchronization().IsServerSlave)
				{
					result = (World.GetProfileManager()?.GetUserComponent<MainProfileComponent>()?.Alias ?? "");
				}
				return result;
			}
		}

		public string AndroidHDIDFV => PlatformInfo.GetHDIDFV();

		public string AndroidUDID => PlatformInfo.GetAndroidID();

		public string AndroidUID => PlatformInfo.GetSerial();

		/// <summary>
		/// Unlike the neighbouring properties, GetAuthentication is dereferenced without a null
		/// check.
		/// </summary>
		public string Anonymous => (string)World.GetAuthentication().AnonymousCredential;

		public string BundleId => Defs?.BundleId ?? "";

		public string ClientId => Defs?.ClientID ?? "";

		public string DlcSlot => Defs?.DlcSlot ?? "";

		public string DataCenter => World.GetAuthentication()?.Session?.Federation?.DatacenterName ?? "";

		public string Country => World.GetAuthentication()?.DeviceInfos?.Country ?? "";

		/// <summary>
		/// Falls back to the formatter's default culture when the world has no localization
		/// component.
		/// </summary>
		public Culture Culture => World.GetLocalization()?.Culture ?? World.GetLocalizationFormatter().DefaultCulture;

		public string Device => PlatformInfo.DeviceModel;

		public string DeviceId => World.GetAuthentication()?.Session?.DeviceId ?? "";

		public string DeviceToken => World.GetNotification()?.DeviceToken ?? "";

		public string ExpandedLanguageCode => World.GetLocalization()?.Language?.ExpandedLanguageCode ?? World.GetLocalizationFormatter().DefaultLanguage.ExpandedLanguageCode;

		public string Firmware => PlatformInfo.Firmware;

		public string Game => Defs?.GameCode ?? "";

		public string GameCode => Defs?.GameCode ?? "";

		/// <summary>
		/// A non-empty Gender on the CRM component wins. Otherwise the value comes from the
		/// "gender" key in local storage, with null turned into an empty string. With no storage
		/// and no component, the result is also empty.
		/// </summary>
		public string Gender
		{
			get
			{
				AdsComponent userComponent = World.GetCRM()?.GetUserComponent<AdsComponent>();
				if (string.IsNullOrEmpty(userComponent?.Gender) && World.GetLocalStorage() != null)
				{
					return World.GetLocalStorage().Get("gender", (string)null) ?? "";
				}
				return userComponent?.Gender ?? "";
			}
		}

		public string GGI => Defs?.ClientID_GGI ?? "";

		public string GlfInfo => PlatformInfo.AllGlfInfo;

		public string HelpshiftApiKey => "YOUR_HELPSHIFT_API_KEY";

		public string HelpshiftDomainName => "YOUR_HELPSHIFT_API_KEY";

		public string HelpshiftAppId => "YOUR_HELPSHIFT_APP_ID";

		public string Idfa => PlatformInfo.Idfa;

		public bool IdfaOptout => PlatformInfo.IdfaOptout;

		public string Idfv => PlatformInfo.Idfv;

		public static string IgpVersion => "1.7.0";

		/// <summary>
		/// The getter has side effects. The first read with local storage present stores the
		/// current local time as "yyyy-MM-dd HH:mm:ss", saves it and returns it, and later reads
		/// return the stored text. Without local storage the current time is returned on every read
		/// and nothing is kept.
		/// </summary>
		public string InstallDate
		{
			get
			{
				string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				LocalStorageComponent localStorage = World.GetLocalStorage();
				if (localStorage == null)
				{
					return date;
				}
				if (localStorage.HasMember("installDate"))
				{
					return localStorage.Get("installDate", (string)null);
				}
				localStorage.Set("installDate", date);
				localStorage.Save();
				return date;
			}
		}

		public bool JailBroken => PlatformInfo.JailBroken;

		public string LanguageCode => World.GetLocalization()?.Language?.LanguageCode ?? World.GetLocalizationFormatter().DefaultLanguage.LanguageCode;

		public int LanguageIndex => World.GetLocalization()?.Language?.LanguageIndex ?? World.GetLocalizationFormatter().DefaultLanguage.LanguageIndex;

		public string MacAddress => PlatformInfo.MacAddress;

		/// <summary>
		/// Reads the stored "hitOfflineDateS" entry as text; it is empty when there is no local
		/// storage or no entry.
		/// </summary>
		public string OfflineLaunches => World.GetLocalStorage()?.Get("hitOfflineDateS", "") ?? "";

		public string OperatingSystem => "android";

		public string Operator => PlatformInfo.Operator;

		public string Pid => Defs?.ClientID_PID ?? "";

		public string Revision => Defs?.Revision ?? "";

		public string ServerClientId => World.GetClient()?.CurrentClientLink?.Connection?.ServerClientId ?? "";

		public string ServerDlcSlot => World.GetClient()?.CurrentClientLink?.Connection?.ServerDlcSlot ?? "";

		public string Silo => World.GetAuthentication()?.Session?.Silo ?? "";

		/// <summary>
		/// DateTime.MinValue stands for "server time not known yet".
		/// </summary>
		public DateTime ServerTime => World.GetServerTime() ?? DateTime.MinValue;

		public string Version => Defs?.Version ?? "";

		/// <summary>
		/// Send blocks the caller until the native call has run on the render context. The filter
		/// enum is passed to native code as raw flag bits.
		/// </summary>
		public void RemoveUnusedGlitchResources(GlitchRemoveUnusedFilter filter)
		{
			RenderContext.Run(delegate
			{
				RemoveUnusedGlitchResources_private((uint)filter);
			}, SynchronizationContextRunOption.Send);
		}

		/// <summary>
		/// Post queues the commit and returns without waiting for the render side.
		/// </summary>
		public void CommitRenderWarmup()
		{
			RenderContext.Run(delegate
			{
				GetSystem<GraphicsSystem>().CommitRenderWarmup();
			}, SynchronizationContextRunOption.Post);
		}

		/// <summary>
		/// Frame-skip counter that Render decrements once per frame. While it is positive, the
		/// world render and the buffer swap are skipped, but begin and end frame still run. For
		/// example, setting 2 skips the world render on the next two frames.
		/// </summary>
		public int SkipRenderFrames { get; set; }

		/// <summary>
		/// Reports None whenever the native render-thread flag is off, whatever value was stored.
		/// </summary>
		public RenderThreadMode RenderThreadMode
		{
			get
			{
				if (!RenderThreadEnabled)
				{
					return RenderThreadMode.None;
				}
				return renderThreadMode;
			}
			set
			{
				renderThreadMode = (MainLoop.IsEditor ? RenderThreadMode.None : value);
			}
		}

		/// <summary>
		/// Exists only while a render thread exists. UpdateWorlds holds it around system and world
		/// updates; in inline mode it is null, so those ?. calls do nothing.
		/// </summary>
		public SemaphoreSlim UpdateMutex { get; private set; }

		/// <summary>
		/// Called at the start of every Render so a mode change takes effect at a frame boundary.
		/// Switching between two threaded modes keeps the same thread; only currentRenderThreadMode
		/// changes.
		/// </summary>
		private void ApplyRenderThreadMode()
		{
			if (RenderThreadMode != 0 && renderThread == null)
			{
				// The graphics context is released from this thread before the render thread is
				// created, so that the render side can take it.
				ReleaseGraphicsContext();
				renderThread = new RenderThread(RenderContext);
				renderSignal = new ManuelParentSlim();
				// Starts in the set state, so the first threaded frame's Wait does not block.
				renderSignal.Set();
				UpdateMutex = new SemaphoreSlim(1, 1);
			}
			else if (RenderThreadMode == RenderThreadMode.None && renderThread != null)
			{
				// The last frame's pool is released on the render side, synchronously, before the
				// thread goes away.
				RenderContext.Run(delegate
				{
					autoReleasePool?.Dispose();
					autoReleasePool = null;
				}, SynchronizationContextRunOption.Send);
				if (renderSignal != null)
				{
					// Waits for the last frame's end-of-frame signal so no render work is still in
					// flight when the thread is disposed.
					renderSignal.Wait();
					renderSignal.Dispose();
					renderSignal = null;
				}
				if (UpdateMutex != null)
				{
					UpdateMutex.Dispose();
					UpdateMutex = null;
				}
				renderThread.Dispose();
				renderThread = null;
				// This thread takes the graphics context back, then runs anything still queued on
				// RenderContext inline, because no render thread is left to run it.
				GrabGraphicsContext();
				RenderContext.ExecuteItems();
			}
			// Render branches on this applied value rather than on the property, which can change
			// mid-frame.
			currentRenderThreadMode = RenderThreadMode;
		}

		private void Render(double frameTime)
		{
			ApplyRenderThreadMode();
			// A frame's world render is skipped while frames remain to skip, or when the main loop
			// runs in FormsHostsNative mode.
			bool skipWorldRender = SkipRenderFrames > 0 || MainLoop.GetMode() == MainLoop.ModeType.FormsHostsNative;
			if (SkipRenderFrames > 0)
			{
				SkipRenderFrames--;
			}
			// renderSignal exists only while a render thread exists. The framerate is limited
			// first; then the wait blocks until the previous frame's render work has called Set,
			// and Reset re-arms the signal. This keeps at most one frame in flight.
			if (renderSignal != null)
			{
				LimitFramerate(frameTime);                
                try
				{
					renderSignal.Wait();
				}
				finally
				{
				}
				renderSignal.Reset();
			}
			// Inline path: queued render items, frame begin, world render, swap and clear, then
			// frame end, all on the update thread.
			if (currentRenderThreadMode == RenderThreadMode.None)
			{
				RenderContext.ExecuteItems();
				BeginRenderFrame();
				if (!skipWorldRender)
				{
					World.Render(RenderFilter.All, true);
					SwapBuffers();
					ClearBuffers();
				}
				EndRenderFrame();
				renderSignal?.Set();
				LimitFramerate(frameTime);				
			}
			else
			{
				// Threaded path. Send waits while the render side releases the previous frame's
				// autorelease pool, creates a fresh one for this frame and begins the frame.
				RenderContext.Run(delegate
				{
					if (autoReleasePool != null)
					{
						autoReleasePool.Dispose();
						autoReleasePool = null;
					}
					autoReleasePool = new AutoReleasePool();
					BeginRenderFrame();
				}, SynchronizationContextRunOption.Send);
				Task task = null;
				if (!skipWorldRender)
				{
					// The world render is started as a task, so it can proceed while the
					// end-of-frame work below is queued.
					task = World.RenderAsync(RenderFilter.All, true);
				}
				// A local copy of the skip flag is captured for the delegate.
				bool skipCopy = skipWorldRender;
				// Also sent synchronously: the frame is ended and the signal set for the next
				// frame's wait. The swap and clear are skipped when the frame was skipped or the
				// app is Interrupted, for example while minimized.
				RenderContext.Run(delegate
				{
					EndRenderFrame();
					renderSignal?.Set();
					if (!skipCopy && !Instance.Interrupted)
					{
						SwapBuffers();
						ClearBuffers();
					}
				}, SynchronizationContextRunOption.Send);
				// Only Swap mode makes the update thread wait for the world render task. Other
				// threaded modes return at once, so the next update can overlap rendering.
				if (currentRenderThreadMode == RenderThreadMode.Swap)
				{
					try
					{
						task?.Wait();
					}
					finally
					{
					}
				}				
			}
		}

		/// <summary>
		/// The order of the AddSystem calls fixes the creation order, the OnUpdate order and,
		/// reversed, the destruction order. The .bdae reader is registered before TemplateSystem
		/// exists. The closing CreatePendingSystems makes all these systems live before the
		/// constructor reads the game definition.
		/// </summary>
		private void CreateSystems()
		{
			AddSystem<Watchdog>();
			AddSystem<AssetBuilder>();
			AddSystem<FileSystemManager>();
			AddSystem<GlueSystem>();
			AddSystem<TrackingManager>();
			AddSystem<ComponentAssemblies>();
			AddSystem<GameDefinitionSystem>();
			AddSystem<GameOptionManager>();
			AddSystem<PerformanceOptionSystem>();
			AddSystem<GraphicsSystem>();
			AddSystem<ColladaManager>();
			// Collada files are read as templates of game objects (model instances).
			TemplateManager.Default.RegisterReader(".bdae", typeof(ColladaTemplateReader));
			AddSystem<TemplateSystem>();
			AddSystem<SequenceSystem>();
			AddSystem<InputManager>();
			AddSystem<ServerManager>();
			AddSystem<MenuManager>();
			AddSystem<SystemLoader>();
			CreatePendingSystems();
		}

		/// <summary>
		/// Queued additions and removals are applied before OnUpdate, so a change requested during
		/// one frame takes effect at the start of the next. This runs even while updates are
		/// suspended in the background.
		/// </summary>
		private void UpdateSystems(double dt)
		{
			CreatePendingSystems();
			DestroyPendingSystems();
			foreach (ISystem system in systems)
			{
				system.OnUpdate(dt);
			}
		}

		/// <summary>
		/// Works in two passes. The first pass instantiates every queued type, registers
		/// native-backed systems with the native side and adds them to systems and systemMap. The
		/// second pass calls OnCreate in the same order, so OnCreate can already use GetSystem for
		/// any system in the batch. The queue is cleared before OnCreate, so systems added from
		/// OnCreate wait for the next call.
		/// </summary>
		internal void CreatePendingSystems()
		{
			if (systemsToAdd.Count > 0)
			{
				Stopwatch watch = new Stopwatch();
				List<ISystem> createdSystems = new List<ISystem>(systemsToAdd.Count);
				List<TimeSpan> inspectorTimes = new List<TimeSpan>(systemsToAdd.Count);
				List<TimeSpan> onCreateTimes = new List<TimeSpan>(systemsToAdd.Count);
				foreach (Type item in systemsToAdd)
				{
					watch.Restart();
					// A type that does not implement ISystem fails here with an
					// InvalidCastException, because AddSystem(Type) does not check.
					ISystem system = (ISystem)SuperActivator.CreateInstance(item);
					if (system is INativeReference nativeReference)
					{
						AddSystem_private(nativeReference.Self);
					}
					createdSystems.Add(system);
					systems.Add(system);
					systemMap.Add(system.GetType(), system);
					watch.Stop();
					inspectorTimes.Add(watch.Elapsed);
				}
				systemsToAdd.Clear();
				createdSystems.ForEach(delegate(ISystem x)
				{
					watch.Restart();
					x.OnCreate();
					watch.Stop();
					onCreateTimes.Add(watch.Elapsed);
				});
				StringBuilder builder = new StringBuilder();
				builder.AppendLine("CreatePendingSystems:");
				for (int i = 0; i < inspectorTimes.Count; i++)
				{
					// The time reported per system is the sum of its instantiation time and its
					// OnCreate time.
					int milliseconds = (int)(inspectorTimes[i].TotalMilliseconds + onCreateTimes[i].TotalMilliseconds);
					builder.AppendLine($"   {createdSystems[i].GetType().Name}: {milliseconds} ms");
				}
			}
		}

		/// <summary>
		/// Removal runs in reverse queue order and in three passes: OnDestroy on all of them, then
		/// native unregistering and removal from systems and systemMap, then Dispose for those that
		/// are IDisposable. For example, a queue of A, B, C gets OnDestroy in the order C, B, A.
		/// </summary>
		private void DestroyPendingSystems()
		{
			if (systemsToRemove.Count <= 0)
			{
				return;
			}
			// ToArray materialises the systems before the queue is cleared, so the reversed
			// sequence can be enumerated three times. A type with no live system throws
			// KeyNotFoundException here.
			IEnumerable<ISystem> removedSystems = systemsToRemove.Select((Type x) => systemMap[x]).ToArray().Reverse();
			systemsToRemove.Clear();
			removedSystems.ForEach(delegate(ISystem x)
			{
				x.OnDestroy();
			});
			foreach (ISystem item in removedSystems)
			{
				INativeReference nativeReference = item as INativeReference;
				if (nativeReference != null)
				{
					RemoveSystem_private(nativeReference.Self);
				}
				systems.Remove(item);
				systemMap.Remove(item.GetType());
			}
			removedSystems.ForEach(delegate(ISystem x)
			{
				(x as IDisposable)?.Dispose();
			});
		}

		/// <summary>
		/// Queues every live system in creation order; DestroyPendingSystems then tears them down
		/// last-created first.
		/// </summary>
		private void DestroySystems()
		{
			systems.ForEach(delegate(ISystem x)
			{
				systemsToRemove.Add(x.GetType());
			});
			DestroyPendingSystems();
		}

		/// <summary>
		/// Deferred: the system does not exist until the next CreatePendingSystems, which runs at
		/// the start of the next frame update.
		/// </summary>
		public void AddSystem<T>() where T : ISystem
		{
			systemsToAdd.Add(typeof(T));
		}

		public void AddSystem(Type type)
		{
			systemsToAdd.Add(type);
		}

		/// <summary>
		/// Looks up the exact type. It returns default, which is null for reference types, when the
		/// system is absent or still only queued.
		/// </summary>
		public T GetSystem<T>() where T : ISystem
		{
			systemMap.TryGetValue(typeof(T), out var value);
			return (T)(object)value;
		}

		/// <summary>
		/// Deferred like AddSystem; the system is torn down at the start of the next frame update.
		/// </summary>
		private void RemoveSystem<T>() where T : ISystem
		{
			systemsToRemove.Add(typeof(T));
		}

		public static GameApplication Instance { get; private set; }

		/// <summary>
		/// Returns the explicitly set world, else the first entry in Worlds, else null. The setter
		/// compares references. It moves the PlayModeChanged subscription to the new world,
		/// publishes the world's native handle as ActiveWorld (zero when set to null), and brings
		/// the native play mode and the framerate limit in line with the new world.
		/// </summary>
		public World World
		{
			get
			{
				return (world == null) ? ((Worlds.Count <= 0) ? null : Worlds[0]) : world;
			}
			set
			{
				if ((object)world != value)
				{
					if (world != null)
					{
						world.PlayModeChanged -= World_PlayModeChanged;
						ActiveWorld = IntPtr.Zero;
					}
					world = value;
					if (world != null)
					{
						ActiveWorld = ((INativeReference)world).Self;
						world.PlayModeChanged += World_PlayModeChanged;
						SetPlayMode_private(world.PlayMode);
						UpdateFramerateLimit();
					}
				}
			}
		}

		private World world;

		/// <summary>
		/// These forwarders throw if the named system is not registered yet.
		/// </summary>
		public World GameDefinitionWorld => GetSystem<GameDefinitionSystem>().GameDefinitionWorld;

		public GameObject GameDefinition => GetSystem<GameDefinitionSystem>().GameDefinition;

		public GameObject Settings => GetSystem<GameDefinitionSystem>().Settings;

		public string RootPath => GetSystem<FileSystemManager>().RootPath;

		public string DataPath => GetSystem<FileSystemManager>().DataPath;

		public string RootPathLeaf => GetSystem<FileSystemManager>().RootPathLeaf;

		[Obsolete]
		public string GameName => GetSystem<GameDefinitionSystem>().GameName;

		[Obsolete]
		public string GameProfileSelector => GetSystem<GameDefinitionSystem>().GameProfileSelector;

		public Thread GameApplicationThread { get; }

		/// <summary>
		/// Static pool for loading work. The constructor creates it from ThreadPoolSize, and
		/// Disposing disposes it and clears it.
		/// </summary>
		private static ThreadPool loadingThreadPool;

		/// <summary>
		/// If the pool is null, for example after dispose, this lazily builds a replacement with
		/// the fixed argument 8 and LoadingThreadPoolInitialization, rather than with
		/// ThreadPoolSize.
		/// </summary>
		internal static ThreadPool LoadingThreadPool
		{
			get
			{
				if (loadingThreadPool == null)
				{
					loadingThreadPool = new ThreadPool(8, LoadingThreadPoolInitialization);
				}
				return loadingThreadPool;
			}
		}

		/// <summary>
		/// Sets the heap's maximum size to 1048576 (2^20) and its size to 262144 (2^18), a quarter
		/// of that maximum.
		/// </summary>
		private static void LoadingThreadPoolInitialization()
		{
			ProcessBufferHeap.SetMaxSize(1048576u);
			ProcessBufferHeap.SetSize(262144u);
		}     
		
        /// <summary>
        /// Set once in the constructor; its LogCategoryFilter is overwritten there with the value
        /// read from native code.
        /// </summary>
        public Arguments Args { get; private set; }

		/// <summary>
		/// Plain set of fields filled by ApplicationArguments.Parse from a command-line string.
		/// </summary>
		public class Arguments
		{
			public string Level;

			public string ReplayFile;

			public string Credential;

			public string Password;

			public string DeviceId;

			public string SuperCredential;

			public string SuperPassword;

			public string ClientId;

			public string DataCenter;

			public string Country;

			public string SetupFile;

			public string BotHostName;

			public string InvalidRPCCommand;

			public string LogCategoryFilter;

			public string GameAssembliesFile;

			public bool Server;

			public string Slot;

			public string Revision;

			public string ServerType;

			public bool Headless;

			public bool Watchdog;

			public bool AutoMake;

			public bool ListFileOpen;

			public ClientComponent.ClientMode ClientMode;

			public ClientComponent.ClientMode GSClientMode;

			public bool Tunneling;

			public string RemoteIp;

			public string GSRemoteIp;

			public bool AutomatedTests;

			public int? AutomatedTestsPort;

			public bool MemoryMonitor;

			public bool AllowP2P;

			public bool DisableLogFileMemberLine;

			public string EnvironmentSwitcherUrl;

			public Ixtarex.OnlinePlatform.Federation.Protocol DefaultProtocol;

			public int? Port;

			public int? GSPort;

			public string Automatcher;

			public string UnixDomainSocketPath;

			public bool Offline;

			public bool DemoMode;

			public string[] Args;

			public bool SimulateAnubisSlots;

			public bool StartGlfProfiler;

			public bool NoXtra;

			public bool IgnoreSubstDrive;

			public string Features;

			public bool PerformIapCheck;

			public bool EnableFileListing;

			public string DataPaths;

			public bool DisableTimeout;

			/// <summary>
			/// The first positional argument, or null when there is none. A null Args array would
			/// throw here.
			/// </summary>
			public string Path
			{
				get
				{
					if (!Args.Any())
					{
						return null;
					}
					return Args[0];
				}
			}

			public static Arguments FromString(string arguments)
			{
				return ApplicationArguments.Parse<Arguments>(arguments);
			}
		}

		public delegate void AppFocusGainedFunction();

		public delegate void AppFocusLostFunction();

		public delegate void AppMinimizedFunction();

		public delegate void AppResumedFunction();

		public class DataChangedEventArgs : EventArgs
		{
			public string FilePath { get; private set; }

			public DataChangedEventArgs(string filePath)
			{
				FilePath = filePath;
			}
		}

		public delegate void DataChangedDelegate(object sender, DataChangedEventArgs e);

		public delegate void SignalTaskFunction();

		public delegate bool UpdateWorldsFunction(double frameTime, double dt);

		/// <summary>
		/// Wraps a native pool handle. There is no finalizer, so it must be disposed; Render keeps
		/// one per threaded frame, created and released on the render side.
		/// </summary>
		private class AutoReleasePool : IDisposable
		{
			private IntPtr Handle;

			public AutoReleasePool()
			{
				Handle = CreateAutoReleasePool();
			}

			public void Dispose()
			{
				ReleaseAutoReleasePool(Handle);
			}
		}

		/// <summary>
		/// Every entry point is in the nativeengine library with the cdecl convention. Boolean
		/// values are marshaled as a single byte (U1).
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetDenormalFlushToZero();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameApplication_Construct(UpdateWorldsFunction Update, AppMinimizedFunction appMinimizedFunction, AppResumedFunction appResumedFunction, AppFocusLostFunction appFocusLostFunction, AppFocusGainedFunction appFocusGainedFunction);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_Destroy_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameApplication_IsNullDriver(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetPlayMode_private(IntPtr self, PlayMode value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern PlayMode GameApplication_GetPlayMode(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetFramerateLimit(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float GameApplication_GetFramerateLimit(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetWCPFramerateLimit(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GameApplication_GetFrameCounter(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetSignalTask_private(IntPtr self, SignalTaskFunction callback);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameApplication_GetCurrentPlatform(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_RemoveUnusedGlitchResources_private(IntPtr self, uint flags);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameApplication_ConsumeNativeTasks(IntPtr self, double time);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameApplication_ConsumeNativeTasks0(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameApplication_CanConsumeNativeTasks(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_UpdateScreenCaptureGlobalParameter(IntPtr self, IntPtr screenCaptureTextureHandle);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern PlatformId GameApplication_GetPlatformId(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_PushRenderTarget(IntPtr self, IntPtr renderTargetHandle);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_PopRenderTarget(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SwapBuffers(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_ClearBuffers(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_GrabGraphicsContext(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_BeginRenderFrame(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_LimitFramerate(IntPtr self, double beginFrameTime);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_EndRenderFrame(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_ReleaseGraphicsContext(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GameApplication_GetReachabilityStatus_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetActiveWorld(IntPtr self, IntPtr world);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameApplication_GetActiveWorld(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Profiler.SceneStats GameApplication_UpdateSceneStats(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetScreenScale(IntPtr self, float value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetVsync(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetMinNumGlitchCPUThreads(IntPtr self, int numThreads);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_AddSystem_private(IntPtr self, IntPtr system);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_RemoveSystem_private(IntPtr self, IntPtr system);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetRenderThreadEnabled([MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameApplication_GetRenderThreadEnabled();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameApplication_CreateAutoReleasePool();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_ReleaseAutoReleasePool(IntPtr handle);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_GetArguments();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameApplication_GetLogCategoryFilter();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GameApplication_GetPropertyInt(string keyProperty, string nameProperty, int intDefault);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetPropertyInt(string keyProperty, string nameProperty, int value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameApplication_GetRenderResolution(IntPtr self);

		/// <summary>
		/// Directory for crash files, created under GlfStream.SavePath.
		/// </summary>
		private string CrashesLogDir { get; set; } = "Crashes";


		/// <summary>
		/// A list, so duplicates count: each IgnoreFileChangeOnce call suppresses exactly one later
		/// notification for that path.
		/// </summary>
		private List<string> fileChangesToIgnore = new List<string>();

		/// <summary>
		/// When false, CloseHandle leaves the native object alone and the finalizer is suppressed.
		/// </summary>
		private bool autoDestroy = true;

		private GameApplication(Arguments arguments)
		{
			// Stack traces are collected only in the editor.
			MoreEnvironment.EnableStackTrace = MainLoop.IsEditor;
			Log.StackTraceProvider = MoreEnvironment.StackTraceProvider;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			// Continuations captured on this thread resume through Context, which UpdateWorlds
			// drains every frame.
			SynchronizationContext.SetSynchronizationContext(Context);
			GameApplicationThread = Thread.CurrentThread;
			// New threads default to the invariant culture, so number and date formatting does not
			// depend on the device locale.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			// Native logging is routed to the managed log before the native application object is
			// built.
			Logger.SetLogFunction(NativeLogDelegate);
			// The native arguments are loaded first so that the log category filter can be read
			// from them and copied into the parsed arguments.
			GetArguments();
			arguments.LogCategoryFilter = LogCategoryFilter;
			Args = arguments;
			totalTime = 0.0;
			Log.DisableLogFileMemberLine = Args.DisableLogFileMemberLine;
			GameLog.AddLoggers();
			// The native object and its callbacks are created before Instance is set. The static
			// callbacks reach the instance through Instance, and _UpdateWorlds does not check it
			// for null.
			ConstructNative(_UpdateWorldsDelegate, _AppMinimizedDelegate, _OnAppResumedDelegate, _OnAppFocusLostDelegate, _OnAppFocusGainedDelegate);
			Instance = this;
			// Only takes effect when SupportsDataChanged is true, that is in AutoMake runs.
			DataChanged += GameApplication_DataChanged;
			HashSumExtension.RegisterAll();
			if (Args.DisableTimeout)
			{
				AsyncTimeout.TimeoutEnabled = false;
			}
			// Systems must be live before GameDefinition is used just below; GameDefinition and
			// its component are not null-checked there.
			CreateSystems();
			GetSystem<FileSystemManager>().SetUseObfuscatedFileSystem(GameDefinition.GetComponent<GameDefinitionComponent>().UseObfuscatedFileSystem);
			GetSystem<GraphicsSystem>().ShowSplashScreen(GameDefinition.GetComponent<GameDefinitionComponent>().SplashScreenFilename);
			// Headless runs never use the render thread, whatever the game definition says.
			RenderThreadEnabled = (GameDefinition.GetComponent<GameDefinitionComponent>().RenderThreadEnabled && !arguments.Headless);
			// The handlers are subscribed before the first world is added, so WorldAdded fires for
			// it too.
			Worlds.ItemAdded += Worlds_ItemAdded;
			Worlds.ItemRemoved += Worlds_ItemRemoved;
			Worlds.Add(new World(arguments.Headless, createSystems: true, arguments.Server, "SceneComponents.tx", hasAlias: false));
			World = Worlds[0];
			Disposing += GameApplication_Disposing;
			// A standalone client loads the level named in the arguments, else the first level
			// listed in LevelsComponent, else a default LevelArguments.
			if (MainLoop.IsStandalone && !arguments.Server)
			{
				string levelPath = null;
				if (!string.IsNullOrEmpty(arguments.Level))
				{
					levelPath = arguments.Level;
				}
				else if (GameDefinition != null)
				{
					LevelsComponent component = GameDefinition.GetComponent<LevelsComponent>();
					if (component != null && component.Levels != null && component.Levels.Any<string>())
					{
						levelPath = component.Levels.FirstOrDefault<string>();
					}
				}                
				LevelArguments args = new LevelArguments();
				if (!string.IsNullOrEmpty(levelPath))
				{
					args = LevelArguments.FromFile(levelPath);
				}
				World.LoadLevel(args, default(CancellationToken));
			}
			else if (arguments.Server)
			{
				// A game server plays an empty level until a client has its level loaded there.
				World.LoadLevel(new LevelArguments(), default(CancellationToken));
			}
			AppPreferences.LoadPreferences();
			// Pool size comes from ThreadPoolSize, so that value must be set before Create.
			loadingThreadPool = new ThreadPool(ThreadPoolSize, null);
			GetSystem<TemplateSystem>().SetThreadPool(loadingThreadPool);
		}

		/// <summary>
		/// Every unhandled exception is logged as fatal. On iOS with EnableCrashesLog set, a text
		/// file is also written with the message and stack trace, named from unpadded local time
		/// parts as year_month_day_hour_minute_second.txt.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Log.Fatal("UnhandledException", null, null, (Exception)e.ExceptionObject);
			if (EnableCrashesLog && PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
			{
				DateTime now = DateTime.Now;
				string fileName = $"{now.Year}_{now.Month}_{now.Day}_{now.Hour}_{now.Minute}_{now.Second}.txt";
				// The directory is created under SavePath, while SaveStream receives the path
				// relative to it.
				Directory.CreateDirectory(Path.Combine(GlfStream.SavePath, CrashesLogDir));
				using (SaveStream saveStream = SaveStream.OpenWrite(Path.Combine(CrashesLogDir, fileName)))
				{
					if (saveStream.IsOpen && saveStream.CanWrite)
					{
						saveStream.Write("Unhandled Exception: " + ((Exception)e.ExceptionObject).Message + "\n");
						saveStream.Write(((Exception)e.ExceptionObject).StackTrace);
					}
				}
			}
		}

		public bool EnableCrashesLog { get; set; }

		private void World_PlayModeChanged(object sender, PlayModeChangedEventArgs e)
		{
			SetPlayMode_private(e.PlayMode);
			UpdateFramerateLimit();
		}

		/// <summary>
		/// Priority order is headless, then loading, then editor, then the normal limit. When the
		/// component is missing, nothing changes.
		/// </summary>
		private void UpdateFramerateLimit()
		{
			GameDefinitionComponent component = GameDefinition.GetComponent<GameDefinitionComponent>();
			if (component != null)
			{
				if (World.Headless)
				{
					FramerateLimit = component.HeadlessFramerateLimit;
				}
				else if (World.PlayMode == PlayMode.Loading)
				{
					FramerateLimit = component.LoadingFramerateLimit;
				}
				else if (MainLoop.IsEditor)
				{
					FramerateLimit = component.EditorFramerateLimit;
				}
				else
				{
					FramerateLimit = component.FramerateLimit;
				}
			}
		}

		/// <summary>
		/// These events are raised from the Worlds list's ItemAdded and ItemRemoved handlers.
		/// </summary>
		public event ItemEventHandler<World> WorldAdded;

		public event ItemEventHandler<World> WorldRemoved;

		private void Worlds_ItemAdded(IndexedListItemArgs<World> e)
		{
			this.WorldAdded?.Invoke(this, new ItemEventArgs<World>(e.Item));
		}

		private void Worlds_ItemRemoved(IndexedListItemArgs<World> e)
		{
			this.WorldRemoved?.Invoke(this, new ItemEventArgs<World>(e.Item));
		}

		/// <summary>
		/// The only way to construct the object, since the constructor is private; it also sets
		/// Instance.
		/// </summary>
		public static GameApplication Create(Arguments arguments)
		{
			return new GameApplication(arguments);
		}

		/// <summary>
		/// Safe to call when nothing was created; it disposes the instance and then clears
		/// Instance.
		/// </summary>
		public static void Destroy()
		{
			if (Instance != null)
			{
				Instance.Dispose();
				Instance = null;
			}
		}

		/// <summary>
		/// Native per-frame entry point. It always reports true unless an exception propagates.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(UpdateWorldsFunction))]
		private static bool _UpdateWorlds(double frameTime, double dt)
		{
			return Instance.UpdateWorlds(frameTime, dt);
		}

		/// <summary>
		/// The worlds are snapshotted first, so adding or removing worlds during the update does
		/// not disturb the loop. Disposed worlds are skipped. Exceptions from context items or
		/// world updates are logged as fatal and rethrown to the native caller.
		/// </summary>
		private bool UpdateWorlds(double frameTime, double dt)
		{
			List<World> worldsSnapshot = Worlds.ToList();
			UpdateMutex?.Wait();
			try
			{
				UpdateSystems(dt);
				// While suspended in the background, the systems still update, but context items,
				// world updates, time accumulation and Render are all skipped. Returning inside
				// the try still releases the mutex.
				if (suspendUpdateInBackground)
				{
					return true;
				}
				time = dt;
				totalTime += time;
				try
				{
					Context.ExecuteItems();
				}
				catch (Exception ex)
				{
					Log.Fatal("A fatal exception has occured while executing a context item.", null, null, ex);
					throw;
				}
				try
				{
					foreach (World item in worldsSnapshot)
					{
						if (!item.Disposed)
						{
							item.Update(dt);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Fatal("An exception has occured while updating worlds.", null, null, ex);
					throw;
				}
			}
			finally
			{
				UpdateMutex?.Release();
			}
			// Render runs after the mutex has been released.
			Render(frameTime);
			return true;
		}

		/// <summary>
		/// Accumulated update time converted to float seconds.
		/// </summary>
		public Time ApplicationTime => Time.FromSeconds((float)totalTime);

		public Time ApplicationDeltaTime => Time.FromSeconds((float)time);

		private event DataChangedDelegate dataChanged;

		private bool? supportsDataChanged;

		/// <summary>
		/// Add and remove are silently ignored unless SupportsDataChanged is true.
		/// </summary>
		public event DataChangedDelegate DataChanged
		{
			add
			{
				if (SupportsDataChanged)
				{
					dataChanged += value;
				}
			}
			remove
			{
				if (SupportsDataChanged)
				{
					dataChanged -= value;
				}
			}
		}

		/// <summary>
		/// Evaluated once and then cached for the lifetime of the object.
		/// </summary>
		public bool SupportsDataChanged
		{
			get
			{
				if (!supportsDataChanged.HasValue)
				{
					supportsDataChanged = MainLoop.IsAutoMake();
				}
				return supportsDataChanged.Value;
			}
		}

		/// <summary>
		/// A path queued by IgnoreFileChangeOnce consumes one ignore entry instead of notifying.
		/// List.Remove drops only the first matching entry.
		/// </summary>
		public void OnDataChanged(string filePath)
		{
			if (fileChangesToIgnore.Contains(filePath))
			{
				fileChangesToIgnore.Remove(filePath);
			}
			else
			{
                dataChanged?.Invoke(this, new DataChangedEventArgs(filePath));
            }
		}

		public void IgnoreFileChangeOnce(string filePath)
		{
			fileChangesToIgnore.Add(filePath);
		}

		/// <summary>
		/// Set while minimized; a threaded frame does not swap buffers while this is true.
		/// </summary>
		public bool Interrupted { get; set; }

		/// <summary>
		/// Only ever set on Android, by the minimize and resume callbacks.
		/// </summary>
		private bool suspendUpdateInBackground;

		private double totalTime;

		private double time;

		private RenderThreadMode currentRenderThreadMode;

		private RenderThread renderThread;

		private ManuelParentSlim renderSignal;

		private AutoReleasePool autoReleasePool;

		public event Action AppMinimized;

		[MonoTouch.MonoPInvokeCallback(typeof(AppMinimizedFunction))]
		private static void _OnAppMinimized()
		{
			Instance?.OnAppMinimized();
		}

		/// <summary>
		/// Raised from native code through _OnAppMinimized, which does nothing while Instance is
		/// null.
		/// </summary>
		protected void OnAppMinimized()
		{
			Interrupted = true;
			this.AppMinimized?.Invoke();
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				suspendUpdateInBackground = true;
			}
		}

		public event Action AppResumed;

		[MonoTouch.MonoPInvokeCallback(typeof(AppResumedFunction))]
		private static void _OnAppResumed()
		{
			Instance?.OnAppResumed();
		}

		protected void OnAppResumed()
		{
			Interrupted = false;
			this.AppResumed?.Invoke();
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				suspendUpdateInBackground = false;
			}
		}

		public event Action AppFocusLost;

		[MonoTouch.MonoPInvokeCallback(typeof(AppFocusLostFunction))]
		private static void _OnAppFocusLost()
		{
			Instance?.OnAppFocusLost();
		}

		protected void OnAppFocusLost()
		{
			Interrupted = false;
			this.AppFocusLost?.Invoke();
		}

		public event Action AppFocusGained;

		[MonoTouch.MonoPInvokeCallback(typeof(AppFocusGainedFunction))]
		private static void _OnAppFocusGained()
		{
			Instance?.OnAppFocusGained();
		}

		protected void OnAppFocusGained()
		{
			Interrupted = false;
			this.AppFocusGained?.Invoke();
		}

		private event Action nativeTaskAdded;

		/// <summary>
		/// The native signal callback is registered while at least one handler is attached and
		/// cleared with null once the last handler is removed.
		/// </summary>
		public event Action NativeTaskAdded
		{
			add
			{
				nativeTaskAdded += value;
				if (nativeTaskAdded != null)
				{
					SetSignalTask_private(_SignalTaskDelegate);
				}
			}
			remove
			{
				nativeTaskAdded -= value;
				if (nativeTaskAdded == null)
				{
					SetSignalTask_private(null);
				}
			}
		}

		[MonoTouch.MonoPInvokeCallback(typeof(AppFocusGainedFunction))]
		private static void _SignalTask()
		{
			Instance?.SignalTask();
		}

		private void SignalTask()
		{
			this.nativeTaskAdded?.Invoke();
		}

		/// <summary>
		/// Throws ObjectDisposedException once CloseHandle has run, so every native wrapper below
		/// throws after disposal.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException($"Object {GetType().Name} is disposed.");
				}
				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// A caller passing autoDestroy false keeps ownership of the native object: the finalizer
		/// is suppressed and CloseHandle will not destruct it.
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

		/// <summary>
		/// Clears self after destructing, so a second call does nothing.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				GameApplication_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The disposed flag in Dispose2 makes repeated Dispose calls no-ops.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose2(disposing: true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// With disposing true, the Disposing handlers run while the native handle is still valid,
		/// and only then is the handle closed.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					this.Disposing?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}

		[TemplateIgnore(true)]
		private IntPtr self;

		private bool disposed;

		/// <summary>
		/// The finalizer only writes a warning; it does not release the native handle.
		/// </summary>
		~GameApplication()
		{
			Console.WriteLine("WARNING: Object of type GameApplication was not disposed");
		}

		public static void SetDenormalFlushToZero()
		{
			GameApplication_SetDenormalFlushToZero();
		}

		/// <summary>
		/// Passes the static delegate fields, so the callbacks stay rooted for the native side.
		/// </summary>
		protected virtual void ConstructNative(UpdateWorldsFunction Update, AppMinimizedFunction appMinimizedFunction, AppResumedFunction appResumedFunction, AppFocusLostFunction appFocusLostFunction, AppFocusGainedFunction appFocusGainedFunction)
		{
			InitSelf(GameApplication_Construct(Update, appMinimizedFunction, appResumedFunction, appFocusLostFunction, appFocusGainedFunction));
		}

		protected void Destroy_private()
		{
			GameApplication_Destroy_private(((INativeReference)this).Self);
		}

		public bool IsNullDriver()
		{
			return GameApplication_IsNullDriver(((INativeReference)this).Self);
		}

		protected void SetPlayMode_private(PlayMode value)
		{
			GameApplication_SetPlayMode_private(((INativeReference)this).Self, value);
		}

		public PlayMode GetPlayMode()
		{
			return GameApplication_GetPlayMode(((INativeReference)this).Self);
		}

		/// <summary>
		/// The value lives on the native side; UpdateFramerateLimit sets it whenever the world or
		/// play mode changes.
		/// </summary>
		public float FramerateLimit
		{
			get
			{
				return GameApplication_GetFramerateLimit(((INativeReference)this).Self);
			}
			set
			{
				GameApplication_SetFramerateLimit(((INativeReference)this).Self, value);
			}
		}

		public float WCPFramerateLimit
		{
			set
			{
				GameApplication_SetWCPFramerateLimit(((INativeReference)this).Self, value);
			}
		}

		public int FrameCounter => GameApplication_GetFrameCounter(((INativeReference)this).Self);

		protected void SetSignalTask_private(SignalTaskFunction callback)
		{
			GameApplication_SetSignalTask_private(((INativeReference)this).Self, callback);
		}

		/// <summary>
		/// The native string is converted with ANSI marshaling; this code does not free the
		/// pointer.
		/// </summary>
		public string CurrentPlatform
		{
			get
			{
				IntPtr intPtr = GameApplication_GetCurrentPlatform(((INativeReference)this).Self);
				return Marshal.PtrToStringAnsi(intPtr);
			}
		}

		protected void RemoveUnusedGlitchResources_private(uint flags)
		{
			GameApplication_RemoveUnusedGlitchResources_private(((INativeReference)this).Self, flags);
		}

		public bool ConsumeNativeTasks(double time)
		{
			return GameApplication_ConsumeNativeTasks(((INativeReference)this).Self, time);
		}

		public bool ConsumeNativeTasks()
		{
			return GameApplication_ConsumeNativeTasks0(((INativeReference)this).Self);
		}

		public bool CanConsumeNativeTasks()
		{
			return GameApplication_CanConsumeNativeTasks(((INativeReference)this).Self);
		}

		public void UpdateScreenCaptureGlobalParameter(IntPtr screenCaptureTextureHandle)
		{
			GameApplication_UpdateScreenCaptureGlobalParameter(((INativeReference)this).Self, screenCaptureTextureHandle);
		}

		public PlatformId PlatformId => GameApplication_GetPlatformId(((INativeReference)this).Self);

		public void PushRenderTarget(IntPtr renderTargetHandle)
		{
			GameApplication_PushRenderTarget(((INativeReference)this).Self, renderTargetHandle);
		}

		public void PopRenderTarget()
		{
			GameApplication_PopRenderTarget(((INativeReference)this).Self);
		}

		public void SwapBuffers()
		{
			GameApplication_SwapBuffers(((INativeReference)this).Self);
		}

		public void ClearBuffers()
		{
			GameApplication_ClearBuffers(((INativeReference)this).Self);
		}

		public void GrabGraphicsContext()
		{
			GameApplication_GrabGraphicsContext(((INativeReference)this).Self);
		}

		public void BeginRenderFrame()
		{
			GameApplication_BeginRenderFrame(((INativeReference)this).Self);
		}

		public void LimitFramerate(double beginFrameTime)
		{
			GameApplication_LimitFramerate(((INativeReference)this).Self, beginFrameTime);
		}

		public void EndRenderFrame()
		{
			GameApplication_EndRenderFrame(((INativeReference)this).Self);
		}

		public void ReleaseGraphicsContext()
		{
			GameApplication_ReleaseGraphicsContext(((INativeReference)this).Self);
		}

		protected int GetReachabilityStatus_private()
		{
			return GameApplication_GetReachabilityStatus_private(((INativeReference)this).Self);
		}

		public IntPtr ActiveWorld
		{
			get
			{
				return GameApplication_GetActiveWorld(((INativeReference)this).Self);
			}
			set
			{
				GameApplication_SetActiveWorld(((INativeReference)this).Self, value);
			}
		}

		public Profiler.SceneStats UpdateSceneStats()
		{
			return GameApplication_UpdateSceneStats(((INativeReference)this).Self);
		}

		public void SetScreenScale(float value)
		{
			GameApplication_SetScreenScale(((INativeReference)this).Self, value);
		}

		public void SetVsync([MarshalAs(UnmanagedType.U1)] bool value)
		{
			GameApplication_SetVsync(((INativeReference)this).Self, value);
		}

		public void SetMinNumGlitchCPUThreads(int numThreads)
		{
			GameApplication_SetMinNumGlitchCPUThreads(((INativeReference)this).Self, numThreads);
		}

		protected void AddSystem_private(IntPtr system)
		{
			GameApplication_AddSystem_private(((INativeReference)this).Self, system);
		}

		protected void RemoveSystem_private(IntPtr system)
		{
			GameApplication_RemoveSystem_private(((INativeReference)this).Self, system);
		}

		/// <summary>
		/// Process-wide native flag that the RenderThreadMode getter depends on.
		/// </summary>
		public static bool RenderThreadEnabled
		{
			get
			{
				return GameApplication_GetRenderThreadEnabled();
			}
			set
			{
				GameApplication_SetRenderThreadEnabled(value);
			}
		}

		public static IntPtr CreateAutoReleasePool()
		{
			return GameApplication_CreateAutoReleasePool();
		}

		public static void ReleaseAutoReleasePool(IntPtr handle)
		{
			GameApplication_ReleaseAutoReleasePool(handle);
		}

		public static void GetArguments()
		{
			GameApplication_GetArguments();
		}

		public static string LogCategoryFilter
		{
			get
			{
				IntPtr intPtr = GameApplication_GetLogCategoryFilter();
				return Marshal.PtrToStringAnsi(intPtr);
			}
		}

		public string RenderResolution
		{
			get
			{
				IntPtr intPtr = GameApplication_GetRenderResolution(((INativeReference)this).Self);
				return Marshal.PtrToStringAnsi(intPtr);
			}
		}

		public static int GetPropertyInt(string keyProperty, string nameProperty, int intDefault)
		{
			return GameApplication_GetPropertyInt(keyProperty, nameProperty, intDefault);
		}

		public static void SetPropertyInt(string keyProperty, string nameProperty, int value)
		{
			GameApplication_SetPropertyInt(keyProperty, nameProperty, value);
		}

		/// <summary>
		/// Read once by the constructor when it builds the loading pool.
		/// </summary>
		public static int ThreadPoolSize { get; set; } = 8;

    }
}

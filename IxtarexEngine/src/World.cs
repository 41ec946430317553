using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Engine.MathLib;

namespace Ixtarex.Engine
{
	public class PlayModeChangedEventArgs : EventArgs
	{
		public PlayMode PlayMode { get; private set; }

		public PlayMode PreviousPlayMode { get; private set; }

		public PlayModeChangedEventArgs(PlayMode playMode, PlayMode previousPlayMode)
		{
			PlayMode = playMode;
			PreviousPlayMode = previousPlayMode;
		}
	}

	/// <summary>
	/// A scene: a root holding the scene components (read from the scene components template when
	/// the world is made, kept from level to level) and the current level (read from a level
	/// template, replaced by LoadLevel). The world runs the lifecycle of every component in it:
	/// a tree that joins gets OnCreate on each of its components before any of them gets OnStart;
	/// OnStart and OnPostStart run at the end of a level load or, for components added later, at
	/// the next update; each update runs OnConstantUpdate at the fixed rate, OnUpdate and
	/// OnPostUpdate; unloading runs OnStop on every component of the tree, then OnDestroy.
	/// Scene components come before level components in every pass.
	/// </summary>
	public class World : IDisposable, INativeReference
	{
		private readonly List<Component> pendingStart = new List<Component>();

		private PlayMode playMode = PlayMode.Stopped;

		private double constantTimeAccumulator;

		private IntPtr self;

		/// <summary>
		/// While above zero a tree is being built or torn down by the world itself, which then runs
		/// the lifecycle for the whole tree.
		/// </summary>
		private int batchDepth;

		private CancellationTokenSource cancellation = new CancellationTokenSource();

		private CancellationTokenSource levelCancellation = new CancellationTokenSource();

		public World(bool headless, bool createSystems, bool isServer, string sceneComponentsFile, bool hasAlias)
		{
			Headless = headless;
			IsServer = isServer;
			HasAlias = hasAlias;
			CreatesSystems = createSystems;
			BitstreamContext = new BitStreamContext(this);
			self = World_Construct(headless);
			if (GameApplication.Instance != null)
			{
				GameApplication.Instance.AppFocusGained += OnAppFocusGained;
			}
			Root = new GameObject("Root");
			Root.SetWorldRoot(this);
			if (!string.IsNullOrEmpty(sceneComponentsFile))
			{
				AddTree(TemplateSystem.LoadTemplate(sceneComponentsFile), "SceneComponents", x => SceneComponents = x);
			}
			else
			{
				AddTree(null, "SceneComponents", x => SceneComponents = x);
			}
		}

		public bool Headless { get; private set; }

		/// <summary>
		/// True for a server's world, false for a client's; GameApplication's worlds always say
		/// which.
		/// </summary>
		public bool? IsServer { get; private set; }

		public bool HasAlias { get; private set; }

		/// <summary>
		/// True for the application's worlds, false for the worlds that only hold data (such as the
		/// game definition).
		/// </summary>
		public bool CreatesSystems { get; private set; }

		public bool Disposed { get; private set; }

		public GameObject Root { get; private set; }

		public GameObject SceneComponents { get; private set; }

		public GameObject LevelComponents { get; private set; }

		public string CurrentLevelPath { get; private set; }

		public bool InCreate { get; private set; }

		public bool InStart { get; private set; }

		public bool InPostStart { get; private set; }

		public bool InStop { get; private set; }

		public bool InDestroy { get; private set; }

		public bool InConstantUpdate { get; private set; }

		/// <summary>
		/// Time of the last update.
		/// </summary>
		public Time DeltaTime { get; private set; }

		/// <summary>
		/// Cancelled when the world is disposed.
		/// </summary>
		public CancellationToken CancellationToken => cancellation.Token;

		/// <summary>
		/// Cancelled when the current level is unloaded.
		/// </summary>
		public CancellationToken LevelCancellationToken => levelCancellation.Token;

		public GameSynchronizationContext Context => GameApplication.Instance?.Context;

		/// <summary>
		/// A level is running: playing (also as the server), paused or stepping; not loading or
		/// stopped.
		/// </summary>
		public bool IsRunning => playMode == PlayMode.Playing || playMode == PlayMode.PlayingPaused || playMode == PlayMode.PlayingStep || playMode == PlayMode.Server;

		public PlayMode PlayMode
		{
			get
			{
				return playMode;
			}
			set
			{
				if (playMode != value)
				{
					PlayMode previous = playMode;
					playMode = value;
					PlayModeChanged?.Invoke(this, new PlayModeChangedEventArgs(value, previous));
				}
			}
		}

		public event EventHandler<PlayModeChangedEventArgs> PlayModeChanged;

		/// <summary>
		/// Raised when a level starts loading, before the current one is unloaded.
		/// </summary>
		public event EventHandler LoadingScene;

		/// <summary>
		/// Raised once a level is loaded and started.
		/// </summary>
		public event EventHandler<LoadingEventArgs> LoadedScene;

		/// <summary>
		/// Raised when the application comes back to the foreground.
		/// </summary>
		public event Action AppFocusGained;

		/// <summary>
		/// How many constant updates the current update has run; a component may set it to 0 to
		/// end them for this update.
		/// </summary>
		public int ConstantFramesInThisUpdate { get; set; }

		/// <summary>
		/// The serialization context of the bit streams this world writes and reads.
		/// </summary>
		public BitStreamContext BitstreamContext { get; private set; }

		private readonly Dictionary<object, Delegate> eventHandlers = new Dictionary<object, Delegate>();

		private readonly List<ComponentGroup> groups = new List<ComponentGroup>();

		private readonly Dictionary<System.Reflection.MethodInfo, ComponentGroup> methodGroups = new Dictionary<System.Reflection.MethodInfo, ComponentGroup>();

		public void AddHandler<T>(WorldEvent<T> key, EventHandler<T> handler)
		{
			eventHandlers.TryGetValue(key, out Delegate current);
			eventHandlers[key] = Delegate.Combine(current, handler);
		}

		public void RemoveHandler<T>(WorldEvent<T> key, EventHandler<T> handler)
		{
			if (eventHandlers.TryGetValue(key, out Delegate current))
			{
				Delegate remaining = Delegate.Remove(current, handler);
				if (remaining == null)
				{
					eventHandlers.Remove(key);
				}
				else
				{
					eventHandlers[key] = remaining;
				}
			}
		}

		/// <summary>
		/// Calls the handlers added for the key, with this world as sender.
		/// </summary>
		public void RaiseEvent<T>(WorldEvent<T> key, T args)
		{
			if (eventHandlers.TryGetValue(key, out Delegate handlers))
			{
				((EventHandler<T>)handlers)(this, args);
			}
		}

		/// <summary>
		/// The components of the world whose type the filter accepts, kept up to date as
		/// components join and leave.
		/// </summary>
		public ComponentGroup GetGroup(Func<Type, bool> filter)
		{
			ComponentGroup group = new ComponentGroup(filter);
			foreach (Component component in Root.AllComponents.Where(x => x.State != Component.LifeState.New && x.State != Component.LifeState.Destroyed))
			{
				group.OnComponentAdded(component);
			}
			groups.Add(group);
			return group;
		}

		/// <summary>
		/// The group of the components whose type overrides that virtual method of Component
		/// (OnBeforeRender...): one group per method, made on first use.
		/// </summary>
		public ComponentGroup GetGroup(System.Reflection.MethodInfo method)
		{
			if (!methodGroups.TryGetValue(method, out ComponentGroup group))
			{
				Type[] parameters = method.GetParameters().Select(x => x.ParameterType).ToArray();
				group = GetGroup(t => t.GetMethod(method.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, parameters, null)?.DeclaringType != method.DeclaringType);
				methodGroups[method] = group;
			}
			return group;
		}

		/// <summary>
		/// Where the line meets the active box colliders (LegacyAxisBoxColliderComponent) of the
		/// layers in the mask, nearest first.
		/// </summary>
		public IEnumerable<CollisionResult> CollideAllWithLine(Line3 line, CollisionMask mask)
		{
			List<CollisionResult> results = new List<CollisionResult>();
			foreach (LegacyAxisBoxColliderComponent collider in EnumerateActiveComponents<LegacyAxisBoxColliderComponent>())
			{
				if (((int)mask & (1 << (int)collider.CollisionLayer)) == 0)
				{
					continue;
				}
				// The line is taken into the collider's space, where the box is axis aligned: the
				// slabs of the three axes give the part of the line inside the box.
				GameObject go = collider.GameObject;
				Vector3 start = go.WorldToObject(line.Start);
				Vector3 delta = go.WorldToObject(line.End) - start;
				float enter = 0, exit = 1;
				float[] s = { start.X, start.Y, start.Z }, d = { delta.X, delta.Y, delta.Z };
				float[] min = { collider.AxisBox.MinEdge.X, collider.AxisBox.MinEdge.Y, collider.AxisBox.MinEdge.Z };
				float[] max = { collider.AxisBox.MaxEdge.X, collider.AxisBox.MaxEdge.Y, collider.AxisBox.MaxEdge.Z };
				for (int axis = 0; axis < 3 && enter <= exit; axis++)
				{
					if (System.Math.Abs(d[axis]) < 1e-12f)
					{
						if (s[axis] < min[axis] || s[axis] > max[axis])
						{
							exit = -1;
						}
						continue;
					}
					float t0 = (min[axis] - s[axis]) / d[axis], t1 = (max[axis] - s[axis]) / d[axis];
					enter = System.Math.Max(enter, System.Math.Min(t0, t1));
					exit = System.Math.Min(exit, System.Math.Max(t0, t1));
				}
				if (enter <= exit)
				{
					Vector3 position = line.Start + (line.End - line.Start) * enter;
					results.Add(new CollisionResult { Collider = collider, Position = position, Distance = (position - line.Start).Length });
				}
			}
			return results.OrderBy(x => x.Distance).ToList();
		}

		/// <summary>
		/// The nearest of CollideAllWithLine, null when the line meets nothing.
		/// </summary>
		public CollisionResult CollideClosestWithLine(Line3 line, CollisionMask mask)
		{
			return CollideAllWithLine(line, mask).FirstOrDefault();
		}

		/// <summary>
		/// The shadow map component of the world, null without one.
		/// </summary>
		public ShadowMapComponent GetShadowMap()
		{
			return GetGlobalComponent<ShadowMapComponent>();
		}

		/// <summary>
		/// The group of the components of type T and its subtypes.
		/// </summary>
		public ComponentGroup GetGroup<T>()
		{
			return GetGroup(t => typeof(T).IsAssignableFrom(t));
		}

		/// <summary>
		/// The camera that the world is rendered through (see CameraComponent.OnActivate).
		/// </summary>
		public CameraComponent MainCamera { get; set; }

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr World_GetAnimSystem_private(IntPtr self);

		/// <summary>
		/// The native animation system that the world's animators run in.
		/// </summary>
		public IntPtr GetAnimSystemHandle()
		{
			return World_GetAnimSystem_private(((INativeReference)this).Self);
		}

		/// <summary>
		/// A template context for objects made for this world.
		public TemplateContext CreateTemplateContext()
		{
			return GameApplication.Instance.GetSystem<TemplateSystem>().CreateTemplateContext(this);
		}

		/// <summary>
		/// The current level as a template: the level template it was loaded from, with the
		/// values of its objects as they are now.
		/// </summary>
		public TObject SaveToTemplate()
		{
			return GameApplication.Instance.GetSystem<TemplateSystem>().CreateTemplate(LevelComponents ?? new GameObject("Level"));
		}

		private void OnAppFocusGained()
		{
			AppFocusGained?.Invoke();
		}

		/// <summary>
		/// Raised for each component that joins the world, after its OnCreate.
		/// </summary>
		public event Action<Component> AnyComponentAdded;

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

		public T GetApplicationSystem<T>() where T : ISystem
		{
			return GameApplication.Instance.GetSystem<T>();
		}

		/// <summary>
		/// The first component of type T among the scene components, else on the level root, else
		/// anywhere in the world; null without one.
		/// </summary>
		public T GetGlobalComponent<T>() where T : class
		{
			if (Disposed)
			{
				return null;
			}
			return SceneComponents?.GetComponent<T>() ?? LevelComponents?.GetComponent<T>() ?? Root.AllComponents.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Every active component of type T, scene components first; Ordered gives them in the
		/// order of the tree (as EnumerateActiveComponents does anyway).
		/// </summary>
		public IEnumerable<T> EnumerateActiveComponents<T>(ComponentGroupOptions options) where T : class
		{
			return EnumerateActiveComponents<T>();
		}

		/// <summary>
		/// Every active component of type T, scene components first.
		/// </summary>
		public IEnumerable<T> EnumerateActiveComponents<T>() where T : class
		{
			return Root.AllComponents.Where(x => x.Active).OfType<T>();
		}

		/// <summary>
		/// Loads the level that the arguments name: the current level is unloaded, the new tree is
		/// made from the arguments' template (an empty level without one) and joined, then started.
		/// </summary>
		public void LoadLevel(LevelArguments args, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			LoadingScene?.Invoke(this, EventArgs.Empty);
			PlayMode = PlayMode.Loading;
			RestartSynchronization();
			UnloadLevel();
			CurrentLevelPath = args.LevelPath;
			AddTree(args.Template, "Level", x => LevelComponents = x);
			ct.ThrowIfCancellationRequested();
			StartPending();
			PlayMode = IsServer == true ? PlayMode.Server : PlayMode.Playing;
			LoadedScene?.Invoke(this, new LoadingEventArgs(args.LevelPath));
		}

		/// <summary>
		/// The synchronization's network ids and level path are the level's: it stops with the
		/// level that is left and starts again with the new one (the other scene components keep
		/// running).
		/// </summary>
		private void RestartSynchronization()
		{
			Component synchronization = this.GetSynchronization();
			if (synchronization?.State != Component.LifeState.Started)
			{
				return;
			}
			Stop(new[] { synchronization });
			synchronization.State = Component.LifeState.Created;
			pendingStart.Add(synchronization);
		}

		public void LoadLevelFromFile(string levelPath, CancellationToken ct = default(CancellationToken))
		{
			LoadLevel(LevelArguments.FromFile(levelPath), ct);
		}

		public void LoadLevelFromTemplate(TObject template, CancellationToken ct = default(CancellationToken))
		{
			LoadLevel(new LevelArguments { Template = template, LevelPath = template?.SourceName }, ct);
		}

		/// <summary>
		/// Stops and destroys the current level's components and drops the level.
		/// </summary>
		public void UnloadLevel()
		{
			if (LevelComponents == null)
			{
				return;
			}
			levelCancellation.Cancel();
			levelCancellation = new CancellationTokenSource();
			RemoveTree(LevelComponents);
			LevelComponents = null;
			CurrentLevelPath = null;
		}

		/// <summary>
		/// Makes the tree and joins it under the root; join names it (as SceneComponents or
		/// LevelComponents) before its components are created, since they look each other up there.
		/// </summary>
		private void AddTree(TObject template, string defaultName, Action<GameObject> join)
		{
			batchDepth++;
			GameObject tree;
			try
			{
				tree = template != null ? GameApplication.Instance.GetSystem<TemplateSystem>().CreateGameObject(template, this) : new GameObject();
				if (string.IsNullOrEmpty(tree.Name) || tree.Name == "default")
				{
					tree.Name = defaultName;
				}
				Root.AddGameObject(tree);
				join(tree);
			}
			finally
			{
				batchDepth--;
			}
			Component[] components = tree.AllComponents.ToArray();
			InCreate = true;
			try
			{
				foreach (Component component in components)
				{
					Create(component);
				}
			}
			finally
			{
				InCreate = false;
			}
			foreach (Component component in components)
			{
				AnyComponentAdded?.Invoke(component);
			}
		}

		private void RemoveTree(GameObject tree)
		{
			Component[] components = tree.AllComponents.ToArray();
			StopAndDestroy(components);
			batchDepth++;
			try
			{
				tree.Destroy();
			}
			finally
			{
				batchDepth--;
			}
		}

		private void Create(Component component)
		{
			if (component.State != Component.LifeState.New)
			{
				return;
			}
			component.State = Component.LifeState.Created;
			component.RunCreate();
			pendingStart.Add(component);
			foreach (ComponentGroup group in groups)
			{
				group.OnComponentAdded(component);
			}
		}

		/// <summary>
		/// OnStart for every component waiting, then OnPostStart for the same ones, then OnActivate
		/// for those active.
		/// </summary>
		private void StartPending()
		{
			while (pendingStart.Count > 0)
			{
				Component[] starting = pendingStart.Where(x => x.State == Component.LifeState.Created).ToArray();
				pendingStart.Clear();
				InStart = true;
				try
				{
					foreach (Component component in starting)
					{
						component.State = Component.LifeState.Started;
						component.OnStart();
					}
				}
				finally
				{
					InStart = false;
				}
				InPostStart = true;
				try
				{
					foreach (Component component in starting)
					{
						component.OnPostStart();
					}
				}
				finally
				{
					InPostStart = false;
				}
				foreach (Component component in starting)
				{
					UpdateActivation(component);
				}
			}
		}

		private void StopAndDestroy(IList<Component> components)
		{
			Stop(components);
			InDestroy = true;
			try
			{
				foreach (Component component in components)
				{
					if (component.State != Component.LifeState.New && component.State != Component.LifeState.Destroyed)
					{
						component.State = Component.LifeState.Destroyed;
						component.RunDestroy();
						foreach (ComponentGroup group in groups)
						{
							group.OnComponentRemoved(component);
						}
					}
					pendingStart.Remove(component);
				}
			}
			finally
			{
				InDestroy = false;
			}
		}

		/// <summary>
		/// OnDeactivate for the active ones, then OnStop, for every started component.
		/// </summary>
		private void Stop(IList<Component> components)
		{
			InStop = true;
			try
			{
				foreach (Component component in components)
				{
					if (component.State == Component.LifeState.Started)
					{
						if (component.Activated)
						{
							component.Activated = false;
							component.OnDeactivate();
						}
						component.State = Component.LifeState.Stopped;
						component.OnStop();
					}
				}
			}
			finally
			{
				InStop = false;
			}
		}

		private void UpdateActivation(Component component)
		{
			if (component.State != Component.LifeState.Started)
			{
				return;
			}
			bool active = component.Active;
			if (active != component.Activated)
			{
				component.Activated = active;
				if (active)
				{
					component.OnActivate();
				}
				else
				{
					component.OnDeactivate();
				}
			}
		}

		/// <summary>
		/// A game object added to the running world (not while a tree is being made) starts at once,
		/// so whoever added it can use it straight away.
		/// </summary>
		internal void StartAdded()
		{
			if (batchDepth > 0 || Disposed)
			{
				return;
			}
			StartPending();
		}

		internal void OnComponentAdded(Component component)
		{
			if (batchDepth > 0 || Disposed)
			{
				return;
			}
			Create(component);
			AnyComponentAdded?.Invoke(component);
		}

		internal void OnComponentRemoving(Component component)
		{
			if (batchDepth > 0)
			{
				return;
			}
			StopAndDestroy(new[] { component });
		}

		internal void OnGameObjectDestroying(GameObject gameObject)
		{
			if (batchDepth > 0)
			{
				return;
			}
			StopAndDestroy(gameObject.AllComponents.ToArray());
		}

		internal void OnComponentEnabledChanged(Component component)
		{
			UpdateActivation(component);
		}

		internal void OnGameObjectEnabledChanged(GameObject gameObject)
		{
			foreach (Component component in gameObject.AllComponents)
			{
				UpdateActivation(component);
			}
		}

		/// <summary>
		/// One frame: components added since the last frame are started, then, while playing,
		/// OnConstantUpdate runs once per elapsed fixed step (at most the game definition's
		/// PhysicsMaxFramesPerUpdate), then OnUpdate and OnPostUpdate on every active component.
		/// </summary>
		public void Update(double dt)
		{
			if (Disposed)
			{
				return;
			}
			DeltaTime = Time.FromSeconds((float)dt);
			StartPending();
			if (playMode != PlayMode.Playing && playMode != PlayMode.PlayingStep && playMode != PlayMode.Server)
			{
				if (playMode == PlayMode.PlayingPaused)
				{
					// Components that must run while paused (the UI, for one) still get OnUpdate.
					foreach (Component component in Root.AllComponents.Where(x => x.State == Component.LifeState.Started && x.Active && x.UpdateOnPause).ToArray())
					{
						component.OnUpdate();
					}
				}
				if (playMode == PlayMode.Loading)
				{
					// Components that keep the game alive while a level loads (network links, for
					// one) ask for their OnUpdate then.
					foreach (Component component in Root.AllComponents.Where(x => x.State == Component.LifeState.Started && x.Active && x.UpdateOnLoad).ToArray())
					{
						component.OnUpdate();
					}
				}
				return;
			}
			Component[] active = Root.AllComponents.Where(x => x.State == Component.LifeState.Started && x.Active).ToArray();
			GameDefinitionComponent definition = GameApplication.Instance?.Defs;
			float constantRate = definition != null && definition.PhysicsFramerate > 0 ? definition.PhysicsFramerate : 30.0f;
			int maxSteps = definition != null && definition.PhysicsMaxFramesPerUpdate > 0 ? definition.PhysicsMaxFramesPerUpdate : 4;
			double step = 1.0 / constantRate;
			constantTimeAccumulator += dt;
			int steps = 0;
			ConstantFramesInThisUpdate = System.Math.Min((int)(constantTimeAccumulator / step), maxSteps);
			InConstantUpdate = true;
			try
			{
				while (steps < ConstantFramesInThisUpdate)
				{
					constantTimeAccumulator -= step;
					steps++;
					foreach (Component component in active)
					{
						if (component.State == Component.LifeState.Started)
						{
							component.OnConstantUpdate();
						}
					}
				}
			}
			finally
			{
				InConstantUpdate = false;
			}
			// A long frame does not leave a debt for the next ones.
			constantTimeAccumulator = Mathf.Clamp((float)constantTimeAccumulator, 0.0f, (float)step);
			foreach (Component component in active)
			{
				if (component.State == Component.LifeState.Started)
				{
					component.OnUpdate();
				}
			}
			foreach (Component component in active)
			{
				if (component.State == Component.LifeState.Started)
				{
					component.OnPostUpdate();
				}
			}
			if (playMode == PlayMode.PlayingStep)
			{
				PlayMode = PlayMode.PlayingPaused;
			}
		}

		/// <summary>
		/// The layers of a render pass, in the order they are drawn; the post-process chain runs
		/// the post-processes of a layer once the layers before it are drawn.
		/// </summary>
		public enum RenderLayer
		{
			Scene = 0,
			Deferred = 1,
			Transparent = 2,
			PostProcess = 3,
			Menu = 4
		}

		private static readonly RenderLayer[] RenderLayers = (RenderLayer[])Enum.GetValues(typeof(RenderLayer));

		/// <summary>
		/// What a render pass drew (RenderStats of a GameView).
		/// </summary>
		public struct RenderStatsType
		{
			public int ComponentCount;

			public Profiler.SceneStats SceneStats;
		}

		/// <summary>
		/// Raised with the layer (a RenderLayer value) before and after each layer of a render pass
		/// is drawn.
		/// </summary>
		public static event Action<int> BeginRenderLayer;

		public static event Action<int> EndRenderLayer;

		/// <summary>
		/// The render pass being drawn, or the last one drawn.
		/// </summary>
		public RenderInfo RenderInfo { get; private set; }

		/// <summary>
		/// The post-processes of the world's views (see PostProcessChain), made with the first pass
		/// that post-processes.
		/// </summary>
		public PostProcessManager PostProcessManager { get; private set; }

		/// <summary>
		/// OnBeforeRender then OnRender on every active started component.
		/// </summary>
		public void Render(RenderFilter filter, bool clear)
		{
			Render(new RenderInfo(this, filter, clear), filter, true);
		}

		/// <summary>
		/// Draws a pass: OnBeforeRender on every active started component, then each layer in turn
		/// (OnRender on its components: those of IRenderLayerable that have the layer, the others
		/// in the Scene layer; the Deferred layer only with an IDeferredRenderer), between
		/// BeginRenderLayer and EndRenderLayer; with the PostProcess filter, inside the
		/// post-process chain of the pass's view.
		/// </summary>
		public RenderStatsType Render(RenderInfo renderInfo, RenderFilter filter, bool mainView)
		{
			if (Disposed)
			{
				return default(RenderStatsType);
			}
			renderInfo.World = this;
			renderInfo.Filter = filter;
			renderInfo.Clear = (filter & RenderFilter.ClearColor) != 0;
			RenderInfo = renderInfo;
			Component[] active = Root.AllComponents.Where(x => x.State == Component.LifeState.Started && x.Active).ToArray();
			foreach (Component component in active)
			{
				component.OnBeforeRender(renderInfo);
			}
			bool postProcess = (filter & RenderFilter.PostProcess) != 0 && renderInfo.PostProcessVisible && !Headless;
			if (postProcess)
			{
				PostProcessManager = PostProcessManager ?? new PostProcessManager();
				PostProcessManager.OnBeginPostProcess(this);
			}
			bool deferred = active.OfType<IDeferredRenderer>().Any();
			foreach (RenderLayer layer in RenderLayers)
			{
				if (layer == RenderLayer.Deferred && !deferred)
				{
					continue;
				}
				BeginRenderLayer?.Invoke((int)layer);
				foreach (Component component in active)
				{
					if (component is IRenderLayerable layerable ? layerable.HasEffectiveRenderLayer((int)layer) : layer == RenderLayer.Scene)
					{
						component.OnRender(renderInfo);
					}
				}
				EndRenderLayer?.Invoke((int)layer);
			}
			if (postProcess)
			{
				PostProcessManager.OnEndPostProcess(this);
			}
			foreach (UIRootComponent component in active.OfType<UIRootComponent>())
			{
				component.OnEndRenderLayer(renderInfo);
			}
			return new RenderStatsType { ComponentCount = active.Length, SceneStats = GameApplication.Instance?.UpdateSceneStats() ?? default(Profiler.SceneStats) };
		}

		public Task RenderAsync(RenderFilter filter, bool clear)
		{
			TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
			GameApplication.Instance.RenderContext.Run(delegate
			{
				try
				{
					Render(filter, clear);
					done.SetResult(true);
				}
				catch (Exception ex)
				{
					done.SetException(ex);
				}
			}, SynchronizationContextRunOption.Post);
			return done.Task;
		}

		/// <summary>
		/// Unloads the level, then stops and destroys the scene components.
		/// </summary>
		public void Dispose()
		{
			if (Disposed)
			{
				return;
			}
			PlayMode = PlayMode.Stopped;
			if (GameApplication.Instance != null)
			{
				GameApplication.Instance.AppFocusGained -= OnAppFocusGained;
			}
			UnloadLevel();
			RemoveTree(Root);
			SceneComponents = null;
			PostProcessManager?.Dispose();
			PostProcessManager = null;
			Disposed = true;
			cancellation.Cancel();
			if (self != IntPtr.Zero)
			{
				World_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr World_Construct([MarshalAs(UnmanagedType.U1)] bool headless);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void World_Destruct(IntPtr self);
	}
}

namespace Ixtarex.Engine
{
	public static class EnumExtensions
	{
		/// <summary>
		/// The enum value as its integer (the index or flag that the native engine takes).
		/// </summary>
		public static int ToInt(this Enum value)
		{
			return Convert.ToInt32(value);
		}
	}
}

/*
 * Declares the scene-root synchronization component: its enums, state and lifecycle. OnCreate
 * resolves the client and server components and subscribes to their events. OnStart resets ids
 * and, on a server, begins watching components that need network ids. Each constant update replays
 * packets buffered during loading, runs queued load RPCs once loading ends, and calls Synchronize.
 * OnPostUpdate sends queued RPCs, and OnUpdate clears the per-frame sync flag and flushes batched
 * RPC packets. A synchronized inactive-object set makes clients disable the objects the server
 * reports as inactive.
 */
#pragma warning disable 169
#pragma warning disable 1720

using System;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.Logs;
using System.Threading;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Added to scene root, used to sync object over network.
	/// </summary>
	[KeepInHeadlessMode(true)]
	[Component("Network/Synchronization", true)]
	public partial class SynchronizationComponent : Component
	{
		#region Definitions

		/// <summary>
		/// Passed to SetError as the int module. Values continue from 0, so GamePortal is 1 and
		/// Network is 2; NoError is -1 and GameSpecific is 1000.
		/// </summary>
		public enum ErrorModules
		{
			NoError = -1,
			Synchronization = 0,
			GamePortal,
			Network,
			GameSpecific = 1000
		}

		public enum Errors
		{
			FrameFailed = 0,
			InvalidFrameId,
			UserIsBanned,
			PacketRejectedByServer,
			ChecksumError,
		}

		/// <summary>
		/// Matches the parameters of SetError, which raises OnError with them.
		/// </summary>
		public delegate void ErrorFunction(object sender, int module, int errorCode, string title, string message, string debugInfo, bool disconnect);

		/// <summary>
		/// In Transactional mode Synchronize runs only after RequestSynchronization; Continuous
		/// does not need a request.
		/// </summary>
		public enum SynchronizationMode
		{
			Continuous,

			Transactional
		}

		/// <summary>
		/// CommandFlow always returns Free, so ControlsCommandFlow is always true.
		/// </summary>
		public enum CommandFlowType
		{
			ServerControlled,
			ClientControlled,
			Free
		}

		public enum SynchronizationState
		{
			OK,
			Error = -1
		}

		public enum PacketType
		{
			Reliable,
			Unreliable
		}

		public enum Protocol
		{
			UDP,
			TCP,
			AUTO
		}

		/// <summary>
		/// Informations about the level at synchronization startup
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{LevelPath}#{Id}")]
		public struct LevelInfo
		{
			public string LevelPath;
			public string LevelTemplate;
			public string Id ;

			public LevelInfo(string levelPath, World world = null)
			{
				LevelPath = levelPath;
				Id = System.Guid.NewGuid().ToString();
				if (world != null && world.IsServer == true)
				{
					var t = world.SaveToTemplate();
					LevelTemplate = t.ToString("j");
				}
				else
				{
					LevelTemplate = null;
				}
			}
		}

		/// <summary>
		/// A source with a channel routes the RPC to that channel; without one, it goes out by its
		/// reliability to every eligible connection.
		/// </summary>
		public struct QueuedRPC
		{
			public QueuedRPC(RPC rpc, RemoteSource source = null)
			{
				this.RPC = rpc;
				this.Source = source;
			}

			public RPC RPC { get; private set; }
			public RemoteSource Source { get; private set; }
		}

		#endregion

		#region Public members
		public bool ReflectLevelTemplate { get; set; }

		/// <summary>
		/// Collects queued RPCs into one packet per transport protocol or channel, sent once per update.
		/// </summary>
		public bool SendRPCOncePerUpdate { get; set; }

		/// <summary>
		/// Prevent performing multiple synchro in a frame, can be forced with Synchronize(true) call
		/// </summary>
		public bool PreventMultipleSynchronizationPerFrame { get; set; } = true;

		public bool Verbose { get; set; }

		public int SecondsDeviationAllowedForFrameValidation { get; set; }

		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool Paused
		{
			get { return paused; }
			set { NotifySet(ref paused, value); }
		}

		public bool ControlsCommandFlow { get { return CommandFlow == CommandFlowType.Free; } }

		/// <summary>
		/// True only for an enabled server component; false when there is none.
		/// </summary>
		public bool IsServer { get { return Server?.Enabled ?? false; } }

		public bool IsClient { get { return Client?.Enabled ?? false; } }

		/// <summary>
		/// Each role counts only when it is enabled and reports itself connected.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return (IsServer && (Server?.IsConnected ?? false)) || (IsClient && (Client?.IsConnected ?? false));
			}
		}

		public bool IsSynchronizationPaused
		{
			get { return isSynchronizationPaused; }
			set { NotifySet(ref isSynchronizationPaused, value); }
		}

		public SynchronizationMode Mode { get; set; }

		/// <summary>
		/// True while the world runs constant updates or lifecycle phases, while it is loading, or
		/// while an RPC executes.
		/// </summary>
		public bool InDeterministicWorld
		{
			get
			{
				return World.InConstantUpdate || World.InCreate || World.InStart || World.InPostStart || World.InStop || World.InDestroy || World.PlayMode == PlayMode.Loading || IsExecutingRPC;
			}
		}

		#endregion

		#region Private members

		private Dictionary<uint, RemoteRequestContext> Requests = new Dictionary<uint, RemoteRequestContext>();

		protected Queue<RPC> RPCToExecuteOnLoad = new Queue<RPC>();

		/// <summary>
		/// byId and byGameObject are inverse maps and are updated together. byIdToSync is the
		/// subset that Synchronize writes. gameObjectSyncInfos is filled only on a server. toDelete
		/// holds ids waiting for RemoveObjectsToDelete.
		/// </summary>
		private Dictionary<int, GameObject> byId = new Dictionary<int, GameObject>();

		private Dictionary<int, GameObject> byIdToSync = new Dictionary<int, GameObject>();

		private Dictionary<GameObject, int> byGameObject = new Dictionary<GameObject, int>();

		private Dictionary<int, GameObjectSyncInfo> gameObjectSyncInfos = new Dictionary<int, GameObjectSyncInfo>();

		private List<int> toDelete = new List<int>();

		private List<GameObject> onMapPersistents = new List<GameObject>();

		/// <summary>
		/// Per-connection settings
		/// void (SynchronizationSettings)
		/// </summary>
		protected Dictionary<Connection, SynchronizationSettings> SyncSettings { get; set; } = new Dictionary<Connection, SynchronizationSettings>();

		/// <summary>
		/// Holds copies of packets, since the received buffers are reused by the network code.
		/// </summary>
		private Queue<Connection.DataReceivedEventArgs> bufferedMessages = new Queue<Connection.DataReceivedEventArgs>();

		protected List<QueuedRPC> queuedRPC = new List<QueuedRPC>();

		private HashSet<GameObject> deactivatedObjects = new HashSet<GameObject>();

		protected bool wasSynchronizeInFrame;

		/// <summary>
		/// Scratch stream holding one member's serialized value during SyncFromGameObject; created
		/// in OnCreate.
		/// </summary>
		private BitStream cachedSerializedValue;

		protected LevelInfo levelPath;

		private bool paused;

		private bool isSynchronizationPaused;

		/// <summary>
		/// Set by OnLevelPathChanged, World.LoadingScene and OnStop; cleared only in
		/// OnConstantUpdate, which then replays the buffered packets.
		/// </summary>
		protected bool ShouldBufferMessage;

		/// <summary>
		/// Non-null only while a reliable synchronization packet is being read.
		/// </summary>
		protected CancellationTokenSource synchronizeCancellationToken;

		#endregion

		#region Initialization

		/// <summary>
		/// The deviation allowed for frame validation defaults to 30 seconds.
		/// </summary>
		public SynchronizationComponent()
		{
			NextId = 0;

			SecondsDeviationAllowedForFrameValidation = 30;
			State = SynchronizationState.OK;

			CachedServerData = new Dictionary<int, object>();
		}

		#endregion

		#region Events

		protected virtual void OnSynchronizationStarted()
		{
			SynchronizationStarted?.Invoke();
		}

		protected virtual void OnSynchronizationReady()
		{
			SynchronizationReady?.Invoke();			
		}

		protected virtual void OnSynchronizationException(Exception e)
		{
			this.SynchronizationException?.Invoke(e);
		}

		public event Action SynchronizationStarted;
		public event Action SynchronizationReady;
		public event Action<Exception> SynchronizationException;

		#endregion

		#region Lifetime

		/// <summary>
		/// In the first constant update after buffering, the order is: replay packets, raise
		/// SynchronizationReady, run queued load RPCs. The RPCs therefore see the state from the
		/// replayed packets. Synchronize runs on every constant update.
		/// </summary>
		public override void OnConstantUpdate()
		{
			base.OnConstantUpdate();

			if (ShouldBufferMessage)
			{
				// The flag is cleared before the replay, since ProcessQueuedPackets stops while it
				// is set; a replayed level change sets it again and stops the replay.
				ShouldBufferMessage = false;

				// process packets that should have been processed in OnLevelPathChanged, but where not (because of min/max frame rate of a mobile client)
				ProcessQueuedPackets();
				OnSynchronizationReady();
				while (RPCToExecuteOnLoad.Count != 0)
					RPCToExecuteOnLoad.Dequeue().Execute();
			}

			Synchronize();
		}

		/// <summary>
		/// While buffering, RPCs are held back; on a client they also wait until the link is ready.
		/// </summary>
		public override void OnPostUpdate()
		{
			base.OnPostUpdate();
			if (!ShouldBufferMessage)
			{
				// avoid sending rpc before the whole scene was recieved, since we wont be able to resolve GameObjectReference properly for example
				// ended up beeing a pb, because game was already loaded...
				if (IsServer || (Client != null && Client.CurrentClientLink.IsReady))
				{
					ProcessQueuedRPC();
				}
			}

			if (SendRPCOncePerUpdate)
				SendRPCNetworkPacket();
		}

		/// <summary>
		/// Forces a reliable-only synchronization first, so object state reaches peers before RPCs
		/// that may refer to it. If the owner cannot synchronize, the RPCs stay queued. A server
		/// with no connected client discards the queue. RPCs without a component are dropped. A
		/// failed write rewinds the packet, drops that RPC and throws, leaving the rest queued.
		/// </summary>
		public void ProcessQueuedRPC()
		{
			if (queuedRPC.Count <= 0)
				return;

			RequestSynchronization();
			if (IsSynchronizationOwner && !Synchronize(true, false))
				return;

			if (SceneExtentions.IsServer(World) && !Server.Connections.Any(x => x.IsConnected == true))
			{
				// avoid keeping RPC event after disconnection
				queuedRPC.Clear();
				return;
			}

			while (queuedRPC.Count > 0)
			{
				var current = queuedRPC.First();
				var rpc = current.RPC;
				if (rpc.Component == null)
				{
					queuedRPC.RemoveAt(0);
					continue;
				}

				var networkPacket = GetRPCNetworkPacket(rpc, current.Source?.Channel);

				// The write position is saved so a failed write can be undone, keeping a shared
				// batched packet free of a partial RPC.
				int offsetOnFailure = networkPacket.BitStream.Tell();
				try
				{
					networkPacket.BitStream.Write(rpc);
				}
				catch (Exception e)
				{
					networkPacket.BitStream.Seek(offsetOnFailure);
					queuedRPC.RemoveAt(0);
					throw new SynchronizationException(string.Format("Failed to send queuedRPC {0}", rpc.Name), e);
				}

				// With batching on, nothing is sent here; SendRPCNetworkPacket sends the batched
				// packets later.
				if (current.Source != null && current.Source.Channel != null)
				{
					if (!SendRPCOncePerUpdate)
						SendPacket(networkPacket, current.Source.Channel);
				}
				else
				{
					if (!SendRPCOncePerUpdate)
						SendPacket(networkPacket, rpc.Reliable ? TransportProtocol.Reliable : TransportProtocol.Unreliable);
				}

				queuedRPC.RemoveAt(0);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (!ShouldBufferMessage)
			{
				// Pending deletions wait while buffering, since buffered packets may still refer
				// to those objects.
				RemoveObjectsToDelete();
			}

			//Ensure the master only sends deltas after processing a tick with the delta change
			if (!ControlsCommandFlow || Paused)
			{
				// The constant-frame count is zeroed whenever this component does not control
				// command flow or is paused.
				this.World.ConstantFramesInThisUpdate = 0;
			}

			if (SendRPCOncePerUpdate)
				SendRPCNetworkPacket();

			// Reset each update, so PreventMultipleSynchronizationPerFrame limits Synchronize to
			// one run per frame.
			wasSynchronizeInFrame = false;
		}

		/// <summary>
		/// The collections are assigned before Client and Server are resolved. At that point
		/// IsClient is false, so both setters take their non-client branch.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();

			ObjectsCreationSettings = new SynchronizationFriendlyDictionary<int, GameObjectCreationSettings>();
			inactiveObjects = new SynchronizationFriendlyHashSet<GameObject>();
			levelPath = new LevelInfo(this.World.CurrentLevelPath, ReflectLevelTemplate ? this.World : null);
			cachedSerializedValue = new BitStream(World.BitstreamContext, BitStream.AccessMode.Write);
			World.LoadingScene += World_LoadingScene;
			AllowTimeStampSynchronization = true;

			Client = ClientModeExtension.GetClient(World);
			Server = ServerExtensions.GetServer(World);
			if (Server != null)
			{
				Server.DataReceived += DataReceived;
				Server.ClosingConnection += Server_ClosingConnection;
				Server.PausingServer += Server_PausingConnection;
				Server.ResumingServer += Server_ResumingConnection;
				Server.ConnectionClosed += Server_ConnectionClosed;
			}
			if (Client != null)
			{
				Client.DataReceived += DataReceived;
				Client.Disconnected += Client_Disconnected;
				Client.LinkReady += Client_LinkReady;
				SynchronizationStarted += SynchronizationComponent_SynchronizationStarted;
			}

			// Registers the core library, the online platform assembly and every component
			// assembly with TypeID.
			TypeID.EnableAssembly(typeof(int).Assembly);
			TypeID.EnableAssembly(typeof(Ixtarex.OnlinePlatform.Federation).Assembly);

			foreach (var assemb in ComponentAssemblies.Assemblies)
				TypeID.EnableAssembly(assemb);
		}

		private SynchronizationFriendlyHashSet<GameObject> _inactiveObjects;
		/// <summary>
		/// On a client, the old set is cleared and unhooked, every member of the new set is handled
		/// as an Add (disabling it locally), and the new set is hooked. On a server, the
		/// dirty-marking handler is moved to the new set and the member is marked dirty.
		/// </summary>
		SynchronizationFriendlyHashSet<GameObject> inactiveObjects
		{
			get { return _inactiveObjects; }
			set
			{
				var oldList = _inactiveObjects;
				if (NotifySet(ref _inactiveObjects, value))
				{
					if (IsClient)
					{
						if (oldList != null)
						{
							oldList.Clear();
							oldList.CollectionChanged -= InactiveObjects_CollectionChanged;
						}
						if (_inactiveObjects != null)
						{
							_inactiveObjects.ForEach(inactiveObject =>
							{
								InactiveObjects_CollectionChanged(_inactiveObjects, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, inactiveObject));
							});
							_inactiveObjects.CollectionChanged += InactiveObjects_CollectionChanged;
						}
					}
					else
					{
						if (oldList != null)
						{
							_inactiveObjects.CollectionChanged -= InactiveObjects_CollectionChangedServer;
						}
						if (_inactiveObjects != null)
						{
							_inactiveObjects.CollectionChanged += InactiveObjects_CollectionChangedServer;
						}

						this.SetComponentPropertyDirty(this, "cInactiveObjects");
					}
				}
			}
		}

		private void InactiveObjects_CollectionChangedServer(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			this.SetComponentPropertyDirty(this, "cInactiveObjects");
		}

		/// <summary>
		/// Client side: an Add disables active objects that have a parent, a Remove enables objects
		/// that have a parent, and a Reset enables every item still in the set.
		/// </summary>
		void InactiveObjects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					foreach (var item in e.NewItems)
					{
						var go = (GameObject)item;
						if (go != null && go.Parent != null && go.Active == true)
							go.Enabled = false;
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					foreach (var item in e.OldItems)
					{
						var go = (GameObject)item;
						if (go?.Parent != null)
							go.Enabled = true;
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					foreach (var item in ((SynchronizationFriendlyHashSet<GameObject>)sender))
					{
						if (item?.Parent != null)
							item.Enabled = true;
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
				default:
					break;
			}
		}

		/// <summary>
		/// Unreliable synchronization is requested only when the client link enables the unreliable
		/// channel.
		/// </summary>
		void SynchronizationComponent_SynchronizationStarted()
		{
			if (IsClient && Client.CurrentClientLink.Settings.EnableUnreliableChannel)
				StartUnreliableSynchronization();
		}

		void Server_ClosingConnection(object sender, Connection e)
		{
			ClearSynchronizationCache(e);
		}

		/// <summary>
		/// Resuming unpauses, clears this connection's cache and requests a sync, so the next pass
		/// is a full sync for it.
		/// </summary>
		void Server_ResumingConnection(object sender, Connection e)
		{
			IsSynchronizationPaused = false;
			ClearSynchronizationCache(e);
			RequestSynchronization();
		}

		/// <summary>
		/// Pausing blocks Synchronize for all connections, because IsSynchronizationPaused is
		/// checked there.
		/// </summary>
		void Server_PausingConnection(object sender, Connection e)
		{
			IsSynchronizationPaused = true;
			ClearSynchronizationCache(e);
		}

		/// <summary>
		/// Any scene load starts buffering, just as a level change does.
		/// </summary>
		void World_LoadingScene(object sender, EventArgs e)
		{
			ShouldBufferMessage = true;
		}

		void Client_LinkReady(object sender, ClientLink e)
		{
			if (e.Settings.StartSynchronizationUponConnection)
				StartSynchronization(e.Settings.StartRPCSynchronizationUponConnection);
		}

		/// <summary>
		/// After a disconnect, every connection's settings and every buffered packet are discarded.
		/// </summary>
		void Client_Disconnected(object sender, EventArgs e)
		{
			SyncSettings.Clear();
			bufferedMessages.Clear();
		}

		/// <summary>
		/// Marks that an object should not be synchronized
		/// </summary>
		/// <param name="go">Game object.</param>
		/// <param name="allowSynchronization">If set to <c>false</c> the object will will not be syncronized.</param>
		public void AllowSynchronization(GameObject go, bool allowSynchronization)
		{
			// get its id
			int id = GetGameObjectNetworkId(go);
			// Only objects that have an id and a sync info are affected, that is, objects
			// registered on a server.
			if (id != -1)
			{
				GameObjectSyncInfo info;
				if (gameObjectSyncInfos.TryGetValue(id, out info))
					info.AllowSynchronization = allowSynchronization;
			}
		}

		/// <summary>
		/// Flush all connection caches. Next call to Synchronization will be a full sync
		/// </summary>
		public void ClearSynchronizationCache(bool clearCacheOnly = true)
		{
			// Only opened connections are cleared; the keys are copied because the per-connection
			// call can remove entries.
			foreach (var c in SyncSettings.Keys.Where(x => x.State == Connection.ConnectionState.Opened).ToList())
				ClearSynchronizationCache(c, clearCacheOnly);
		}


		/// <summary>
		/// Flush a connection cache. Next call to Synchronization will be a full sync for this connection
		/// </summary>
		public void ClearSynchronizationCache(Connection connection, bool clearCacheOnly = true)
		{
			// With clearCacheOnly, the caches are emptied and the dirty flags reset, so the next
			// sync is full. Otherwise the settings are removed, and the connection is not
			// synchronized until settings are created again.
			if (clearCacheOnly)
			{
				SynchronizationSettings s;
				SyncSettings.TryGetValue(connection, out s);
				if (s != null)
					s.Clear();
				ResetDirtyAttributeCacheForConnection(connection);
			}
			else	
				SyncSettings.Remove(connection);
		}

		/// <summary>
		/// Starts the synchronization.
		/// </summary>
		public override void OnStart()
		{
			// Ids are reset before either role registers objects, so numbering restarts at 0.
			ResetNetworkIds();
			if (IsClient)
			{
				AddGameObject(World.SceneComponents);

				// A client whose recorded level path differs from the loaded level falls back to
				// the current path, without a template.
				if (levelPath.LevelPath != World.CurrentLevelPath)
				{
					// fallback if we don't have a proper level path because we where loaded locally first (not part of scene binding for example)
					levelPath = new LevelInfo(World.CurrentLevelPath);
				}
			}
			else
			{
				// for server, we need to watch game object creation to maintain network id up to date
				synchronizedComponentsGroup = World.GetGroup(t => GetSyncInfo(t).NeedNetworkId || t == typeof(UnsynchronizableComponent));
				// Components that already exist are replayed through the add handler before
				// subscribing, so later additions are caught by the event.
				synchronizedComponentsGroup.Components.ForEach(c => SynchronizedComponentAdded(c, synchronizedComponentsGroup));
				synchronizedComponentsGroup.ComponentAdded += SynchronizedComponentAdded;
				synchronizedComponentsGroup.ComponentRemoved += SynchronizedComponentRemoved;
				levelPath = new LevelInfo(World.CurrentLevelPath, ReflectLevelTemplate ? World : null);
				// Runs after the group replay, so it covers every object now in byIdToSync.
				AddAllComponentPropertiesToDirtyAttributeCache();
			}
			Paused = false;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			World.LoadingScene -= World_LoadingScene;

			if (Server != null)
			{
				Server.DataReceived -= DataReceived;
				Server.ConnectionClosed -= Server_ConnectionClosed;
				Server.PausingServer -= Server_PausingConnection;
				Server.ResumingServer -= Server_ResumingConnection;
				Server.ClosingConnection -= Server_ClosingConnection;
			}

			if (Client != null)
			{
				Client.DataReceived -= DataReceived;
				Client.Disconnected -= Client_Disconnected;
				Client.LinkReady -= Client_LinkReady;
				SynchronizationStarted -= SynchronizationComponent_SynchronizationStarted;
			}
		}

		#endregion

		#region Public method

		/// <summary>
		/// Gets the game object network identifier.
		/// </summary>
		/// <returns>The game object network identifier.</returns>
		/// <param name="go">Go.</param>
		public int GetGameObjectNetworkId(GameObject go)
		{
			int id;
			// -1 means null or not registered; callers test for it before using the id.
			if (go == null || !byGameObject.TryGetValue(go, out id))
				id = -1;

			return id;
		}

		/// <summary>
		/// Gets a gameObject by its network Id.
		/// </summary>
		/// <returns>return null if does not exist or if object is just created</returns>
		/// <param name="id">Identifier.</param>
		public GameObject GetGameObjectByNetworkId(int id)
		{
			GameObject go = null;
			byId.TryGetValue(id, out go);
			return go;
		}

		/// <summary>
		/// Ensures that the state is synchronized between the server and the clients.
		/// </summary>
		/// <returns><c>true</c> iff the server and the clients are in sync or if this component does not control the session.</returns>
		public bool EnsureDeterministic()
		{
			return SceneExtentions.GetSynchronization(this.World).InDeterministicWorld;
		}

		// Error synchronization

		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		public void SetError(int module, int errorCode, string title = "", string message = "", string debugInfo = "", bool disconnect = true)
		{
			// After CheckAndInvoke, a client stops. A server whose error requests a disconnect
			// moves to the Error state, and OnError is raised on any side that is not a client.
			if (this.RemoteCall(true, "SetError").CheckAndInvoke(module, errorCode, title, message, debugInfo, disconnect))
				return;

			if (IsClient)
				return;

			if (IsServer && disconnect)
				State = SynchronizationState.Error;

			if (OnError != null)
				OnError(this, module, errorCode, title, message, debugInfo, disconnect);
		}

		public event ErrorFunction OnError;
		public event Action<ArraySegment<byte>> DataSent;

		#endregion
	}
}

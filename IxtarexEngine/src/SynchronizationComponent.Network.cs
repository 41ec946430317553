/*
 * Applies network traffic to the scene and produces it. Received packets are either held back
 * while a level loads, or sent by packet type to stream synchronization, RPC execution or an
 * overridable server-data hook. The server gives each game object with synchronizable components
 * an integer network id, creation settings and a sync info, and keeps them current as those
 * components come and go. Synchronize then writes per-connection reliable and unreliable streams
 * that carry only dirty or changed members, using per-connection caches and delta encoding.
 * SynchronizeFromStream and SyncToGameObject read the same layout back. A
 * component/member/connection dirty-flag cache decides which reliable members are resent, and RPCs
 * and request/response pairs pass through a queue that can be batched into one packet per protocol
 * or channel.
 */
#pragma warning disable 169

using System.Reflection;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Collections;
using System;
using Ixtarex.Logs;
using Ixtarex.Templates.Serialization.Binary;
using Ixtarex.Util;
using Ixtarex.Templates;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;
using Ixtarex.OnlinePlatform;

#pragma warning disable 1591

namespace Ixtarex.Engine
{
	public partial class SynchronizationComponent
	{
		/// <summary>
		/// Batching packets for RPCs that have no target channel, indexed by the integer value of
		/// TransportProtocol. A slot stays null until GetRPCNetworkPacket fills it, and
		/// SendRPCNetworkPacket sets it back to null after sending it.
		/// </summary>
		NetworkPacket[] rpcNetworkPacketByTransportType = new NetworkPacket[TransportProtocol.Count.ToInt()];
		/// <summary>
		/// Batching packets for RPCs that target a specific channel. After a send the entry is set
		/// to null rather than removed, so the keys stay in the dictionary and the next RPC for
		/// that channel creates a fresh packet.
		/// </summary>
		Dictionary<IChannel, NetworkPacket> rpcNetworkPacketByChannel = new Dictionary<IChannel, NetworkPacket>();
		#region Private method
		/// <summary>
		/// Handles both the server's and the client's DataReceived events, and is called again from
		/// ProcessQueuedPackets with buffered copies. Any exception thrown while decoding or
		/// applying a packet empties the buffer and starts closing the connection without waiting
		/// for it to finish.
		/// </summary>
		private void DataReceived(object sender, Connection.DataReceivedEventArgs args)
		{
			try
			{
				// The watchdog is kept alive for every packet, including packets that are only
				// buffered or that are dropped.
				World.GetApplicationSystem<Watchdog>().NetworkTimer.KeepAlive();

				// received a packet
				var networkPacket = NetworkPacket.CreatePacket(new BitStream(args.Data, World.BitstreamContext));
				// While ShouldBufferMessage is set, nothing is applied. For synchronization
				// packets the leading reliability flag is only peeked, because
				// ProcessSynchronizationMessage reads that same bool again when the packet is
				// replayed.
				if (ShouldBufferMessage)
				{
					bool unreliableSync = networkPacket.PacketType == NetworkPacketType.Synchronization && !networkPacket.BitStream.PeekBool();
					if (!unreliableSync)
					{
						//don't buffer unreliable synchronization packets in LoadingScene state as they might broke the sync
						BufferMessage(args);
					}
					// Unreliable synchronization packets received in this state are discarded, not
					// delayed.
					return;
				}

				switch (networkPacket.PacketType)
				{
					case NetworkPacketType.Synchronization:
						{
							ProcessSynchronizationMessage(args, networkPacket);
						}
						break;
					case NetworkPacketType.RPC:
						// An RPC packet holds one or more RPCs back to back, for example several
						// batched by SendRPCOncePerUpdate. The do-while reads at least one RPC and
						// keeps going while another can be read.
						do
						{
							var rpc = networkPacket.BitStream.Read<RPC>();
							rpc.Execute(args.Channel);
						}
						while (networkPacket.BitStream.CanRead<RPC>());
						break;
					case NetworkPacketType.SimpleServerData:
						ProcessSimpleServerMessage(args, networkPacket);
						break;
					// Ping and Custom packets are accepted and need no handling here.
					case NetworkPacketType.Ping:
						break;
					case NetworkPacketType.Custom:
						break;
				}
			}
			catch (Exception e)
			{
				// Pending buffered packets are dropped before the connection is closed, so
				// ProcessQueuedPackets will not replay them afterwards.
				bufferedMessages.Clear();
				// The close is not awaited; FireAndForgetTask lets the receive handler return at
				// once.
				OnSynchronizationException(args.Channel.Connection, e, args.Channel.Connection.CancellationToken).FireAndForgetTask();
			}
		}

		/// <summary>
		/// Override point for SimpleServerData packets. The base body is empty, so these packets
		/// have no effect unless a subclass handles them.
		/// </summary>
		public virtual void ProcessSimpleServerMessage(Connection.DataReceivedEventArgs e, NetworkPacket message) { }

		/// <summary>
		/// Closes the connection with the error first, then raises the SynchronizationException
		/// event from the finally block. Subscribers are therefore notified even when closing
		/// throws or the token has been cancelled.
		/// </summary>
		async Task OnSynchronizationException(Connection connection, Exception e, CancellationToken ct)
		{
			try
			{
				await connection.CloseOnError(e, ct);
				// A cancelled token becomes an OperationCanceledException here; the finally block
				// still notifies subscribers.
				ct.ThrowIfCancellationRequested();
			}
			finally
			{
				OnSynchronizationException(e);
			}
		}

		/// <summary>
		/// The reliability flag is consumed here and passed to SynchronizeFromStream. A false
		/// result means OnLevelPathChanged cancelled the read partway through. In that case the
		/// packet is kept so it can be applied again once the new level has loaded.
		/// </summary>
		void ProcessSynchronizationMessage(Connection.DataReceivedEventArgs e, NetworkPacket message)
		{
			if (SynchronizeFromStream(message.BitStream, e.Channel, message.BitStream.ReadBool()) == false)
			{
				// Per-connection settings are reset to one fresh entry for this connection, and
				// the interrupted packet is queued ahead of the packets that were already waiting.
				// Example: with [A, B] buffered and packet P interrupted, the queue becomes [P, A,
				// B].
				var cachedMessages = bufferedMessages.ToArray();
				bufferedMessages.Clear();
				SyncSettings.Clear();
				SyncSettings[e.Channel.Connection] = new SynchronizationSettings(World);
				// Snapshot of every registered object before the level change. After the next
				// successful sync it is compared with the objects registered then.
				previousGameObjects = byGameObject.Keys.ToArray();
				BufferMessage(e);
				MoreLinq.ForEach(cachedMessages, (item) => bufferedMessages.Enqueue(item));
			}
			else if (previousGameObjects != null)
			{
				// The level changed - guess which game object to remove and destroy them
				var previousGameObjectsNotFound = previousGameObjects.Except(byGameObject.Keys).Where(x => x.Parent != null);

				// Objects that were registered before the level change, are no longer registered,
				// and still have a parent are removed and destroyed. Parentless ones are left
				// alone.
				foreach (var previousGameObjectNotFound in previousGameObjectsNotFound)
				{
					RemoveGameObject(previousGameObjectNotFound);
				}

				// Clearing the snapshot makes later successful syncs skip this cleanup.
				previousGameObjects = null;
				previousConnection = e.Channel.Connection;
			}
		}

		private Connection previousConnection;
		/// <summary>
		/// Non-null only between an interrupted synchronization packet and the next one that
		/// completes.
		/// </summary>
		private GameObject[] previousGameObjects;

		/// <summary>
		/// Queues a packet to be replayed by ProcessQueuedPackets, in arrival order.
		/// </summary>
		void BufferMessage(Connection.DataReceivedEventArgs args)
		{
			// make a copy because the underlying buffer will be deleted by the network code
			var orig = args.Data;

			// Only the Count bytes starting at Offset are copied, and the new segment starts at
			// offset 0 of its own array.
			var data = new byte[orig.Count];
			Array.Copy(orig.Array, orig.Offset, data, 0, orig.Count);

			args = new Connection.DataReceivedEventArgs(args.Channel, new ArraySegment<byte>(data, 0, orig.Count));

			// process packets that should have been processed in OnLevelPathChanged, but where not (because of min/max frame rate of a mobile client)
			bufferedMessages.Enqueue(args);
		}

		/// <summary>
		/// OnPropertyChanged reacts to the "LevelPath" name by loading the level and marking
		/// aLevelPath dirty, so changes should go through this setter rather than the field.
		/// </summary>
		protected SynchronizationComponent.LevelInfo LevelPath
		{
			get { return levelPath; }
			set { NotifySet(ref levelPath, value); }
		}
		protected ClientComponent Client;
		protected ServerComponent Server;
		protected ComponentGroup synchronizedComponentsGroup;
		/// <summary>
		/// toDelete holds network ids whose sync info has lost its last component (see
		/// ChangeSyncInfo). Each id is resolved to its object, which is unregistered and destroyed,
		/// and then removed from the front of the list.
		/// </summary>
		private void RemoveObjectsToDelete()
		{
			while (toDelete.Count != 0)
			{
				RemoveGameObject(toDelete[0]);
				toDelete.RemoveAt(0);
			}
		}

		#endregion

		#region Serialization

		//Sends a packet through the network.
		public bool SendPacket(NetworkPacket packet, Connection connection, TransportProtocol transportProtocol = TransportProtocol.Reliable)
		{
			// The stream is packed once. DataSent observers see the bytes before the transport is
			// called, even if the send then falls short. Success means the transport reports the
			// whole segment as sent.
			var arraySegment = packet.BitStream.Pack();
			DataSent?.Invoke(arraySegment);
			
			// The client role is checked before the server role. When neither is enabled, nothing
			// is sent and the result is false.
			if (IsClient)
			{
				return Client.Send(arraySegment, transportProtocol, connection) == arraySegment.Count;
			}
			else if (IsServer)
			{
				return Server.Send(arraySegment, transportProtocol, connection) == arraySegment.Count;
			}

			return false;
		}
		/// <summary>
		/// Sends over a specific channel; no transport protocol is passed, so the channel
		/// determines how the bytes travel.
		/// </summary>
		public bool SendPacket(NetworkPacket packet, IChannel channel) 
		{
			var arraySegment = packet.BitStream.Pack();
			DataSent?.Invoke(arraySegment);

			if (IsClient)
			{
				return Client.Send(arraySegment, channel) == arraySegment.Count;
			}
			else if (IsServer)
			{
				return Server.Send(arraySegment, channel) == arraySegment.Count;
			}

			return false;
		}
		/// <summary>
		/// As a client, sends to the server. As a server, sends to each connected connection that
		/// has SyncSettings, whose settings allow this protocol and, for RPC packets, allow RPCs.
		/// The result is true only if every attempted send completed. Connections that are filtered
		/// out do not affect it, so with no eligible connection the result is true.
		/// </summary>
		public bool SendPacket(NetworkPacket packet, TransportProtocol transportProtocol = TransportProtocol.Reliable)
		{
			var arraySegment = packet.BitStream.Pack();
			DataSent?.Invoke(arraySegment);

			if (IsClient)
			{
				return Client.Send(arraySegment, transportProtocol) == arraySegment.Count;
			}
			else if (IsServer)
			{
				bool result = true;
				// Snapshot of the connection list, so the loop does not depend on the collection
				// staying unchanged during the sends.
				var connections = Server.Connections.ToArray();
				foreach (var c in connections.Where(x => x.IsConnected))
				{
					SynchronizationSettings SynchronizationSettings;
					if (SyncSettings.TryGetValue(c, out SynchronizationSettings))
					{
						// Any protocol other than Reliable is gated by the unreliable setting.
						if ((transportProtocol == TransportProtocol.Reliable && SynchronizationSettings.SynchronizeReliable) ||
							(transportProtocol != TransportProtocol.Reliable && SynchronizationSettings.SynchronizeUnReliable))
						{
							if (packet.PacketType != NetworkPacketType.RPC || (packet.PacketType == NetworkPacketType.RPC && SynchronizationSettings.SynchronizeRPC))
							{
								result &= Server.Send(arraySegment, transportProtocol, c) == arraySegment.Count;
							}
						}
					}
				}
				return result;
			}

			return false;
		}

		/// <summary>
		/// Drops the closed connection's settings and its dirty flags, so later syncs and dirty
		/// marking no longer consider it.
		/// </summary>
		void Server_ConnectionClosed(object sender, Connection connection)
		{
			SyncSettings.Remove(connection);
			RemoveConnectionFromDirtyAttributeCache(connection);
		}

		/// <summary>
		/// Returns the packet that the caller (ProcessQueuedRPC) writes the RPC into. With batching
		/// on, the packet is shared and sent later by SendRPCNetworkPacket. Otherwise every call
		/// returns a new packet that the caller sends right away.
		/// </summary>
		public Engine.NetworkPacket GetRPCNetworkPacket(RPC rpc, IChannel channel = null)
		{
			if (SendRPCOncePerUpdate)
			{
				// Collect RPCs for multiple services and objects into the same packet (if the target audience matches)
				if(channel != null)
				{
					// A missing key and a slot set to null after the last flush both lead to a new
					// packet.
					if (!rpcNetworkPacketByChannel.ContainsKey(channel) || rpcNetworkPacketByChannel[channel] == null)
						rpcNetworkPacketByChannel[channel] = NetworkPacket.CreatePacket(World, NetworkPacketType.RPC);

					return rpcNetworkPacketByChannel[channel];
				}
				else
				{
					// Only RPCs without a channel are split by reliability. Example: two reliable
					// RPCs without a channel are both written into the Reliable slot and leave in
					// one packet; an RPC with a channel goes into that channel's packet whatever
					// its Reliable flag.
					var transportProtocol = (rpc.Reliable ? TransportProtocol.Reliable : TransportProtocol.Unreliable);
					if (rpcNetworkPacketByTransportType[transportProtocol.ToInt()] == null)
						rpcNetworkPacketByTransportType[transportProtocol.ToInt()] = NetworkPacket.CreatePacket(World, NetworkPacketType.RPC);

					return rpcNetworkPacketByTransportType[transportProtocol.ToInt()];
				}
			}
			else
			{
				// Each RPC is wrapped in a network packet
				return NetworkPacket.CreatePacket(World, NetworkPacketType.RPC);
			}
		}

		/// <summary>
		/// Flushes the batched RPC packets: reliable first, then unreliable, then one per channel.
		/// Send results are not checked. Every slot is set back to null so the next RPC starts a
		/// new packet. It runs from both OnUpdate and OnPostUpdate when SendRPCOncePerUpdate is
		/// set.
		/// </summary>
		protected void SendRPCNetworkPacket()
		{
			if(rpcNetworkPacketByTransportType[TransportProtocol.Reliable.ToInt()] != null)
			{
				SendPacket(rpcNetworkPacketByTransportType[TransportProtocol.Reliable.ToInt()], TransportProtocol.Reliable);
				rpcNetworkPacketByTransportType[TransportProtocol.Reliable.ToInt()] = null;
			}

			if(rpcNetworkPacketByTransportType[TransportProtocol.Unreliable.ToInt()] != null)
			{
				SendPacket(rpcNetworkPacketByTransportType[TransportProtocol.Unreliable.ToInt()], TransportProtocol.Unreliable);
				rpcNetworkPacketByTransportType[TransportProtocol.Unreliable.ToInt()] = null;
			}

			// Send pending messages
			foreach(var channel in rpcNetworkPacketByChannel.Keys.ToList())
			{
				if(rpcNetworkPacketByChannel[channel] != null)
				{
					SendPacket(rpcNetworkPacketByChannel[channel], channel);
					rpcNetworkPacketByChannel[channel] = null;
				}
			}
		}

		#endregion

		#region Ixtarex.Engine.Component implementation
		/// <summary>
		/// Next network id to hand out; GetNextId advances it and ResetNetworkIds sets it back to
		/// 0.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public int NextId { get; private set; }

		/// <summary>
		/// Set to Error by SetError on a server when the error requests a disconnect.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public SynchronizationState State { get; private set; }
		[LocalizationString]
		public string SynchronizationErrorTitle { get; set; }
		[LocalizationString]
		public string SynchronizationErrorMsg { get; set; }

		#endregion

		#region Game object management

		// full scene synchronization
		[Ixtarex.Templates.TemplateIgnore(true)]
		internal Dictionary<int, object> CachedServerData;
		/// <summary>
		/// When true, CanCreateSynchronizableObject always allows a game object to be registered,
		/// including on a client that is connected online.
		/// </summary>
		public bool AllowCreatingSynconizableObjectOnClient { get; set; }

		private static ConcurrentDictionary<System.Type, SyncMemberInfo> enabledPropertyCache = new ConcurrentDictionary<Type, SyncMemberInfo>();


		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool IsExecutingRPC { get; set; }

		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool AllowTimeStampSynchronization { get; set; }

		/// <summary>
		/// Synchronized form of LevelPath, with manual dirty mode: it is resent only when
		/// OnPropertyChanged marks it. When a reliable stream assigns it, the LevelPath setter runs
		/// and the receiver reacts as it does to any level change.
		/// </summary>
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.Manual)]
		protected virtual LevelInfo aLevelPath
		{
			get { return LevelPath; }
			set { LevelPath = value; }
		}

		/// <summary>
		/// Only the server owns synchronization; Synchronize returns false everywhere else.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool IsSynchronizationOwner { get { return IsServer; } }

		public CommandFlowType CommandFlow { get { return CommandFlowType.Free; } }

		/// <summary>
		/// True for an enabled client that is not in Offline mode. If GetClient returns null, the
		/// comparison is null != Offline, which is true.
		/// </summary>
		public bool IsServerSlave { get { return IsClient && ClientModeExtension.GetClient(World)?.CurrentClientMode != ClientComponent.ClientMode.Offline; } }

		void RemoveGameObject(int id)
		{
			RemoveGameObject(GetGameObjectByNetworkId(id));
		}

		/// <summary>
		/// Registration is allowed when the object already has an id, when this side is not a
		/// connected client, while creation settings are being applied, when the flag allows it, or
		/// while the world is loading. A connected client outside those cases cannot register new
		/// objects.
		/// </summary>
		bool CanCreateSynchronizableObject(GameObject go)
		{
			return
				// the game object is created on the server
				GetGameObjectNetworkId(go) != -1 ||
				// we cannot create game object because the session is server controlled
				// the client may try to create game objects in its protected scene
				// or the scene has been destroyed
				!IsServerSlave ||
				ProcessingCreationSettings ||
				AllowCreatingSynconizableObjectOnClient ||
				World.PlayMode == PlayMode.Loading;
		}

		#endregion

		#region Components management
		/// <summary>
		/// Stops dirty tracking for the component and updates its object's sync info, which may
		/// queue the object's id for deletion.
		/// </summary>
		protected void SynchronizedComponentRemoved(Component component, ComponentGroup group)
		{
			// remove object dirty attribute cache for all components
			RemoveComponentPropertiesFromDirtyAttributeCache(component);
			RemoveComponent(component);
		}

		/// <summary>
		/// Runs for each group component at OnStart and for each one added later. The game object
		/// is registered before ChangeSyncInfo runs, so ChangeSyncInfo can find its network id.
		/// </summary>
		protected void SynchronizedComponentAdded(Component component, ComponentGroup group)
		{
			// when a new game object is created we send its states to the client
			if (CanCreateSynchronizableObject(component.GameObject))
				AddGameObject(component.GameObject);

			SyncInfo syncInfo = GetSyncInfo(component);
			// UnsynchronizableComponent also goes through AddComponent, so that its later removal
			// reaches ChangeSyncInfo.
			if (syncInfo.Synchronizable || component is UnsynchronizableComponent)
			{
				AddComponent(component);
				// adding all components properties in dirty attribute cache
				AddComponentPropertiesToDirtyAttributeCache(syncInfo, component);
			}
		}

		private void AddComponent(Component component)
		{
			ChangeSyncInfo(component, true);
		}

		private void RemoveComponent(Component component)
		{
			ChangeSyncInfo(component, false);
		}

		/// <summary>
		/// For an object with an id and a sync info (only the server creates sync infos), adding
		/// records the component and cancels any pending deletion, and removing the last component
		/// queues the id for RemoveObjectsToDelete. For an object without an id, removing an
		/// UnsynchronizableComponent when none is left re-adds every component that needs a network
		/// id, which registers the object at that point.
		/// </summary>
		private void ChangeSyncInfo(Component component, bool addComponent)
		{
			var id = this.GetGameObjectNetworkId(component.GameObject);
			if (id != -1)
			{
				GameObjectSyncInfo info;
				if (this.gameObjectSyncInfos.TryGetValue(id, out info))
				{
					if (addComponent)
					{
						info.AddComponent(component);
						toDelete.Remove(id);
					}
					else
					{
						info.RemoveComponent(component);
						if (!info.HasComponents)
							toDelete.Add(id);
					}
				}
			}
			else
			{
				if (!(addComponent) && (component is UnsynchronizableComponent) && component.GameObject.GetComponent<UnsynchronizableComponent>() == null)
				{
					component.GameObject.Components.Where(c => GetSyncInfo(c.GetType()).NeedNetworkId).ForEach(c => SynchronizedComponentAdded(c, synchronizedComponentsGroup));
				}
			}
		}

		#endregion

		#region Lifetime

		/// <summary>
		/// Buffering is switched on, so packets that arrive after the stop wait. On the server,
		/// dirty tracking is removed before ResetNetworkIds, because that removal walks
		/// AllSynchronizedObject and ResetNetworkIds then clears it. Queued RPCs, ids,
		/// per-connection caches and open requests are all cleared.
		/// </summary>
		public override void OnStop()
		{
			ShouldBufferMessage = true;

			if (IsServer)
			{
				if (synchronizedComponentsGroup != null)
				{
					synchronizedComponentsGroup.ComponentAdded -= SynchronizedComponentAdded;
					synchronizedComponentsGroup.ComponentRemoved -= SynchronizedComponentRemoved;
				}
				RemoveAllComponentPropertiesToDirtyAttributeCache();
			}

			queuedRPC.Clear();

			ResetNetworkIds();

			// Connection settings are emptied but kept, so the connections stay known.
			foreach (var settings in SyncSettings.Values)
			{
				settings.Clear();
			}
			Requests.Clear();
			base.OnStop();
		}
		#endregion

		/// <summary>
		/// When CheckAndInvoke reports true the method returns without running anything locally;
		/// otherwise the command is executed and awaited here.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		public async Task RequestServerCommand(RPC command)
		{
			if (this.RemoteCall(true, "RequestServerCommand").CheckAndInvoke(command))
				return;
			await command.ExecuteAsync();
		}

		#region GameObject IDs management

		/// <summary>
		/// Pending deletions run first, while byId can still resolve their ids to objects that must
		/// be destroyed. The maps, creation settings and id counter are cleared after that.
		/// </summary>
		protected void ResetNetworkIds()
		{
			RemoveObjectsToDelete();
			byId.Clear();
			gameObjectSyncInfos.Clear();
			byIdToSync.Clear();
			byGameObject.Clear();
			ObjectsCreationSettings.Clear();
			NextId = 0;
		}

		/// <summary>
		/// Gets the next unique event identifier.
		/// </summary>
		/// <returns>The next identifier.</returns>
		private int GetNextId()
		{
			// Post-increment: ids start at 0 and go up by one per call, so the first call returns
			// 0 and leaves NextId at 1.
			var id = NextId;
			NextId++;

			return id;
		}
		#endregion

		#region GameObject management

		/// <summary>
		/// Adds the game object.
		/// </summary>
		/// <param name="go">Go.</param>
		protected void AddGameObject(GameObject go)
		{
			// Null objects and scene roots never get a network id.
			if (go?.IsSceneRoot ?? true) return;
			int id = GetGameObjectNetworkId(go);
			if (id == -1)
			{
				// On a server or offline client, objects carrying UnsynchronizableComponent get no
				// id; a connected client still registers them.
				if (!IsServerSlave && go.GetComponent<UnsynchronizableComponent>() != null)
					return;
				// New object
				id = GetNextId();

				// Only the server creates a GameObjectSyncInfo and subscribes to its events. The
				// direct SynchronizableChanged call applies the object's current synchronizable
				// state immediately instead of waiting for the first event.
				if (IsServer)
				{
					// Create sync info for it. Client sync info is created when receiving the first sync package.
					var syncInfo = new GameObjectSyncInfo(go, id);
					gameObjectSyncInfos[id] = syncInfo;
					syncInfo.StatusChanged += SyncInfo_StatusChanged;
					syncInfo.SynchronizableChanged += SyncInfo_SynchronizableChanged;
					SyncInfo_SynchronizableChanged(syncInfo, null);
				}

				// Registration comes last, so GetGameObjectNetworkId returns -1 for this object
				// until this call.
				RegisterObject(go, id);
			}
		}

		/// <summary>
		/// A synchronizable object goes into byIdToSync, which Synchronize walks. If it is inactive
		/// it also goes into inactiveObjects, which is synchronized so peers disable it too.
		/// Otherwise it is removed from both.
		/// </summary>
		void SyncInfo_SynchronizableChanged(GameObjectSyncInfo goSyncInfo, Component component)
		{
			var go = goSyncInfo.GameObject;
			int id = GetGameObjectNetworkId(go);
			if (goSyncInfo.IsSynchronizable)
			{
				byIdToSync[id] = go;
				//   in case of disabled objects we have to make it enabled at client side
				if (!go.Active)
				{
					inactiveObjects.Add(go);
				}
			}
			else
			{
				byIdToSync.Remove(id);
				inactiveObjects.Remove(go);
			}
		}

		/// <summary>
		/// Keeps inactiveObjects in line with the object's Active state. Whenever the set actually
		/// changes, entries that have no parent are pruned.
		/// </summary>
		void SyncInfo_StatusChanged(GameObjectSyncInfo syncInfo)
		{
			GameObject go = syncInfo.GameObject;
			bool collectionChanged = false;
			if (go.Active)
				collectionChanged = inactiveObjects.Remove(go);
			else
				collectionChanged |= inactiveObjects.Add(go);

			if (collectionChanged)
			{
				// No need to keep disconnected objects in the set. The GameObject is unreachable. Remove it from the set to avoid memory leak
				cInactiveObjects.RemoveWhere(x => x.Parent == null);
			}
		}

		/// <summary>
		/// byGameObject and byId are inverse maps and are always written together; creation
		/// settings are recorded at the same time.
		/// </summary>
		void RegisterObject(GameObject go, int id)
		{
			byGameObject[go] = id;
			byId[id] = go;
			RegisterCreationSettings(go);
		}

		/// <summary>
		/// Records the template source name (empty when the template is not a TNode), name, parent,
		/// world position, rotation and disabled state under the object's id.
		/// ObjectsCreationSettings is synchronized through bObjectsCreationSettings.
		/// </summary>
		void RegisterCreationSettings(GameObject go)
		{
			GameObjectCreationSettings cs = new GameObjectCreationSettings();
			int id = GetGameObjectNetworkId(go);

			cs.Template = (go.Template as TNode)?.SourceName ?? "";
			cs.Name = go.Name;
			cs.Parent = new UnresolvedGameObject(go.Parent);
			cs.Position = go.WorldPosition;
			cs.Rotation = go.WorldRotation;
			cs.Disabled = !go.Enabled;

			// This adds/replaces the GameObjectCreationSettings
			ObjectsCreationSettings[id] = cs;
		}

		/// <summary>
		/// The id is looked up before _RemoveObject deletes the byGameObject entry; in the other
		/// order the lookup would give -1 and the id-keyed data would remain.
		/// </summary>
		protected virtual void RemoveGameObject(GameObject go)
		{
			_RemoveId(GetGameObjectNetworkId(go));
			_RemoveObject(go);

		}

		/// <summary>
		/// An id of -1 is ignored. Otherwise every id-keyed entry is dropped, and the sync info's
		/// handlers are unsubscribed so it no longer updates byIdToSync or inactiveObjects.
		/// </summary>
		protected void _RemoveId(int id)
		{
			// we first remove references to the game object in our data structures

			if (id != -1)
			{
				byId.Remove(id);
				byIdToSync.Remove(id);
				ObjectsCreationSettings.Remove(id);

				GameObjectSyncInfo syncInfo;
				if (gameObjectSyncInfos.TryGetValue(id, out syncInfo))
				{
					inactiveObjects.Remove(syncInfo.GameObject);
					syncInfo.StatusChanged -= SyncInfo_StatusChanged;
					syncInfo.SynchronizableChanged -= SyncInfo_SynchronizableChanged;
					gameObjectSyncInfos.Remove(id);

					// Also prunes other entries of the inactive set that have no parent.
					inactiveObjects.RemoveWhere(x => x.Parent == null);
				}
			}
		}

		/// <summary>
		/// A null object is ignored, for example when RemoveGameObject(int) is given an unknown id.
		/// </summary>
		protected void _RemoveObject(GameObject go)
		{
			if (go != null)
			{
				inactiveObjects.Remove(go);
				// we remove the id mapping and ensure the object is in a persistent state
				byGameObject.Remove(go);

				go.Destroy();
			}
		}
		#endregion

		#region Message handling
		/// <summary>
		/// Replays buffered packets in arrival order and stops as soon as buffering is switched on
		/// again. For example, a replayed packet that changes aLevelPath reaches
		/// OnLevelPathChanged, which sets ShouldBufferMessage.
		/// </summary>
		protected void ProcessQueuedPackets()
		{
			while (bufferedMessages.Count != 0 && !ShouldBufferMessage)
				DataReceived(this, bufferedMessages.Dequeue());
		}
		#endregion

		#region Frame validation and Resynchronization
		/// <summary>
		/// Pre-incremented in AddRequest, so the first id issued is 1 and 0 is never used.
		/// </summary>
		private uint nextRequestId;

		/// <summary>
		/// Stores the request context under a new id; SendResponse later completes it by that id.
		/// </summary>
		public uint AddRequest(RemoteRequestContext request)
		{
			nextRequestId++;
			Requests[nextRequestId] = request;
			return nextRequestId;
		}

		/// <summary>
		/// When not forwarded, runs the RPC on this side and queues a SendResponse carrying the
		/// same id.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		internal async Task SendRequest(Engine.RPC rpc, uint id, RemoteSource source = null)
		{
			if (this.RemoteCall(true, "SendRequest").CheckAndInvoke(rpc, id))
				return;

			await SendResponseAsync(rpc, id, source);
		}

		/// <summary>
		/// Outcome mapping: a null target component or an OperationCanceledException gives
		/// Cancelled; any other exception gives Failed with a message as the value; otherwise
		/// Success with the returned value. A response is built in every outcome, though QueueRPC
		/// still drops it on a server with no connection. The return value is always true.
		/// </summary>
		internal async Task<bool> SendResponseAsync(RPC rpc, uint id, RemoteSource source)
		{
			object responseValue = null;
			var result = RemoteRequestContext.Response.ResponseCode.Failed;
			try
			{
				if (rpc.Component != null)
				{
					responseValue = await rpc.ExecuteAsync(source);
					result = RemoteRequestContext.Response.ResponseCode.Success;
				}
				else
				{
					result = RemoteRequestContext.Response.ResponseCode.Cancelled;
				}
			}
			catch (OperationCanceledException)
			{
				result = RemoteRequestContext.Response.ResponseCode.Cancelled;
			}
			catch (Exception)
			{
				// Only the RPC name goes into the response; the exception itself is not sent.
				var notification = $"Fail to execute async rpc {rpc.Name}";
				responseValue = notification;
			}
			finally
			{
				QueueRPC(new RPC("SendResponse", this, new RemoteRequestContext.Response(result, responseValue, id)), source);
			}
			return true;
		}

		/// <summary>
		/// On a server that is not connected the RPC is dropped. Otherwise it waits in queuedRPC
		/// until ProcessQueuedRPC writes and sends it.
		/// </summary>
		internal void QueueRPC(RPC rpc, RemoteSource source = null)
		{
			if (IsServer == true && IsConnected == false)
				return;

			this.queuedRPC.Add(new QueuedRPC(rpc, source));
		}

		/// <summary>
		/// Completes and removes the matching request; unknown or already answered ids are ignored.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		internal void SendResponse(RemoteRequestContext.Response response, RemoteSource context = null)
		{
			this.ValidateRestrictedCommandSource(context);

			if (Requests.ContainsKey(response.Id))
			{
				Requests[response.Id].SetResponse(response);
				Requests.Remove(response.Id);
			}
		}
		#endregion

		#region Frame resynchronization

		/// <summary>
		/// Objects currently written by Synchronize (byIdToSync), as opposed to every registered
		/// object (byId).
		/// </summary>
		Dictionary<int, GameObject> AllSynchronizedObject { get { return byIdToSync; } }
		Dictionary<int, GameObject> AllObject { get { return byId; } }


		/// <summary>
		/// Editor-only check hook, reached from Synchronize in Transactional mode when no
		/// synchronization was requested; it currently does no work and returns true.
		/// </summary>
		protected bool TestSynchronizeReliable()
		{
			return true;
		}

		/// <summary>
		/// Runs only on a connected server that is not paused, and in Transactional mode only after
		/// RequestSynchronization. It then builds one pair of packets per opened connection, writes
		/// each synchronized object between Begin and FinishWritingGameObject, and sends every
		/// packet that is not null. It returns false when not allowed to run, and true when it ran
		/// or when this frame was already synchronized.
		/// </summary>
		bool Synchronize(bool reliable = true, bool unreliable = true)
		{
			if (!IsSynchronizationOwner || !IsConnected || IsSynchronizationPaused || (Mode == SynchronizationMode.Transactional && SynchronizationRequested == false))
			{
				// Editor-only check of the skipped Transactional case, unless
				// IgnoreSynchronizationTest is set.
				if (Mode == SynchronizationMode.Transactional && SynchronizationRequested == false && MainLoop.IsEditor && !IgnoreSynchronizationTest)
				{
					TestSynchronizeReliable();
				}
				return false;
			}

			// we already called synchronize in this frame
			if (PreventMultipleSynchronizationPerFrame && wasSynchronizeInFrame && !World.InConstantUpdate)
				return true;

			// The request flag is cleared before writing, so a request made while this pass runs
			// leads to another pass.
			SynchronizationRequested = false;

			RemoveObjectsToDelete();
			List<SynchronizationStreams> allStreams = new List<SynchronizationStreams>();

			// Only opened connections that have settings get streams; the keys are snapshotted
			// with ToArray.
			foreach (var c in SyncSettings.Keys.Where(x => x.State == Connection.ConnectionState.Opened).ToArray())
			{
				// we create one packet to sync reliable properties
				// and one packet to sync unreliable properties
				allStreams.Add(new SynchronizationStreams(World, c, SyncSettings[c], reliable, unreliable));
			}

			foreach (KeyValuePair<int, GameObject> syncGameObject in AllSynchronizedObject)
			{
				// we need to tell each stream which game object is being synchronized
				allStreams.ForEach(x => x.BeginWritingGameObject(syncGameObject.Key));
				// The level cancellation token can stop writing partway through an object's
				// members.
				SyncFromGameObject(syncGameObject.Key, syncGameObject.Value, allStreams, World.LevelCancellationToken);
				allStreams.ForEach(x => x.FinishWritingGameObject(this));
			}

			foreach (var synchronizationStreams in allStreams)
			{
				// A connection's packets are null when its stream pair did not create them; null
				// packets are skipped.
				if (synchronizationStreams.ReliableSyncPacket != null)
				{
					SendPacket(synchronizationStreams.ReliableSyncPacket, synchronizationStreams.Connection, TransportProtocol.Reliable);
				}
				if (synchronizationStreams.UnreliableSyncPacket != null)
				{
					SendPacket(synchronizationStreams.UnreliableSyncPacket, synchronizationStreams.Connection, TransportProtocol.Unreliable);
				}
			}

			wasSynchronizeInFrame = true;

			return true;
		}

		/// <summary>
		/// Stream layout: repeated records of an int network id, a value read with ReadInt(3) that
		/// limits the object's payload in bits, and the payload bytes. Records for unknown ids and
		/// errors on unreliable packets are skipped silently. On reliable packets both throw
		/// SynchronizationException, which DataReceived turns into a connection close. The result
		/// is false only when the token is cancelled after a record.
		/// </summary>
		bool SynchronizeFromStream(BitStream stream, IChannel channel, bool reliable = false)
		{
			if (SyncSettings.ContainsKey(channel.Connection) == false)
			{
				SyncSettings[channel.Connection] = new SynchronizationSettings(World);
				if (IsClient)
				{
					OnSynchronizationStarted();
				}
			}

			if (reliable)
			{
				// Each reliable packet gets its own token source. OnLevelPathChanged cancels it,
				// so a level change applied by one record stops the rest of the packet.
				synchronizeCancellationToken = new CancellationTokenSource();
			}

			// Unreliable packets share a reliable read's token if one is active, and otherwise use
			// CancellationToken.None.
			var ct = synchronizeCancellationToken?.Token ?? CancellationToken.None;
			try
			{
				// One temporary stream is reopened over each record's bytes instead of allocating
				// a stream per object.
				var tmpStream = new BitStream(World.BitstreamContext, BitStream.AccessMode.Write);
				while (stream.CanRead<int>())
				{
					var key = stream.ReadInt();
					var bits = stream.ReadInt(3);
					tmpStream.OpenStream(stream.Read<byte[]>(), bits, BitStream.AccessMode.Read);
					var go = GetGameObjectByNetworkId(key);
					if (go != null)
					{
						try
						{
							SyncToGameObject(key, go, tmpStream, SyncSettings[channel.Connection], reliable, ct);
						}
						catch (Exception e)
						{
							if (reliable)
							{
								throw new SynchronizationException(string.Format("Exception while synchronizing from reliable stream for fedId '{0}' GameObject: '{1}' ExceptionType: '{2}'", channel?.Connection?.FedId, go.Path, e.GetType()), e);
							}
						}
					}
					else
					{
						if (reliable)
						{
							throw new SynchronizationException(string.Format("Error while reading synchronization stream. Object {0} cannot be resolved for fedId '{1}'", key, channel?.Connection?.FedId));
						}
					}
					// Cancellation is checked after each record. The rest stay unread, and
					// ProcessSynchronizationMessage buffers the whole packet again.
					if (ct.IsCancellationRequested)
					{
						return false;
					}
				}
			}
			catch (Exception e)
			{
				if (reliable)
				{
					throw new SynchronizationException(string.Format("exception while synchronizing from reliable stream for fedId '{0}'", channel?.Connection?.FedId), e);
				}
			}
			finally
			{
				// Only a reliable call disposes the token source and clears the field, since only
				// a reliable call creates one.
				if (reliable)
				{
					synchronizeCancellationToken?.Dispose();
					synchronizeCancellationToken = null;
				}
			}
			return true;
		}

		/// <summary>
		/// Lazily yields each enabled component together with the streams it should be written to.
		/// ISynchronizable components filter streams per connection, and a component left with no
		/// stream is skipped. On this component's own game object, this component is yielded first;
		/// OrderBy is stable, so the others keep their order.
		/// </summary>
		protected IEnumerable<KeyValuePair<Component, List<SynchronizationStreams>>> AllComponentToSyncFrom(GameObject go, List<SynchronizationStreams> streams)
		{
			if (go == null)
				yield break;

			IEnumerable<Component> components = go.Components;
			// synchronize self first
			if (go == this.GameObject)
				components = go.Components.OrderBy(c => c == this ? 0 : 1);

			foreach (Component c in components)
			{
				if (!c.Enabled)
					continue;
				var synchronizable = c as ISynchronizable;

				List<SynchronizationStreams> validStreams = null;
				if (synchronizable != null)
				{
					validStreams = streams.Where(x => synchronizable.SynchronizeForConnection(x.Connection)).ToList();
				}
				else
				{
					validStreams = streams;
				}

				if (validStreams?.Count == 0)
					continue;

				yield return new KeyValuePair<Component, List<SynchronizationStreams>>(c, validStreams);
			}
		}

		/// <summary>
		/// Reads (type, index) pairs. The index counts occurrences of exactly that runtime type
		/// among the object's components: with components [A, B, A] and index 1, the second A is
		/// returned. If there are too few, for example index 1 with a single A, the count stops at
		/// 0, and a new component of that type is added and returned.
		/// </summary>
		private IEnumerable<Component> AllComponentToSyncTo(GameObject go, BitStream stream)
		{
			if (go == null)
				yield break;
			while (stream.CanRead<System.Type>())
			{
				var componentType = stream.Read<System.Type>();

				var index = stream.ReadInt();
				var currIndex = -1;
				foreach (var component in go.Components)
				{
					if (component.GetType() == componentType && ++currIndex == index)
					{
						yield return component;
						break;
					}
				}
				if (index != currIndex)
				{
					var newComponent = go.AddComponent(componentType);
					yield return newComponent;
				}
			}
		}

		/// <summary>
		/// Members are read in SyncInfo order, so writer and reader must agree on that order for
		/// the bits to line up. A reliable pass reads only reliable members and an unreliable pass
		/// only unreliable ones. For each reliable member a dirty bool comes first; when a cache
		/// exists, a second bool chooses between a full value and a delta.
		/// </summary>
		private void SyncToGameObject(int key, GameObject go, BitStream stream, SynchronizationSettings settings, bool reliable, CancellationToken ct)
		{
			if (stream == null) { throw new ArgumentNullException("stream"); }
			// only one allocation is required, and it's cached
			//sync all components per game object first - cause we need to use Components values
			foreach (var component in AllComponentToSyncTo(go, stream))
			{
				Dictionary<FieldOrPropertyInfo, ISerializationContext> cache = null;
				foreach (var syncInfo in GetSyncInfo(component).SyncMembers)
				{
					if (ct.IsCancellationRequested)
						return;

					var info = syncInfo.FieldOrProperty;
					var syncAttribute = syncInfo.SyncAttribute;
					if (syncAttribute.Reliable)
					{
						if (reliable)
						{
							// The per-connection cache is fetched once per component, and only
							// when the component has a reliable member.
							if (cache == null)
								cache = settings?.GetCacheForComponent(component);

							object value;
							if (stream != null && stream.ReadBool())
							{
								if (cache != null)
								{
									var enabled = stream.ReadBool();
									var delta = stream.SupportsDeltaSynchronization(info.FieldOrPropertyType);
									// A full value is read when the sender flagged it, or when the
									// type has no delta support. Delta-capable types then seed the
									// cache entry, so later deltas for this member decode against
									// that value.
									if (enabled || !delta)
									{
										value = stream.Read(info.FieldOrPropertyType, syncAttribute.Bits);
										value = UnresolvedReference.ResolveAndSetValue(component, value, info);

										// this is a change from the client point of view
										if (delta)
										{
											ISerializationContext entry;
											if (cache.ContainsKey(info))
												entry = cache[info];
											else
												entry = cache[info] = stream.MakeSerializationContext(info.FieldOrPropertyType);
											entry.Initialize(value, info.FieldOrPropertyType);
										}
									}
									else
									{
										// A delta is decoded against this member's cached context,
										// which must already exist from an earlier full value.
										value = stream.ReadDelta(info.FieldOrPropertyType, cache[info], syncAttribute.Bits);
										value = UnresolvedReference.ResolveAndSetValue(component, value, info);
									}
								}
								else
								{
									// no client side cache
									value = stream.Read(info.FieldOrPropertyType, syncAttribute.Bits);
								}
							}
						}
					}
					else
					{
						if (!reliable)
						{
							// Unreliable members carry no dirty bool; each is read and applied in
							// turn.
							var value = stream.Read(info.FieldOrPropertyType, syncAttribute.Bits);
							UnresolvedReference.ResolveAndSetValue(component, value, info);
						}
					}
				}
			}
		}

		/// <summary>
		/// Conditional methods: calls to them are removed at compile time unless ENABLE_PROFILER is
		/// defined where the call is compiled.
		/// </summary>
		[System.Diagnostics.Conditional("ENABLE_PROFILER")]
		public void PushEvent(string name)
		{
		}

		[System.Diagnostics.Conditional("ENABLE_PROFILER")]
		public void PopEvent()
		{
		}

		/// <summary>
		/// Profiling on the stream is enabled only when both EnableNetworkProfiling and the
		/// argument are true.
		/// </summary>
		[System.Diagnostics.Conditional("ENABLE_PROFILER")]
		public void EnableProfiling(BitStream stream, bool enable)
		{
			if (stream != null)
			{
				stream.EnableProfiling = EnableNetworkProfiling && enable;
			}
		}

		private bool enableNetworkProfiling;
		public bool EnableNetworkProfiling
		{
			get { return enableNetworkProfiling; }
			set { NotifySet(ref enableNetworkProfiling, value); }
		}

		/// <summary>
		/// For each component, each stream's BufferStream collects that component's reliable member
		/// data. After the member loop, streams in used receive the component type, its network id
		/// and the buffer. Unreliable members of active components go straight to UnreliableStream,
		/// with the type and id written before the first of them.
		/// </summary>
		void SyncFromGameObject(int key, GameObject go, List<SynchronizationStreams> allStreams, CancellationToken ct)
		{
			HashSet<SynchronizationStreams> used = new HashSet<SynchronizationStreams>();
			foreach (var componentEntry in AllComponentToSyncFrom(go, allStreams))
			{
				var enabled = componentEntry.Key.Active;
				var component = componentEntry.Key;
				var streams = componentEntry.Value;
				used.Clear();
				// Buffers are cleared per component, so one component's data never carries into
				// the next.
				streams.ForEach(x => x.BufferStream.Clear());

				SyncInfo syncInfo = GetSyncInfo(component);
				var first = true;
				foreach (var medata in syncInfo.SyncMembers)
				{
					if (ct.IsCancellationRequested)
						return;

					FieldOrPropertyInfo fieldOrProperty = medata.FieldOrProperty;
					SyncAttribute sync = medata.SyncAttribute;
					int? bits = sync.Bits;
					// cachedSerializedValue is emptied for each member. CacheValue then serializes
					// the value once, and every stream reuses those bits; with three connections
					// the member is still serialized only once.
					cachedSerializedValue.Clear();
					object value = fieldOrProperty.GetValue(component);
					Type type = fieldOrProperty.FieldOrPropertyType;


					if (sync.Reliable)
					{
						foreach (var stream in streams)
						{
							if (stream.ReliableStream != null)
							{
								//When using bitstream we have to use the serialized values instead of the cached ones.
								bool dirty = true;
								var supportsDelta = stream.ReliableStream.SupportsDeltaSynchronization(type);
								BitStream syncStream = stream.BufferStream;
								//if there is no cache then it's the first synchronization for the synced object, so everything will be synced. If the cache exists we will synchronize only dirty properties that were modified since the last sync.

								var cache = stream.Settings?.GetCacheForComponent(component);

								//Property is marked as dirty if it's OnChange Sync mode or Manual and marked as dirty.
								if (!sync.UseStreamCompare)
								{
									// Without stream compare, dirtiness comes from the dirty-flag
									// cache. An untracked member reads as clean, and a tracked
									// member with no entry for this connection reads as dirty.
									dirty = IsPropertyMemberDirtyForConnection(component, fieldOrProperty.Name, stream.Connection);
								}

								//Caching places the value in cachedSerializedValue to be used in different scenarios.

								if (!supportsDelta)
								{
									if (sync.UseStreamCompare || this.DirtyFlagCacheValidation)
									{
										CacheValue(bits, value, type);
									}
								}

								//if StreamCompare is = compared by stream
								if (sync.UseStreamCompare && cache?.ContainsKey(fieldOrProperty) == true)
								{
									// A bitstream delta cache compares serialized bits, so the
									// value is serialized first; other contexts compare the value
									// object directly.
									if (cache[fieldOrProperty] is BitStream.SerializationContextBitstreamDeltaCache)
									{
										//To allow a bit-by-bit comparisson for syncing PropertyMember we first serialize into the BufferStream and compare it to Cache.
										CacheValue(bits, value, type);
										dirty = cache[fieldOrProperty].DidValueChange(cachedSerializedValue);
									}
									else
									{
										dirty = cache[fieldOrProperty].DidValueChange(value);
									}
								}
								// The dirty bool is always written; the reader uses it to decide
								// whether any member data follows.
								syncStream.WriteBool(dirty);
								if (dirty)
								{
									if (cache != null)
									{
										//use delta to encode value change to save bandwidth
										ISerializationContext entry = null;
										// can't really do delta when the value is null
										if (supportsDelta && cache.TryGetValue(fieldOrProperty, out entry) && entry.IsFullWriteRequired(value))
										{
											// When the context says a full write is required, the
											// entry is dropped, so this member is sent as a first
											// sync below.
											cache.Remove(fieldOrProperty);
										}

										// This bool is what the reader reads as its full-value
										// flag: true means a full value follows and the cache
										// entry is seeded from it.
										var firstSyncForProperty = !cache.ContainsKey(fieldOrProperty);
										//send fist bit indicating delta or not
										syncStream.WriteBool(firstSyncForProperty);
										used.Add(stream);
										if (!supportsDelta)
										{
											// With stream compare, the cache stores the serialized
											// bits, and the next pass compares against those bits.
											if (sync.UseStreamCompare)
											{
												if (!cache.ContainsKey(fieldOrProperty))
													cache[fieldOrProperty] = stream.ReliableStream.MakeSerializationContext(type);
												CacheValue(bits, value, type);
												cache[fieldOrProperty].Initialize(cachedSerializedValue, fieldOrProperty.FieldOrPropertyType);
												syncStream.Write(cachedSerializedValue);
											}
											else
											{
												//serialize value using dirty cach bool calculation first
												WriteAndCacheValue(bits, value, type, syncStream);
												// In the editor the cache is filled anyway, so
												// manual dirty flags can be checked against real
												// value changes.
												if (MainLoop.IsEditor)
												{
													//update cache to do server validation of manual flag
													if (!cache.ContainsKey(fieldOrProperty))
														cache[fieldOrProperty] = stream.ReliableStream.MakeSerializationContext(type);

													object cachingValue = value;
													if (cache[fieldOrProperty] is BitStream.SerializationContextBitstreamDeltaCache)
													{
														cachingValue = cachedSerializedValue;
													}

													cache[fieldOrProperty].Initialize(cachingValue, fieldOrProperty.FieldOrPropertyType);
												}
											}
										}
										// not a delta sync
										else if (!cache.ContainsKey(fieldOrProperty))
										{
											// serialize value using dirty->cach bool calculation
											WriteAndCacheValue(bits, value, type, syncStream);
											// initialize cache
											cache[fieldOrProperty] = stream.ReliableStream.MakeSerializationContext(type);
											object cachingValue = value;
											if (cache[fieldOrProperty] is BitStream.SerializationContextBitstreamDeltaCache)
											{
												cachingValue = cachedSerializedValue;
											}
											cache[fieldOrProperty].Initialize(cachingValue, fieldOrProperty.FieldOrPropertyType);
										}
										// delta
										else
										{
											// there is an internal cache within the serialization context instance that contains the last synchronized value per property.
											syncStream.WriteDelta(value, type, cache[fieldOrProperty]);
										}
									}
									else
									{
										// if none of the above conditions was meet. Don't factorize syncStream.Write because the stream may be in delta mode.
										WriteAndCacheValue(bits, value, type, syncStream);
									}
								}
							}
						}

						// After every stream has been written, the member's dirty flag is cleared
						// for all connections at once.
						if (!sync.UseStreamCompare)
						{
							//Reset dirty flag for attribute after writing to stream.
							SetComponentPropertyDirtyValue(component, fieldOrProperty.Name, false);
						}
					}
					else if (enabled)
					{
						foreach (var stream in streams.Where(x => x.UnreliableStream != null))
						{
							// first refers to the component's first unreliable member, so the type
							// and id header is written once per stream.
							if (first)
							{
								stream.UnreliableStream.Write(component.GetType());
								stream.UnreliableStream.WriteInt(component.GetNetworkId());
							}
							stream.UnreliableStream.Write(value, type, bits);
						}
						first = false;
					}
				}
				// The reliable header is written only now, after every member has been visited,
				// because only then is it known which streams received data.
				foreach (var stream in used)
				{
					stream.ReliableStream.Write(component.GetType());
					stream.ReliableStream.WriteInt(component.GetNetworkId());
					stream.ReliableStream.Write(stream.BufferStream);
				}
			}
		}

		/// <summary>
		/// Writes this member's cached bits and serializes the value only if it is not cached yet.
		/// </summary>
		void WriteAndCacheValue(int? bits, object value, Type type, BitStream bufferStream)
		{
			CacheValue(bits, value, type);
			bufferStream.Write(cachedSerializedValue);
		}

		/// <summary>
		/// Write the value to a bitstream that is used to cache values
		/// </summary>
		void CacheValue(int? bits, object value, Type type)
		{
			// Writes only into an empty cache; SyncFromGameObject empties it at the start of each
			// member, which keeps the bits per member.
			if (cachedSerializedValue.IsEmpty)
			{
				cachedSerializedValue.Write(value, type, bits);
			}
		}
		#endregion

		#region Remote method calls

		/// <summary>
		/// Does not execute the given RPC right away; it is put in a queue until after the level finishes loading
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		void ExecuteRPCOnLoad(RPC rpc, RemoteSource context = null)
		{
			this.ValidateRestrictedCommandSource(context);
			if (this.RemoteCommand("ExecuteRPCOnLoad").CheckAndInvoke(rpc))
				return;
			// OnConstantUpdate runs this queue after the buffered packets have been replayed and
			// SynchronizationReady has been raised.
			RPCToExecuteOnLoad.Enqueue(rpc);
		}

		/// <summary>
		/// Does not execute the given RPCs right away; it is put in a queue until after the level finishes loading
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		void ExecuteRPCsOnLoad(List<RPC> rpcList, RemoteSource context = null)
		{
			this.ValidateRestrictedCommandSource(context);
			if (this.RemoteCommand("ExecuteRPCsOnLoad").CheckAndInvoke(rpcList))
				return;
			foreach (var rpc in rpcList)
				RPCToExecuteOnLoad.Enqueue(rpc);
		}

		/// <summary>
		/// An method that does nothing to be able to send a restricted RPC without executing anything on the other side
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		void DummyRPC()
		{
			this.RemoteCommand("DummyRPC").CheckAndInvoke();
		}

		/// <summary>
		/// Throws KeyNotFoundException when the type has no RPC with this id.
		/// </summary>
		public RemoteAttribute GetRPCAttribute(int methodID, Type componentType)
		{
			return GetRPC(methodID, componentType).RemoteAttribute;
		}

		public ParameterInfo[] GetRPCMethodParameters(int methodIndex, Type componentType)
		{
			return GetRPC(methodIndex, componentType).Parameters;
		}

		/// <summary>
		/// RPC tables live in the per-type SyncInfo, which is built once per type and shared.
		/// </summary>
		public static RPCInfo GetRPC(int methodIndex, Type componentType)
		{
			RPCInfo rpc;

			if (!GetRPCs(componentType).RPCs.TryGetValue(methodIndex, out rpc))
			{
				throw new KeyNotFoundException(string.Format("RPC with ID {0} does not exists for type {1}", methodIndex, componentType));
			}

			return rpc;
		}

		#endregion

		#region Synchronization info

		/// <summary>
		/// Any UnsynchronizableComponent in AllComponents disqualifies the object. Otherwise at
		/// least one synchronizable component is needed, so an object with no components is not
		/// synchronizable.
		/// </summary>
		protected bool IsSynchronizable(GameObject go)
		{
			if (go.AllComponents.OfType<UnsynchronizableComponent>().Any())
				return false;

			return go.Components.Any(component => GetSyncInfo(component).Synchronizable);
		}

		/// <summary>
		/// Only the component's own game object is checked for UnsynchronizableComponent.
		/// </summary>
		protected bool IsSynchronizable(Component component)
		{
			if (component.GameObject.GetComponent<UnsynchronizableComponent>() != null)
				return false;

			return GetSyncInfo(component).Synchronizable;
		}

		/// <summary>
		/// Shared by all instances and safe to use from several threads. Under contention GetOrAdd
		/// may run the factory more than once, but only one SyncInfo is stored per type.
		/// </summary>
		static ConcurrentDictionary<System.Type, SyncInfo> componentsSyncInfo = new ConcurrentDictionary<System.Type, SyncInfo>();

		protected static SyncInfo GetSyncInfo(Component component)
		{
			return GetSyncInfo(component.GetType());
		}

		protected static SyncInfo GetSyncInfo(Type componentType)
		{

			return componentsSyncInfo.GetOrAdd(componentType, type => new SyncInfo(type));
		}

		private static SyncInfo GetRPCs(Type componentType)
		{
			return GetSyncInfo(componentType);
		}

		private static SyncInfo GetRPCs(Component component)
		{
			return GetRPCs(component.GetType());
		}
		#endregion
		internal class SynchronizationFieldBitstreamDeltaCache
		{
			BitStream Bitstream { get; set; }

			private SynchronizationFieldBitstreamDeltaCache(BitStream bitstream)
			{
				Bitstream = bitstream;
			}
		}
		#region Friendly properties

		/// <summary>
		/// Synchronized form of the inactive-object set; assigning it goes through the
		/// inactiveObjects setter.
		/// </summary>
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.Manual)]
		private SynchronizationFriendlyHashSet<GameObject> cInactiveObjects
		{
			get { return inactiveObjects; }
			set { inactiveObjects = value; }
		}

		/// <summary>
		/// Synchronized form of the creation settings; assigning it goes through the
		/// ObjectsCreationSettings setter.
		/// </summary>
		[SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.Manual)]
		private SynchronizationFriendlyDictionary<int, GameObjectCreationSettings> bObjectsCreationSettings
		{
			get { return ObjectsCreationSettings; }
			set { ObjectsCreationSettings = value; }
		}
		private SynchronizationFriendlyDictionary<int, GameObjectCreationSettings> objectsCreationSettings = null;
		/// <summary>
		/// On a client, a new dictionary is compared with the old one. Removed keys are handled as
		/// Remove, new keys as Add, and shared keys whose values differ by != as Replace, each
		/// passed to the handler. Example: old {1, 2} and new {2, 3} with a new value for 2 give
		/// Remove 1, Add 3 and Replace 2. On a server the handler only marks the member dirty.
		/// Either way, a real change marks bObjectsCreationSettings dirty.
		/// </summary>
		SynchronizationFriendlyDictionary<int, GameObjectCreationSettings> ObjectsCreationSettings
		{
			get { return objectsCreationSettings; }
			set
			{
				// observe collection change mode
				if (objectsCreationSettings != value)
				{
					if (IsClient)
					{
						if (value == null)
						{
							if (objectsCreationSettings != null)
							{
								objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChanged;
								objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChangedServer;
								objectsCreationSettings = value;
							}
						}
						else
						{
							// track element changed for client only
							var oldList = objectsCreationSettings;
							if (objectsCreationSettings != null)
							{
								objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChanged;
								objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChangedServer;
							}
							objectsCreationSettings = value;
							if (value != null)
							{
								objectsCreationSettings.CollectionChanged += ObjectsCreationSettings_CollectionChanged;
								var keyToRemove = oldList.Keys.Except(value.Keys);
								var toRemove = oldList.Where(x => keyToRemove.Contains(x.Key)).ToList();
								// The three handler calls run even when their lists are empty.
								ObjectsCreationSettings_CollectionChanged(objectsCreationSettings, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, toRemove));

								var addedKeys = value.Keys.Except(oldList.Keys);
								var toAdd = value.Where(x => addedKeys.Contains(x.Key)).ToList();
								ObjectsCreationSettings_CollectionChanged(objectsCreationSettings, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, toAdd));

								var changedKey = value.Keys.Intersect(oldList.Keys).Where(key => value[key] != oldList[key]);
								var changedDicNew = value.Where(x => changedKey.Contains(x.Key)).ToList();
								var changedDicOld = oldList.Where(x => changedKey.Contains(x.Key)).ToList();
								ObjectsCreationSettings_CollectionChanged(objectsCreationSettings, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, changedDicNew, changedDicOld));
							}
						}
					}
					else
					{
						if (objectsCreationSettings != null)
						{
							objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChangedServer;
							objectsCreationSettings.CollectionChanged -= ObjectsCreationSettings_CollectionChanged;
						}
						objectsCreationSettings = value;
						if (objectsCreationSettings != null)
						{
							objectsCreationSettings.CollectionChanged += ObjectsCreationSettings_CollectionChangedServer;
						}
					}
					SetComponentPropertyDirty(this, "bObjectsCreationSettings");
				}
			}
		}

		/// <summary>
		/// Server side: any change to the settings marks the synchronized member dirty, so it is
		/// resent.
		/// </summary>
		private void ObjectsCreationSettings_CollectionChangedServer(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			SetComponentPropertyDirty(this, "bObjectsCreationSettings");
		}

		/// <summary>
		/// Set while the handler runs, so that CanCreateSynchronizableObject lets objects created
		/// or moved by creation settings register on a connected client.
		/// </summary>
		private bool ProcessingCreationSettings = false;
		/// <summary>
		/// Called when users create add an element to the GameObject Creation Settings.
		/// This creates a new GameObject, or relocate an existing gameObject.
		/// </summary>
		/// <param name="sender">The SynchronizationComponent</param>
		/// <param name="e">The NotifyCollectionChangedEventArgs describing the modification that occured</param>
		void ObjectsCreationSettings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			ProcessingCreationSettings = true;

			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					AddNewObjects(e.NewItems);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					MoveObjects(e.NewItems);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					RemoveObjects(e.OldItems);
					break;
				// Move and Reset are ignored.
				case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					break;
			}

			ProcessingCreationSettings = false;
		}

		/// <summary>
		/// A LevelPath change loads the level first and then marks aLevelPath dirty, so peers
		/// receive the new value.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			switch (propertyName)
			{
				case "LevelPath":
					OnLevelPathChanged();
					SetComponentPropertyDirty(this, "aLevelPath");
					break;
			}
		}

		/// <summary>
		/// Cancels any reliable read in progress and buffers incoming packets until the next
		/// constant update replays them. The level is loaded from the embedded template when
		/// ReflectLevelTemplate is set and a template is present, and from the path otherwise. Then
		/// the constant-frame count is reset.
		/// </summary>
		protected virtual void OnLevelPathChanged()
		{
			synchronizeCancellationToken?.Cancel();

			ShouldBufferMessage = true;
			if (ReflectLevelTemplate == true && levelPath.LevelTemplate != null)
			{
				using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(levelPath.LevelTemplate)))
				{
					var tObject = Ixtarex.Templates.TemplateReader.FromStream(stream, levelPath.LevelPath).ReadDefaultTemplate();
					this.World.LoadLevelFromTemplate(tObject);
				}
			}
			else
				this.World.LoadLevelFromFile(levelPath.LevelPath);
				
			this.World.ConstantFramesInThisUpdate = 0;
		}

		/// <summary>
		/// Each item is a key/settings pair. An unknown key resolves to null, and
		/// RemoveGameObject(null) then does nothing, since its id is -1 and _RemoveObject ignores
		/// null.
		/// </summary>
		private void RemoveObjects(System.Collections.IList toRemove)
		{
			foreach (KeyValuePair<int, GameObjectCreationSettings> kv in toRemove)
			{
				RemoveGameObject(GetGameObjectByNetworkId(kv.Key));
			}
		}

		/// <summary>
		/// Replace only reparents objects that already exist; entries whose parent cannot be
		/// resolved are skipped.
		/// </summary>
		private void MoveObjects(System.Collections.IList toMove)
		{
			foreach (KeyValuePair<int, GameObjectCreationSettings> kv in toMove)
			{
				if (kv.Value.Parent.CanResolve)
				{
					//Object already exist, this means the parent has been changed.
					byId[kv.Key].Parent = kv.Value.Parent.Resolve() as GameObject;
				}
			}
		}
		#endregion

		#region Network activation management
		/// <summary>
		/// Takes effect only when the call carries a source connection. The first call creates that
		/// connection's settings and adds its dirty entries, all starting dirty.
		/// SynchronizationStarted is raised only when reliable synchronization is switched on for
		/// the first time, while the RPC flag is set again on every call.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		public void StartSynchronization(bool enableRPC = true, RemoteSource source = null)
		{
			if (this.RemoteCall(false, "StartSynchronization").CheckAndInvoke(enableRPC))
				return;
			Connection connection = source?.Channel?.Connection;
			if (connection != null)
			{
				SynchronizationSettings syncSettings;
				SyncSettings.TryGetValue(connection, out syncSettings);
				if (syncSettings == null)
				{
					SyncSettings[connection] = syncSettings = new SynchronizationSettings(World);
					AddConnectionToDirtyAttributeCache(connection);
				}

				if (syncSettings.SynchronizeReliable == false)
				{
					OnSynchronizationStarted();
					syncSettings.SynchronizeReliable = true;
				}
				syncSettings.SynchronizeRPC = enableRPC;
			}
		}

		/// <summary>
		/// Settings for the connection must already exist, from StartSynchronization or a received
		/// synchronization packet.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		void StartUnreliableSynchronization(RemoteSource source = null)
		{
			if (this.RemoteCall(false, "StartUnreliableSynchronization").CheckAndInvoke())
				return;
			Connection connection = source?.Channel?.Connection;
			if (connection != null)
			{
				SynchronizationSettings syncSettings;
				SyncSettings.TryGetValue(connection, out syncSettings);
				syncSettings.SynchronizeUnReliable = true;
			}
		}

		/// <summary>
		/// Like StartUnreliableSynchronization, this requires existing settings for the source
		/// connection.
		/// </summary>
		[Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
		public void StartRPCSynchronization(RemoteSource source = null)
		{
			if (this.RemoteCall(false, "StartRPCSynchronization").CheckAndInvoke())
				return;
			Connection connection = source?.Channel?.Connection;
			if (connection != null)
			{
				SynchronizationSettings syncSettings;
				SyncSettings.TryGetValue(connection, out syncSettings);
				syncSettings.SynchronizeRPC = true;
			}
		}

		#endregion


		#region Attribute-Based Sync

		/// <summary>
		/// Component, then member name, then one DirtyAttributeInfo per connection.
		/// </summary>
		Dictionary<Component, Dictionary<string, List<DirtyAttributeInfo>>> dirtyAttributeCache = new Dictionary<Component, Dictionary<string, List<DirtyAttributeInfo>>>();

		/// <summary>
		/// Maps a member's value object back to its owning component and member, so changes inside
		/// that value mark the member dirty.
		/// </summary>
		Dictionary<INotifyPropertyChanged, KeyValuePair<Component, SyncMemberInfo>> componentForProperty = new Dictionary<INotifyPropertyChanged, KeyValuePair<Component, SyncMemberInfo>>();

		/// <summary>
		/// Dirty state of a synchronized member for one connection.
		/// </summary>
		public class DirtyAttributeInfo
		{
			public Connection connection { get; private set; }
			/// <summary>
			/// New entries start dirty, so a newly tracked connection receives the current value on
			/// its first sync.
			/// </summary>
			public bool IsDirty { get; set; } = true;

			public DirtyAttributeInfo(Connection c)
			{
				connection = c;
			}
		}


		#endregion

		#region Attribute-Based Sync
		/// <summary>
		/// When set, values of non-delta types are cached even without stream compare.
		/// </summary>
		public bool DirtyFlagCacheValidation { get; set; }

		/// <summary>
		/// Skips the additional synchronization validation test run in editor.
		/// </summary>
		public bool IgnoreSynchronizationTest { get; set; }

		/// <summary>
		/// If a synchronization request was requested
		/// </summary>
		protected bool SynchronizationRequested { get; set; }

		/// <summary>
		/// Needed before Synchronize runs in Transactional mode; every Synchronize pass clears the
		/// flag.
		/// </summary>
		public void RequestSynchronization()
		{
			SynchronizationRequested = true;
		}

		/// <summary>
		/// Adds all properties and their sync attributes from all componets already in the dirty attribute cache, so that when a client joins, all objects have all their dirty attribute synced.
		/// </summary>
		protected void AddAllComponentPropertiesToDirtyAttributeCache()
		{
			AllSynchronizedObject.ForEach(o => o.Value.Components.ForEach(c => AddComponentPropertiesToDirtyAttributeCache(GetSyncInfo(c), c)));
		}

		protected void RemoveAllComponentPropertiesToDirtyAttributeCache()
		{
			AllSynchronizedObject.ForEach(o => o.Value.Components.ForEach(c => RemoveComponentPropertiesFromDirtyAttributeCache(c)));
		}

		/// <summary>
		/// Adds the component properties and their sync attributes in the temporal cache for dirty attributes
		/// </summary>
		/// <param name="syncInfo">Sync info.</param>
		protected void AddComponentPropertiesToDirtyAttributeCache(SyncInfo syncInfo, Component component)
		{
			// Each component is tracked at most once. Members in the manual, notification and
			// property-changed sets get one entry per opened connection. Components with none of
			// these members are not added.
			if (IsComponentInDirtyAttributeCache(component) == false)
			{

				var memberSyncs = syncInfo.SyncManually.ToList();
				var memberNotification = syncInfo.SyncByNotification.ToList();
				var memberPropertyChanged = syncInfo.SyncByPropertyChanged.ToList();

				if (memberSyncs.Count != 0 || memberNotification.Count != 0 || memberPropertyChanged.Count != 0)
				{
					if (memberNotification.Count != 0)
					{
						component.PropertyChanged += Component_PropertyChanged;
					}
					if (memberPropertyChanged.Count != 0)
					{
						component.PropertyChanged += SyncByProperty_PropertyChanged;
					}
					foreach (var item in memberPropertyChanged)
					{
						RegisterSyncByProperty(component, item);
					}

					var connections = SyncSettings.Keys.Where(x => x.State == Connection.ConnectionState.Opened);
					// The lazy connections query is evaluated again for each member, so no two
					// members share a DirtyAttributeInfo list.
					dirtyAttributeCache[component] = memberSyncs.Union(memberNotification).Union(memberPropertyChanged)
						.ToDictionary(x => x.FieldOrProperty.Name,
							x => connections.Select(c => new DirtyAttributeInfo(c)).ToList()
					);
				}
			}
		}

		/// <summary>
		/// Removing is done unconditionally; removing handlers that were never added is harmless
		/// for events.
		/// </summary>
		protected void RemoveComponentPropertiesFromDirtyAttributeCache(Component component)
		{
			dirtyAttributeCache.Remove(component);
			component.PropertyChanged -= Component_PropertyChanged;
			component.PropertyChanged -= SyncByProperty_PropertyChanged;
			foreach (var item in GetSyncInfo(component).SyncByPropertyChanged)
			{
				UnRegisterSyncByProperty(component, item);
			}
		}

		/// <summary>
		/// Hooks the member's current value only when it implements INotifyPropertyChanged. If two
		/// members hold the same value object, the later registration replaces the map entry.
		/// </summary>
		private void RegisterSyncByProperty(Component component, SyncMemberInfo syncMemberInfo)
		{
			var memberValue = syncMemberInfo.FieldOrProperty.GetValue(component);
			if (memberValue != null && memberValue is INotifyPropertyChanged)
			{
				(memberValue as INotifyPropertyChanged).PropertyChanged += SynchronizationComponent_PropertyChanged;
				componentForProperty[memberValue as INotifyPropertyChanged] = new KeyValuePair<Component, SyncMemberInfo>(component, syncMemberInfo);
			}
		}

		private void UnRegisterSyncByProperty(Component component, SyncMemberInfo info)
		{
			var name = info.FieldOrProperty.Name;
			// Found by owner component and member name, with a linear scan over the map.
			var item = componentForProperty.FirstOrDefault(x => x.Value.Key == component && x.Value.Value.FieldOrProperty.Name == name);
			if (item.Key != null)
			{
				item.Key.PropertyChanged -= SynchronizationComponent_PropertyChanged;
				componentForProperty.Remove(item.Key);
			}
		}

		/// <summary>
		/// A change inside a hooked value marks its owning member dirty.
		/// </summary>
		void SynchronizationComponent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			KeyValuePair<Component, SyncMemberInfo> info;
			if (componentForProperty.TryGetValue(sender as INotifyPropertyChanged, out info))
			{
				SetComponentPropertyDirty(info.Key, info.Value.FieldOrProperty.Name);
			}
		}

		/// <summary>
		/// Determines whether a component is in the temporal cache for dirty attributes
		/// </summary>
		/// <returns><c>true</c> if  is in the temporal cache for dirty attributes; otherwise, <c>false</c>.</returns> 
		/// <param name="component">Component</param>
		private bool IsComponentInDirtyAttributeCache(Component component)
		{
			return dirtyAttributeCache.ContainsKey(component);
		}

		/// <summary>
		/// Determines whether the property is dirty for the connection provided in the parameter, and if it exists in the cache
		/// </summary>
		/// <returns><c>true</c> if is dirty for the connection; otherwise, <c>false</c>.</returns>
		/// <param name="component">Component</param>
		/// <param name="propertyName">Property name</param>
		/// <param name="connection">Connection</param>
		protected bool IsPropertyMemberDirtyForConnection(Component component, string propertyName, Connection connection)
		{
			if (dirtyAttributeCache.ContainsKey(component) && dirtyAttributeCache[component].ContainsKey(propertyName))
			{
				return dirtyAttributeCache[component][propertyName]
						.Where(x => x.connection == connection)
						.FirstOrDefault()?.IsDirty ?? true;
			}

			return false;
		}

		/// <summary>
		/// When the member itself is reassigned, the old value object is unhooked, the member is
		/// marked dirty, and the new value object is hooked.
		/// </summary>
		private void SyncByProperty_PropertyChanged(Component sender, string propertyName)
		{
			var item = GetSyncInfo(sender).SyncByPropertyChanged.FirstOrDefault(x => x.FieldOrProperty.Name == propertyName);

			if (item != null)
			{
				UnRegisterSyncByProperty(sender, item);
				SetComponentPropertyDirty(sender, item.FieldOrProperty.Name);
				RegisterSyncByProperty(sender, item);
			}
		}

		private void Component_PropertyChanged(Component sender, string propertyName)
		{
			SetComponentPropertyDirty(sender, propertyName);
		}

		/// <summary>
		/// Sets a property to dirty for all the connections, so that in the next sync this attribute is considered
		/// </summary>
		/// <param name="component">Component.</param>
		/// <param name="propertyName">Property name.</param>
		public void SetComponentPropertyDirty(Component component, string propertyName)
		{
			SetComponentPropertyDirtyValue(component, propertyName, true);
		}

		/// <summary>
		/// Only acts on the server and only for tracked members. It sets the flag for every
		/// connection, and setting it to true also requests synchronization, which is what drives
		/// Transactional mode.
		/// </summary>
		public void SetComponentPropertyDirtyValue(Component component, string propertyName, bool value = true)
		{
			if (SceneExtentions.IsServer(World) && dirtyAttributeCache.ContainsKey(component) && dirtyAttributeCache[component].ContainsKey(propertyName))
			{
				dirtyAttributeCache[component][propertyName].ForEach(s => s.IsDirty = value);
				if (value)
					RequestSynchronization();
			}
		}

		/// <summary>
		/// Same rule as above, limited to one connection's entry; a connection without an entry is
		/// ignored.
		/// </summary>
		public void SetComponentPropertyDirty(Connection connection, Component component, string propertyName, bool value = true)
		{
			if (SceneExtentions.IsServer(World) && dirtyAttributeCache.ContainsKey(component) && dirtyAttributeCache[component].ContainsKey(propertyName))
			{
				var dirtyAttribute = dirtyAttributeCache[component][propertyName].Find((x) => x.connection == connection);
				if (dirtyAttribute != null)
				{
					dirtyAttribute.IsDirty = value;
					if (value)
						RequestSynchronization();
				}
			}
		}

		/// <summary>
		/// Removes this connection's entries from every tracked member, leaving the other
		/// connections' entries as they are.
		/// </summary>
		private void RemoveConnectionFromDirtyAttributeCache(Connection connection)
		{
			var components = dirtyAttributeCache.Keys.ToList();

			for (int i = 0; i < components.Count; i++)
			{
				foreach (var propertyPairs in dirtyAttributeCache[components[i]])
				{
					propertyPairs.Value.RemoveAll(x => x.connection == connection);
				}
			}
		}

		/// <summary>
		/// Replaces the connection's entries with fresh dirty ones, so the next sync resends every
		/// tracked member to it.
		/// </summary>
		protected void ResetDirtyAttributeCacheForConnection(Connection connection)
		{
			var components = dirtyAttributeCache.Keys.ToList();

			for (int i = 0; i < components.Count; i++)
			{
				foreach (var propertyPairs in dirtyAttributeCache[components[i]])
				{
					propertyPairs.Value.RemoveAll(x => x.connection == connection);
					propertyPairs.Value.Add(new DirtyAttributeInfo(connection));
				}
			}
		}

		/// <summary>
		/// Appends without checking for duplicates; StartSynchronization calls it only when it has
		/// just created the connection's settings.
		/// </summary>
		private void AddConnectionToDirtyAttributeCache(Connection connection)
		{
			var components = dirtyAttributeCache.Keys.ToList();

			for (int i = 0; i < components.Count; i++)
			{
				foreach (var propertyPairs in dirtyAttributeCache[components[i]])
				{
					propertyPairs.Value.Add(new DirtyAttributeInfo(connection));
				}
			}
		}
		#endregion
	}
}

using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// What the server sends to one connection (reliable state, unreliable state, RPCs), and
	/// what it last sent of each component member, to send only changes.
	/// </summary>
	public class SynchronizationSettings
	{
		private readonly Dictionary<Component, Dictionary<FieldOrPropertyInfo, ISerializationContext>> caches = new Dictionary<Component, Dictionary<FieldOrPropertyInfo, ISerializationContext>>();

		public SynchronizationSettings(World world)
		{
			World = world;
		}

		public World World { get; private set; }

		public bool SynchronizeReliable { get; set; }

		public bool SynchronizeUnReliable { get; set; }

		public bool SynchronizeRPC { get; set; }

		public Dictionary<FieldOrPropertyInfo, ISerializationContext> GetCacheForComponent(Component component)
		{
			if (!caches.TryGetValue(component, out Dictionary<FieldOrPropertyInfo, ISerializationContext> cache))
			{
				cache = new Dictionary<FieldOrPropertyInfo, ISerializationContext>();
				caches[component] = cache;
			}
			return cache;
		}

		/// <summary>
		/// Forgets what was sent, so everything is sent again.
		/// </summary>
		public void Clear()
		{
			caches.Clear();
		}
	}

	/// <summary>
	/// The streams of one synchronization for one connection. Each game object's components are
	/// written in object streams; FinishWritingGameObject then adds the object (its network id,
	/// the bits of the last byte and the bytes) to the reliable or unreliable packet, which starts
	/// with a bool telling which it is.
	/// </summary>
	public class SynchronizationStreams
	{
		private readonly World world;

		private readonly bool reliable;

		private readonly bool unreliable;

		private int currentKey;

		public SynchronizationStreams(World world, Connection connection, SynchronizationSettings settings, bool reliable, bool unreliable)
		{
			this.world = world;
			Connection = connection;
			Settings = settings;
			this.reliable = reliable && settings.SynchronizeReliable;
			this.unreliable = unreliable && settings.SynchronizeUnReliable;
			BufferStream = new BitStream(world.BitstreamContext, BitStream.AccessMode.Write);
		}

		public Connection Connection { get; private set; }

		public SynchronizationSettings Settings { get; private set; }

		/// <summary>
		/// The current object's reliable data; null when reliable data is not sent.
		/// </summary>
		public BitStream ReliableStream { get; private set; }

		public BitStream UnreliableStream { get; private set; }

		/// <summary>
		/// Scratch stream for one component's members.
		/// </summary>
		public BitStream BufferStream { get; private set; }

		public NetworkPacket ReliableSyncPacket { get; private set; }

		public NetworkPacket UnreliableSyncPacket { get; private set; }

		public void BeginWritingGameObject(int key)
		{
			currentKey = key;
			ReliableStream = reliable ? new BitStream(world.BitstreamContext, BitStream.AccessMode.Write) : null;
			UnreliableStream = unreliable ? new BitStream(world.BitstreamContext, BitStream.AccessMode.Write) : null;
		}

		public void FinishWritingGameObject(SynchronizationComponent synchronization)
		{
			if (ReliableStream != null && !ReliableStream.IsEmpty)
			{
				if (ReliableSyncPacket == null)
				{
					ReliableSyncPacket = NetworkPacket.CreatePacket(world, NetworkPacketType.Synchronization);
					ReliableSyncPacket.BitStream.WriteBool(true);
				}
				Append(ReliableSyncPacket.BitStream, ReliableStream);
			}
			if (UnreliableStream != null && !UnreliableStream.IsEmpty)
			{
				if (UnreliableSyncPacket == null)
				{
					UnreliableSyncPacket = NetworkPacket.CreatePacket(world, NetworkPacketType.Synchronization);
					UnreliableSyncPacket.BitStream.WriteBool(false);
				}
				Append(UnreliableSyncPacket.BitStream, UnreliableStream);
			}
			ReliableStream = null;
			UnreliableStream = null;
		}

		private void Append(BitStream packet, BitStream objectStream)
		{
			packet.WriteInt(currentKey);
			packet.WriteInt(objectStream.LastByteBits, 3);
			packet.Write(objectStream.ToArray());
		}
	}

	/// <summary>
	/// A dictionary that tells its changes (for synchronized members that the client mirrors).
	/// </summary>
	public class SynchronizationFriendlyDictionary<TKey, TValue> : Dictionary<TKey, TValue>, System.Collections.Specialized.INotifyCollectionChanged
	{
		public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

		public new TValue this[TKey key]
		{
			get
			{
				return base[key];
			}
			set
			{
				bool replaced = TryGetValue(key, out TValue old);
				base[key] = value;
				KeyValuePair<TKey, TValue> item = new KeyValuePair<TKey, TValue>(key, value);
				CollectionChanged?.Invoke(this, replaced
					? new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, (object)item, new KeyValuePair<TKey, TValue>(key, old))
					: new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, (object)item));
			}
		}

		public new void Add(TKey key, TValue value)
		{
			base.Add(key, value);
			CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, (object)new KeyValuePair<TKey, TValue>(key, value)));
		}

		public new bool Remove(TKey key)
		{
			if (!TryGetValue(key, out TValue old))
			{
				return false;
			}
			base.Remove(key);
			CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, (object)new KeyValuePair<TKey, TValue>(key, old)));
			return true;
		}

		public new void Clear()
		{
			base.Clear();
			CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}
	}

	/// <summary>
	/// A set that tells its changes.
	/// </summary>
	public class SynchronizationFriendlyHashSet<T> : HashSet<T>, System.Collections.Specialized.INotifyCollectionChanged
	{
		public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

		public new bool Add(T item)
		{
			if (!base.Add(item))
			{
				return false;
			}
			CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, (object)item));
			return true;
		}

		public new bool Remove(T item)
		{
			if (!base.Remove(item))
			{
				return false;
			}
			CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, (object)item));
			return true;
		}

		public new int RemoveWhere(System.Predicate<T> match)
		{
			int removed = 0;
			foreach (T item in new List<T>(this))
			{
				if (match(item) && Remove(item))
				{
					removed++;
				}
			}
			return removed;
		}

		public new void Clear()
		{
			base.Clear();
			CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.Engine
{
	/// <summary>
	/// What the bit streams of a world need to write references: the world, whose
	/// synchronization gives the network ids of game objects.
	/// </summary>
	public class BitStreamContext
	{
		public BitStreamContext(World world)
		{
			World = world;
		}

		public World World { get; private set; }

		internal int GetNetworkId(GameObject gameObject)
		{
			return World.GetSynchronization()?.GetGameObjectNetworkId(gameObject) ?? -1;
		}

		internal GameObject GetGameObject(int id)
		{
			return World.GetSynchronization()?.GetGameObjectByNetworkId(id);
		}
	}

	/// <summary>
	/// A stream of bits for network packets. Values are written by type: bool as one bit,
	/// integers in 32 or 64 bits (or in the bits asked for), float and double as their IEEE bits,
	/// strings and byte arrays as a length and bytes, enums as integers, types by name, game
	/// objects and components by network id, RPCs, bit streams, lists and dictionaries item by
	/// item; any other value as its JSON text (a value held as another type, an object, with its
	/// type's name). Reading reads the same types in the same order.
	/// </summary>
	public class BitStream
	{
		public enum AccessMode
		{
			Read,
			Write
		}

		/// <summary>
		/// Remembers the serialized form of the value last sent, to tell whether it changed.
		/// </summary>
		public class SerializationContextBitstreamDeltaCache : ISerializationContext
		{
			private byte[] last;

			private int lastBits;

			public void Initialize(object value, Type type)
			{
				BitStream stream = value as BitStream;
				if (stream == null)
				{
					stream = new BitStream(null, AccessMode.Write);
					stream.Write(value, type, null);
				}
				last = stream.ToArray();
				lastBits = stream.length;
			}

			public bool DidValueChange(object value)
			{
				BitStream stream = value as BitStream;
				if (stream == null)
				{
					stream = new BitStream(null, AccessMode.Write);
					stream.Write(value, value?.GetType() ?? typeof(object), null);
				}
				return last == null || lastBits != stream.length || !last.SequenceEqual(stream.ToArray());
			}

			public bool IsFullWriteRequired(object value)
			{
				return true;
			}
		}

		/// <summary>
		/// Names the type of a value held in a member of another declared type (an object),
		/// by the names that TypeID reads back.
		/// </summary>
		private class TypeIDBinder : Newtonsoft.Json.Serialization.ISerializationBinder
		{
			public Type BindToType(string assemblyName, string typeName)
			{
				return TypeID.Resolve(typeName);
			}

			public void BindToName(Type serializedType, out string assemblyName, out string typeName)
			{
				assemblyName = null;
				typeName = TypeID.GetName(serializedType);
			}
		}

		private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			SerializationBinder = new TypeIDBinder()
		};

		private byte[] buffer = new byte[64];

		/// <summary>
		/// Length in bits.
		/// </summary>
		private int length;

		/// <summary>
		/// Read position in bits.
		/// </summary>
		private int position;

		public BitStream(BitStreamContext context, AccessMode mode)
		{
			Context = context;
			Mode = mode;
		}

		/// <summary>
		/// A stream that reads the bytes received.
		/// </summary>
		public BitStream(ArraySegment<byte> data, BitStreamContext context) : this(context, AccessMode.Read)
		{
			OpenStream(data.ToArray(), 0, AccessMode.Read);
		}

		public BitStreamContext Context { get; private set; }

		public AccessMode Mode { get; private set; }

		public bool EnableProfiling { get; set; }

		public bool IsEmpty => length == 0;

		/// <summary>
		/// Takes data to read or to write after: bits is how many bits of the last byte count (0 for
		/// all eight).
		/// </summary>
		public void OpenStream(byte[] data, int bits, AccessMode mode)
		{
			buffer = data.Length > 0 ? (byte[])data.Clone() : new byte[64];
			length = data.Length == 0 ? 0 : (data.Length - 1) * 8 + (bits == 0 ? 8 : bits);
			position = 0;
			Mode = mode;
		}

		public void Clear()
		{
			length = 0;
			position = 0;
			Array.Clear(buffer, 0, buffer.Length);
		}

		public int Tell()
		{
			return Mode == AccessMode.Write ? length : position;
		}

		public void Seek(int bitPosition)
		{
			if (Mode == AccessMode.Write)
			{
				length = bitPosition;
			}
			else
			{
				position = bitPosition;
			}
		}

		/// <summary>
		/// The bytes written, the last one padded with zeros.
		/// </summary>
		public ArraySegment<byte> Pack()
		{
			return new ArraySegment<byte>(buffer, 0, (length + 7) / 8);
		}

		internal byte[] ToArray()
		{
			return Pack().ToArray();
		}

		/// <summary>
		/// How many bits of the last byte count, in 0..7 (0 meaning all eight).
		/// </summary>
		internal int LastByteBits => length % 8;

		private int Remaining => length - position;

		#region bits

		private void WriteBits(ulong value, int count)
		{
			int needed = (length + count + 7) / 8;
			if (needed > buffer.Length)
			{
				Array.Resize(ref buffer, System.Math.Max(needed, buffer.Length * 2));
			}
			for (int i = 0; i < count; i++)
			{
				int bit = length + i;
				if (((value >> i) & 1) != 0)
				{
					buffer[bit >> 3] |= (byte)(1 << (bit & 7));
				}
				else
				{
					buffer[bit >> 3] &= (byte)~(1 << (bit & 7));
				}
			}
			length += count;
		}

		private ulong ReadBits(int count)
		{
			if (count > Remaining)
			{
				throw new SynchronizationException($"Cannot read {count} bits: {Remaining} left in the stream.");
			}
			ulong value = 0;
			for (int i = 0; i < count; i++)
			{
				int bit = position + i;
				if ((buffer[bit >> 3] & (1 << (bit & 7))) != 0)
				{
					value |= 1UL << i;
				}
			}
			position += count;
			return value;
		}

		#endregion

		public void WriteBool(bool value)
		{
			WriteBits(value ? 1UL : 0UL, 1);
		}

		public bool ReadBool()
		{
			return ReadBits(1) != 0;
		}

		public bool PeekBool()
		{
			bool value = ReadBool();
			position--;
			return value;
		}

		/// <summary>
		/// Writes the int in that many bits (all 32 without).
		/// </summary>
		public void WriteInt(int value, int? bits = null)
		{
			WriteBits((uint)value, bits ?? 32);
		}

		public int ReadInt(int? bits = null)
		{
			int count = bits ?? 32;
			ulong raw = ReadBits(count);
			if (count < 32)
			{
				return (int)raw;
			}
			return (int)(uint)raw;
		}

		/// <summary>
		/// Whether a value of type T can still be read (the stream holds at least its smallest
		/// size).
		/// </summary>
		public bool CanRead<T>()
		{
			return Remaining >= MinimumBits(typeof(T));
		}

		private static int MinimumBits(Type type)
		{
			if (type == typeof(bool))
			{
				return 1;
			}
			if (type == typeof(byte) || type == typeof(sbyte))
			{
				return 8;
			}
			if (type == typeof(short) || type == typeof(ushort) || type == typeof(char))
			{
				return 16;
			}
			if (type == typeof(long) || type == typeof(ulong) || type == typeof(double))
			{
				return 64;
			}
			return 32;
		}

		public void Write<T>(T value)
		{
			Write(value, typeof(T), null);
		}

		/// <summary>
		/// Appends the bits of the stream, as they are: the reader reads what they hold in line.
		/// </summary>
		public void Write(BitStream stream)
		{
			for (int i = 0; i < stream.length; i += 8)
			{
				int count = System.Math.Min(8, stream.length - i);
				WriteBits((ulong)(stream.buffer[i >> 3] & ((1 << count) - 1)), count);
			}
		}

		public T Read<T>()
		{
			return (T)Read(typeof(T), null);
		}

		/// <summary>
		/// Writes a value of the declared type; bits applies to integers and enums.
		/// </summary>
		public void Write(object value, Type type, int? bits)
		{
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				WriteBool(value != null);
				if (value != null)
				{
					Write(value, underlying, bits);
				}
				return;
			}
			if (type == typeof(bool))
			{
				WriteBool((bool)value);
			}
			else if (type == typeof(byte))
			{
				WriteBits((byte)value, 8);
			}
			else if (type == typeof(sbyte))
			{
				WriteBits((byte)(sbyte)value, 8);
			}
			else if (type == typeof(short))
			{
				WriteBits((ushort)(short)value, 16);
			}
			else if (type == typeof(ushort))
			{
				WriteBits((ushort)value, 16);
			}
			else if (type == typeof(char))
			{
				WriteBits((char)value, 16);
			}
			else if (type == typeof(int))
			{
				WriteInt((int)value, bits);
			}
			else if (type == typeof(uint))
			{
				WriteBits((uint)value, bits ?? 32);
			}
			else if (type == typeof(long))
			{
				WriteBits((ulong)(long)value, 64);
			}
			else if (type == typeof(ulong))
			{
				WriteBits((ulong)value, 64);
			}
			else if (type == typeof(float))
			{
				WriteBits((uint)BitConverter.SingleToInt32Bits((float)value), 32);
			}
			else if (type == typeof(double))
			{
				WriteBits((ulong)BitConverter.DoubleToInt64Bits((double)value), 64);
			}
			else if (type.IsEnum)
			{
				WriteInt(Convert.ToInt32(value), bits);
			}
			else if (type == typeof(string))
			{
				WriteBytes(value == null ? null : Encoding.UTF8.GetBytes((string)value));
			}
			else if (type == typeof(byte[]))
			{
				WriteBytes((byte[])value);
			}
			else if (type == typeof(CancellationToken))
			{
				// A token stays on its side; the receiver gets the component's own.
			}
			else if (typeof(Type).IsAssignableFrom(type))
			{
				WriteBytes(value == null ? null : Encoding.UTF8.GetBytes(TypeID.GetName((Type)value)));
			}
			else if (type == typeof(BitStream))
			{
				WriteInt(((BitStream)value).length);
				Write((BitStream)value);
			}
			else if (type == typeof(RPC))
			{
				((RPC)value).WriteTo(this);
			}
			else if (typeof(GameObject).IsAssignableFrom(type))
			{
				WriteInt(value == null ? -1 : Context.GetNetworkId((GameObject)value));
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				Component component = (Component)value;
				WriteInt(component == null ? -1 : Context.GetNetworkId(component.GameObject));
				if (component != null)
				{
					Write(component.GetType(), typeof(Type), null);
					WriteInt(component.GetNetworkId());
				}
			}
			else if (type == typeof(object))
			{
				WriteBool(value != null);
				if (value != null)
				{
					Write(value.GetType(), typeof(Type), null);
					Write(value, value.GetType(), bits);
				}
			}
			else if (IsDictionary(type, out Type keyType, out Type valueType))
			{
				WriteBool(value != null);
				if (value != null)
				{
					IDictionary dictionary = (IDictionary)value;
					WriteInt(dictionary.Count);
					foreach (DictionaryEntry entry in dictionary)
					{
						Write(entry.Key, keyType, null);
						Write(entry.Value, valueType, bits);
					}
				}
			}
			else if (IsCollection(type, out Type itemType))
			{
				WriteBool(value != null);
				if (value != null)
				{
					List<object> items = ((IEnumerable)value).Cast<object>().ToList();
					WriteInt(items.Count);
					foreach (object item in items)
					{
						Write(item, itemType, bits);
					}
				}
			}
			else
			{
				WriteBytes(value == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, type, JsonSettings)));
			}
		}

		public object Read(Type type, int? bits)
		{
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				return ReadBool() ? Read(underlying, bits) : null;
			}
			if (type == typeof(bool))
			{
				return ReadBool();
			}
			if (type == typeof(byte))
			{
				return (byte)ReadBits(8);
			}
			if (type == typeof(sbyte))
			{
				return (sbyte)(byte)ReadBits(8);
			}
			if (type == typeof(short))
			{
				return (short)(ushort)ReadBits(16);
			}
			if (type == typeof(ushort))
			{
				return (ushort)ReadBits(16);
			}
			if (type == typeof(char))
			{
				return (char)ReadBits(16);
			}
			if (type == typeof(int))
			{
				return ReadInt(bits);
			}
			if (type == typeof(uint))
			{
				return (uint)ReadBits(bits ?? 32);
			}
			if (type == typeof(long))
			{
				return (long)ReadBits(64);
			}
			if (type == typeof(ulong))
			{
				return ReadBits(64);
			}
			if (type == typeof(float))
			{
				return BitConverter.Int32BitsToSingle((int)(uint)ReadBits(32));
			}
			if (type == typeof(double))
			{
				return BitConverter.Int64BitsToDouble((long)ReadBits(64));
			}
			if (type.IsEnum)
			{
				return Enum.ToObject(type, ReadInt(bits));
			}
			if (type == typeof(string))
			{
				byte[] bytes = ReadBytes();
				return bytes == null ? null : Encoding.UTF8.GetString(bytes);
			}
			if (type == typeof(byte[]))
			{
				return ReadBytes();
			}
			if (type == typeof(CancellationToken))
			{
				return default(CancellationToken);
			}
			if (typeof(Type).IsAssignableFrom(type))
			{
				byte[] bytes = ReadBytes();
				return bytes == null ? null : TypeID.Resolve(Encoding.UTF8.GetString(bytes));
			}
			if (type == typeof(BitStream))
			{
				int count = ReadInt();
				BitStream stream = new BitStream(Context, AccessMode.Write);
				for (int i = 0; i < count; i += 8)
				{
					int chunk = System.Math.Min(8, count - i);
					stream.WriteBits(ReadBits(chunk), chunk);
				}
				stream.Mode = AccessMode.Read;
				return stream;
			}
			if (type == typeof(RPC))
			{
				return RPC.ReadFrom(this);
			}
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				int id = ReadInt();
				return id == -1 ? null : Context.GetGameObject(id);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				int id = ReadInt();
				if (id == -1)
				{
					return null;
				}
				Type componentType = (Type)Read(typeof(Type), null);
				int index = ReadInt();
				GameObject gameObject = Context.GetGameObject(id);
				return gameObject?.Components.Where(x => x.GetType() == componentType).Skip(index).FirstOrDefault();
			}
			if (type == typeof(object))
			{
				if (!ReadBool())
				{
					return null;
				}
				Type actual = (Type)Read(typeof(Type), null);
				return Read(actual, bits);
			}
			if (IsDictionary(type, out Type keyType, out Type valueType))
			{
				if (!ReadBool())
				{
					return null;
				}
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type);
				int count = ReadInt();
				for (int i = 0; i < count; i++)
				{
					object key = Read(keyType, null);
					dictionary[key] = Read(valueType, bits);
				}
				return dictionary;
			}
			if (IsCollection(type, out Type itemType))
			{
				if (!ReadBool())
				{
					return null;
				}
				int count = ReadInt();
				List<object> items = new List<object>(count);
				for (int i = 0; i < count; i++)
				{
					items.Add(Read(itemType, bits));
				}
				if (type.IsArray)
				{
					Array array = Array.CreateInstance(itemType, count);
					for (int i = 0; i < count; i++)
					{
						array.SetValue(items[i], i);
					}
					return array;
				}
				object collection = Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type);
				System.Reflection.MethodInfo add = collection.GetType().GetMethod("Add", new[] { itemType });
				foreach (object item in items)
				{
					add.Invoke(collection, new[] { item });
				}
				return collection;
			}
			byte[] json = ReadBytes();
			return json == null ? null : JsonConvert.DeserializeObject(Encoding.UTF8.GetString(json), type, JsonSettings);
		}

		private void WriteBytes(byte[] bytes)
		{
			WriteInt(bytes == null ? -1 : bytes.Length);
			if (bytes != null)
			{
				foreach (byte b in bytes)
				{
					WriteBits(b, 8);
				}
			}
		}

		private byte[] ReadBytes()
		{
			int count = ReadInt();
			if (count < 0)
			{
				return null;
			}
			byte[] bytes = new byte[count];
			for (int i = 0; i < count; i++)
			{
				bytes[i] = (byte)ReadBits(8);
			}
			return bytes;
		}

		private static bool IsDictionary(Type type, out Type keyType, out Type valueType)
		{
			Type dictionary = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>) ? type : type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>));
			keyType = dictionary?.GetGenericArguments()[0];
			valueType = dictionary?.GetGenericArguments()[1];
			return dictionary != null && typeof(IDictionary).IsAssignableFrom(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type);
		}

		private static bool IsCollection(Type type, out Type itemType)
		{
			itemType = null;
			if (type.IsArray)
			{
				itemType = type.GetElementType();
				return true;
			}
			Type enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type : type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			if (enumerable == null || type == typeof(string))
			{
				return false;
			}
			itemType = enumerable.GetGenericArguments()[0];
			return true;
		}

		/// <summary>
		/// Whether values of the type can be sent as changes to the last value sent. No type of
		/// this engine is: values are sent whole.
		/// </summary>
		public bool SupportsDeltaSynchronization(Type type)
		{
			return false;
		}

		public ISerializationContext MakeSerializationContext(Type type)
		{
			return new SerializationContextBitstreamDeltaCache();
		}

		/// <summary>
		/// Writes the change to the last value sent; values are sent whole, see
		/// SupportsDeltaSynchronization.
		/// </summary>
		public void WriteDelta(object value, Type type, ISerializationContext context)
		{
			Write(value, type, null);
			context.Initialize(value, type);
		}

		public object ReadDelta(Type type, ISerializationContext context, int? bits)
		{
			object value = Read(type, bits);
			context.Initialize(value, type);
			return value;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A [Remote] method of a component with its arguments, to run on the other side. It travels
	/// as the component's game object network id, type and index, the method's name and the
	/// arguments by their parameter types.
	/// </summary>
	public class RPC
	{
		private readonly Component component;

		public RPC(string name, Component component, params object[] arguments)
		{
			Name = name;
			this.component = component;
			Arguments = arguments ?? new object[0];
		}

		public string Name { get; private set; }

		/// <summary>
		/// The component to run on; null once it is destroyed (or when it could not be found).
		/// </summary>
		public Component Component => component != null && !component.Destroyed ? component : null;

		public object[] Arguments { get; private set; }

		public RPCInfo Info => component == null ? null : SyncInfo.Get(component.GetType()).GetRPC(Name);

		public bool Reliable => Info?.RemoteAttribute.Reliable ?? true;

		/// <summary>
		/// The arguments for the method's parameters: cancellation tokens are the component's,
		/// a last RemoteSource parameter gets the source.
		/// </summary>
		private object[] BuildArguments(RPCInfo info, RemoteSource source)
		{
			ParameterInfo[] parameters = info.Parameters;
			object[] arguments = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i].ParameterType == typeof(RemoteSource))
				{
					arguments[i] = source;
				}
				else if (parameters[i].ParameterType == typeof(CancellationToken))
				{
					arguments[i] = Component.CancellationToken;
				}
				else if (i < Arguments.Length)
				{
					arguments[i] = Arguments[i];
				}
				else
				{
					arguments[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
				}
			}
			return arguments;
		}

		private object Invoke(RemoteSource source)
		{
			RPCInfo info = Info;
			if (info == null)
			{
				throw new RemoteRequestException($"{component?.GetType().Name} has no remote method {Name}.");
			}
			SynchronizationComponent synchronization = Component.World?.GetSynchronization();
			bool wasExecuting = synchronization?.IsExecutingRPC ?? false;
			if (synchronization != null)
			{
				synchronization.IsExecutingRPC = true;
			}
			try
			{
				return info.Method.Invoke(Component, BuildArguments(info, source));
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			finally
			{
				if (synchronization != null)
				{
					synchronization.IsExecutingRPC = wasExecuting;
				}
			}
		}

		/// <summary>
		/// Runs the call as received on a channel; nothing happens when the component is gone.
		/// </summary>
		public void Execute(IChannel channel = null)
		{
			if (Component == null)
			{
				return;
			}
			object result = Invoke(channel != null ? new RemoteSource(channel, channel.Connection?.Session) : null);
			(result as Task)?.FireAndForgetTask();
		}

		/// <summary>
		/// Runs the call here and gives its result, awaiting a method that returns a task; source
		/// tells where a request came from.
		/// </summary>
		public async Task<object> ExecuteAsync(RemoteSource source = null)
		{
			object result = Invoke(source);
			if (result is Task task)
			{
				await task;
				PropertyInfo resultProperty = task.GetType().GetProperty("Result");
				return resultProperty != null && resultProperty.PropertyType.Name != "VoidTaskResult" ? resultProperty.GetValue(task) : null;
			}
			return result;
		}

		internal void WriteTo(BitStream stream)
		{
			stream.Write(component, typeof(Component), null);
			stream.Write(Name);
			RPCInfo info = Info;
			ParameterInfo[] parameters = info?.Parameters ?? new ParameterInfo[0];
			List<ParameterInfo> sent = parameters.Where(x => x.ParameterType != typeof(RemoteSource)).ToList();
			stream.WriteInt(sent.Count);
			for (int i = 0; i < sent.Count; i++)
			{
				stream.Write(i < Arguments.Length ? Arguments[i] : null, sent[i].ParameterType, null);
			}
		}

		internal static RPC ReadFrom(BitStream stream)
		{
			Component component = (Component)stream.Read(typeof(Component), null);
			string name = stream.Read<string>();
			int count = stream.ReadInt();
			RPCInfo info = component == null ? null : SyncInfo.Get(component.GetType()).GetRPC(name);
			if (info == null)
			{
				throw new SynchronizationException($"Cannot read the arguments of remote method {name}: its component is unknown here.");
			}
			List<ParameterInfo> sent = info.Parameters.Where(x => x.ParameterType != typeof(RemoteSource)).ToList();
			object[] arguments = new object[count];
			for (int i = 0; i < count; i++)
			{
				arguments[i] = stream.Read(sent[i].ParameterType, null);
			}
			return new RPC(name, component, arguments);
		}

		public override string ToString()
		{
			return $"{component?.GetType().Name}.{Name}";
		}
	}

	/// <summary>
	/// A [Remote] method of a component type.
	/// </summary>
	public class RPCInfo
	{
		public RPCInfo(MethodInfo method, RemoteAttribute remoteAttribute)
		{
			Method = method;
			RemoteAttribute = remoteAttribute;
			Parameters = method.GetParameters();
		}

		public MethodInfo Method { get; private set; }

		public RemoteAttribute RemoteAttribute { get; private set; }

		public ParameterInfo[] Parameters { get; private set; }
	}

	/// <summary>
	/// The types that may be read from the network: those of the assemblies enabled here. Types
	/// are sent by their full name.
	/// </summary>
	public static class TypeID
	{
		private static readonly HashSet<Assembly> assemblies = new HashSet<Assembly>();

		public static void EnableAssembly(Assembly assembly)
		{
			lock (assemblies)
			{
				assemblies.Add(assembly);
			}
		}

		public static string GetName(Type type)
		{
			return type.FullName;
		}

		/// <summary>
		/// The type of that name in an enabled assembly; a name from any other assembly throws.
		/// </summary>
		public static Type Resolve(string name)
		{
			lock (assemblies)
			{
				foreach (Assembly assembly in assemblies)
				{
					Type type = assembly.GetType(name, false);
					if (type != null)
					{
						return type;
					}
				}
			}
			Type generic = Type.GetType(name, false);
			if (generic != null && IsEnabled(generic))
			{
				return generic;
			}
			throw new SynchronizationException($"Type {name} may not be read from the network.");
		}

		private static bool IsEnabled(Type type)
		{
			lock (assemblies)
			{
				return assemblies.Contains(type.Assembly) && (!type.IsGenericType || type.GetGenericArguments().All(IsEnabled));
			}
		}
	}

	/// <summary>
	/// A network packet: its type, then its content in a bit stream.
	/// </summary>
	public class NetworkPacket
	{
		private NetworkPacket(NetworkPacketType packetType, BitStream bitStream)
		{
			PacketType = packetType;
			BitStream = bitStream;
		}

		public NetworkPacketType PacketType { get; private set; }

		public BitStream BitStream { get; private set; }

		/// <summary>
		/// A packet to write, its type already written.
		/// </summary>
		public static NetworkPacket CreatePacket(World world, NetworkPacketType packetType)
		{
			BitStream stream = new BitStream(world.BitstreamContext, BitStream.AccessMode.Write);
			stream.WriteInt((int)packetType, 8);
			return new NetworkPacket(packetType, stream);
		}

		/// <summary>
		/// A packet received, its type read.
		/// </summary>
		public static NetworkPacket CreatePacket(BitStream stream)
		{
			return new NetworkPacket((NetworkPacketType)stream.ReadInt(8), stream);
		}
	}
}

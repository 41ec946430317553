using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A call of a [Remote] method made on this side: ShouldInvoke tells whether it must run on
	/// the other side (a connected client calling a method that runs on the server or on any
	/// side, or a server calling a method that runs on clients), in which case Invoke sends it;
	/// otherwise the method goes on here.
	/// </summary>
	public class RemoteCall
	{
		private readonly Component component;

		private readonly string methodName;

		private readonly bool queued;

		internal RemoteCall(Component component, string methodName, bool queued, bool shouldInvoke)
		{
			this.component = component;
			this.methodName = methodName;
			this.queued = queued;
			ShouldInvoke = shouldInvoke;
		}

		public bool ShouldInvoke { get; private set; }

		/// <summary>
		/// Sends the call: queued calls go with the next RPC packet, after the next
		/// synchronization; the others at once.
		/// </summary>
		public void Invoke(params object[] arguments)
		{
			SynchronizationComponent synchronization = component.World.GetSynchronization();
			RPC rpc = new RPC(methodName, component, arguments);
			if (queued)
			{
				synchronization.QueueRPC(rpc);
				return;
			}
			NetworkPacket packet = NetworkPacket.CreatePacket(component.World, NetworkPacketType.RPC);
			packet.BitStream.Write(rpc);
			synchronization.SendPacket(packet, rpc.Reliable ? TransportProtocol.Reliable : TransportProtocol.Unreliable);
		}

		/// <summary>
		/// Sends the call when it must run on the other side and says so; false means: run it here.
		/// </summary>
		public bool CheckAndInvoke(params object[] arguments)
		{
			if (!ShouldInvoke)
			{
				return false;
			}
			Invoke(arguments);
			return true;
		}
	}

	public static class RemoteCallExtensions
	{
		internal static bool MustForward(Component component, string methodName, bool commandToClients)
		{
			SynchronizationComponent synchronization = component.World?.GetSynchronization();
			if (synchronization == null || !synchronization.IsConnected)
			{
				return false;
			}
			RemoteAttribute.Permission executor = SyncInfo.Get(component.GetType()).GetRPC(methodName)?.RemoteAttribute.Executor ?? RemoteAttribute.Permission.Server;
			if (synchronization.IsClient)
			{
				return !commandToClients && executor != RemoteAttribute.Permission.Client;
			}
			return commandToClients || executor == RemoteAttribute.Permission.Client;
		}

		/// <summary>
		/// A call of the component's [Remote] method; queued tells whether it waits for the next
		/// RPC packet.
		/// </summary>
		public static RemoteCall RemoteCall(this Component component, bool queued, string methodName)
		{
			return new RemoteCall(component, methodName, queued, MustForward(component, methodName, false));
		}

		/// <summary>
		/// A command from the server to its clients: the server sends it, clients run it.
		/// </summary>
		public static RemoteCall RemoteCommand(this Component component, string methodName)
		{
			return new RemoteCall(component, methodName, true, MustForward(component, methodName, true));
		}

		/// <summary>
		/// Throws when a call that came over the network was made by a side that the method's
		/// [Remote] caller permission does not allow.
		/// </summary>
		public static void ValidateRestrictedCommandSource(this Component component, RemoteSource source, [CallerMemberName] string methodName = null)
		{
			if (source == null)
			{
				return;
			}
			RemoteAttribute.Permission caller = SyncInfo.Get(component.GetType()).GetRPC(methodName)?.RemoteAttribute.Caller ?? RemoteAttribute.Permission.Any;
			bool fromClient = component.World.IsServer();
			RemoteAttribute.Permission side = fromClient ? RemoteAttribute.Permission.Client : RemoteAttribute.Permission.Server;
			if ((caller & side) == 0)
			{
				throw new RemoteRequestException($"{methodName} may not be called by the {side.ToString().ToLowerInvariant()}.");
			}
		}
	}

	/// <summary>
	/// A remote call whose caller waits for the other side's answer: ShouldInvoke tells whether
	/// it must run on the other side, InvokeAsync sends it and the request waits here for its
	/// answer.
	/// </summary>
	public class RemoteRequestContext
	{
		/// <summary>
		/// The answer to a remote request.
		/// </summary>
		public class Response
		{
			public enum ResponseCode
			{
				Success,
				Failed,
				Cancelled
			}

			[Newtonsoft.Json.JsonConstructor]
			public Response(ResponseCode code, object value, uint id)
			{
				Code = code;
				Value = value;
				Id = id;
			}

			public ResponseCode Code { get; private set; }

			public object Value { get; private set; }

			public uint Id { get; private set; }
		}

		private readonly TaskCompletionSource<object> answer = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

		private readonly Component component;

		private readonly string methodName;

		internal RemoteRequestContext(Component component, string methodName, bool shouldInvoke)
		{
			this.component = component;
			this.methodName = methodName;
			ShouldInvoke = shouldInvoke;
		}

		public bool ShouldInvoke { get; private set; }

		public Task<object> Task => answer.Task;

		/// <summary>
		/// Sends the call and completes with the other side's result (failing with
		/// RemoteRequestException, or cancelled, as the other side ended).
		/// </summary>
		public Task<object> InvokeAsync(params object[] arguments)
		{
			SynchronizationComponent synchronization = component.World.GetSynchronization();
			uint id = synchronization.AddRequest(this);
			synchronization.QueueRPC(new RPC("SendRequest", synchronization, new RPC(methodName, component, arguments), id));
			return answer.Task;
		}

		public void SetResponse(Response response)
		{
			switch (response.Code)
			{
			case Response.ResponseCode.Success:
				answer.TrySetResult(response.Value);
				break;
			case Response.ResponseCode.Cancelled:
				answer.TrySetCanceled();
				break;
			default:
				answer.TrySetException(new RemoteRequestException(response.Value as string ?? "The remote request failed."));
				break;
			}
		}
	}
}

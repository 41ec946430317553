using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A connection to a peer (the game server for a client, a client for a server) over a
	/// reliable socket and, optionally, an unreliable one. Game data goes through Send; control
	/// messages are JSON objects on the reliable socket: a request carries "messageType":
	/// "request", an "action" and an "id", its answer "messageType": "response", the same action
	/// and id, and "success". Sockets are polled by Update.
	/// </summary>
	public class Connection : IDisposable
	{
		/// <summary>
		/// One channel per transport protocol.
		/// </summary>
		public const uint DefaultChannelCount = (uint)TransportProtocol.Count;

		public enum ConnectionState
		{
			Closed,
			Opened,
			Paused
		}

		public enum MessageType
		{
			Request,
			Response,
			Notification
		}

		/// <summary>
		/// The control requests that handlers may be registered for; the action sent is the
		/// name in lower case.
		/// </summary>
		public enum RequestName
		{
			Handshake,
			HandShake = Handshake
		}

		public delegate void StateChangedHandler(object sender, ConnectionState oldState, ConnectionState newState);

		public class DataReceivedEventArgs : EventArgs
		{
			public IChannel Channel { get; private set; }

			public ArraySegment<byte> Data { get; private set; }

			public DataReceivedEventArgs(IChannel channel, ArraySegment<byte> data)
			{
				Channel = channel;
				Data = data;
			}
		}

		/// <summary>
		/// A control request as received.
		/// </summary>
		public class ControlMessageData
		{
			public JObject Message { get; private set; }

			public string Action => (string)Message["action"];

			public ControlMessageData(JObject message)
			{
				Message = message;
			}
		}

		/// <summary>
		/// Gets each control request after ControlMessageReceived.
		/// </summary>
		public interface IControlMessagePostProcessor
		{
			Task PostProcessControlMessage(Connection connection, ControlMessageData request, CancellationToken ct);
		}

		private class Channel : IChannel
		{
			private readonly ISocket socket;

			public Channel(Connection connection, ISocket socket)
			{
				Connection = connection;
				this.socket = socket;
			}

			public Connection Connection { get; private set; }

			public TransportProtocol TransportProtocol => socket.TransportProtocol;

			public int Send(ArraySegment<byte> segment)
			{
				return socket.Send(segment);
			}

			public int Send(List<ArraySegment<byte>> segments)
			{
				return socket.Send(segments);
			}
		}

		private readonly ITcpSocket reliableSocket;

		private readonly ISocket unreliableSocket;

		private readonly Channel reliableChannel;

		private readonly Channel unreliableChannel;

		private readonly Dictionary<uint, TaskCompletionSource<JObject>> pendingRequests = new Dictionary<uint, TaskCompletionSource<JObject>>();

		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

		private readonly Dictionary<RequestName, List<Func<Connection, JObject, JObject, CancellationToken, Task<bool>>>> controlMessageDelegates = new Dictionary<RequestName, List<Func<Connection, JObject, JObject, CancellationToken, Task<bool>>>>();

		private readonly Dictionary<RequestName, List<Func<Connection, JObject, CancellationToken, Task<bool>>>> postProcessorDelegates = new Dictionary<RequestName, List<Func<Connection, JObject, CancellationToken, Task<bool>>>>();

		private uint nextRequestId;

		private ConnectionState state;

		public Connection(ITcpSocket reliableSocket, ISocket unreliableSocket = null)
		{
			this.reliableSocket = reliableSocket;
			this.unreliableSocket = unreliableSocket;
			reliableChannel = new Channel(this, reliableSocket);
			reliableSocket.DataReceived += (sender, e) => DataReceived?.Invoke(this, new DataReceivedEventArgs(reliableChannel, e.Item));
			reliableSocket.ControlMessageReceived += (sender, e) => OnControlMessage(e.Item);
			reliableSocket.Disconnected += (sender, e) => SetState(ConnectionState.Closed);
			if (unreliableSocket != null)
			{
				unreliableChannel = new Channel(this, unreliableSocket);
				unreliableSocket.DataReceived += (sender, e) => DataReceived?.Invoke(this, new DataReceivedEventArgs(unreliableChannel, e.Item));
			}
			state = reliableSocket.IsConnected ? ConnectionState.Opened : ConnectionState.Closed;
		}

		public ConnectionState State => state;

		public bool IsConnected => state != ConnectionState.Closed;

		/// <summary>
		/// Cancelled when the connection closes.
		/// </summary>
		public CancellationToken CancellationToken => cancellation.Token;

		/// <summary>
		/// The federation id of the peer's user, from the handshake.
		/// </summary>
		public string FedId { get; set; }

		/// <summary>
		/// The client id and DLC slot that the server runs, from the handshake.
		/// </summary>
		public string ServerClientId { get; set; }

		public string ServerDlcSlot { get; set; }

		/// <summary>
		/// The server's clock less this one's, from the handshake.
		/// </summary>
		public TimeSpan? ServerTimeOffset { get; set; }

		/// <summary>
		/// The server's clock (UTC) by the offset of the handshake; null before it.
		/// </summary>
		public DateTime? ServerTime => ServerTimeOffset.HasValue ? DateTime.UtcNow + ServerTimeOffset.Value : (DateTime?)null;

		/// <summary>
		/// The online session that acts for the peer's user: on a server, the session opened
		/// for the user at the handshake; on a client, its own.
		/// </summary>
		public Ixtarex.OnlinePlatform.Session Session { get; set; }

		public IControlMessagePostProcessor PostProcessor { get; set; }

		public event StateChangedHandler StateChanged;

		public event EventHandler<JObject> ControlMessageReceived;

		public event EventHandler<DataReceivedEventArgs> DataReceived;

		public IChannel GetChannel(TransportProtocol transportProtocol)
		{
			return transportProtocol == TransportProtocol.Unreliable && unreliableChannel != null ? unreliableChannel : reliableChannel;
		}

		/// <summary>
		/// Sends on the socket of the protocol; without an unreliable socket, unreliable data goes
		/// on the reliable one. Returns the bytes sent.
		/// </summary>
		public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol)
		{
			if (!IsConnected)
			{
				throw new ConnectionException("Cannot send on a closed connection.");
			}
			return GetChannel(transportProtocol).Send(segment);
		}

		public int Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol)
		{
			if (!IsConnected)
			{
				throw new ConnectionException("Cannot send on a closed connection.");
			}
			return GetChannel(transportProtocol).Send(segments);
		}

		public void Update()
		{
			reliableSocket.Update();
			unreliableSocket?.Update();
		}

		private void SetState(ConnectionState newState)
		{
			ConnectionState oldState = state;
			if (oldState == newState)
			{
				return;
			}
			state = newState;
			if (newState == ConnectionState.Closed)
			{
				cancellation.Cancel();
				lock (pendingRequests)
				{
					foreach (TaskCompletionSource<JObject> pending in pendingRequests.Values)
					{
						pending.TrySetException(new ConnectionException("The connection was closed."));
					}
					pendingRequests.Clear();
				}
			}
			StateChanged?.Invoke(this, oldState, newState);
		}

		public void SendControlMessage(JObject message)
		{
			reliableSocket.SendControlMessage(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)));
		}

		/// <summary>
		/// Sends a control request and waits for its answer; an answer with "success": false
		/// throws ControlRequestException (UserBannedException when it says "banned").
		/// </summary>
		public async Task<JObject> Request(string action, JObject request, CancellationToken ct)
		{
			TaskCompletionSource<JObject> answer = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
			uint id;
			lock (pendingRequests)
			{
				id = ++nextRequestId;
				pendingRequests[id] = answer;
			}
			JObject message = request != null ? (JObject)request.DeepClone() : new JObject();
			message["messageType"] = "request";
			message["action"] = action;
			message["id"] = id;
			SendControlMessage(message);
			JObject response;
			using (ct.Register(() => answer.TrySetCanceled()))
			{
				response = await answer.Task;
			}
			if (!(bool?)response["success"] ?? true)
			{
				if ((bool?)response["banned"] == true)
				{
					throw new UserBannedException(new BanInfo { Reason = (string)response["reason"], Until = (DateTime?)response["until"] }, response);
				}
				throw new ControlRequestException($"Request {action} failed: {(string)response["error"]}", response);
			}
			return response;
		}

		private void OnControlMessage(ArraySegment<byte> data)
		{
			JObject message = JObject.Parse(Encoding.UTF8.GetString(data.Array, data.Offset, data.Count));
			if (string.Equals((string)message["messageType"], "response", StringComparison.OrdinalIgnoreCase))
			{
				uint id = (uint?)message["id"] ?? 0;
				TaskCompletionSource<JObject> pending;
				lock (pendingRequests)
				{
					if (pendingRequests.TryGetValue(id, out pending))
					{
						pendingRequests.Remove(id);
					}
				}
				pending?.TrySetResult(message);
			}
			ControlMessageReceived?.Invoke(this, message);
			if (PostProcessor != null && string.Equals((string)message["messageType"], "request", StringComparison.OrdinalIgnoreCase))
			{
				PostProcessor.PostProcessControlMessage(this, new ControlMessageData(message), CancellationToken).FireAndForgetTask();
			}
		}

		/// <summary>
		/// A handler of a received request of that name: it reads the request, fills the reply
		/// and returns false to refuse the request.
		/// </summary>
		public void RegisterControlMessageDelegate(RequestName name, Func<Connection, JObject, JObject, CancellationToken, Task<bool>> handler)
		{
			if (!controlMessageDelegates.TryGetValue(name, out var handlers))
			{
				controlMessageDelegates[name] = handlers = new List<Func<Connection, JObject, JObject, CancellationToken, Task<bool>>>();
			}
			handlers.Add(handler);
		}

		public void UnRegisterControlMessageDelegate(RequestName name, Func<Connection, JObject, JObject, CancellationToken, Task<bool>> handler)
		{
			if (controlMessageDelegates.TryGetValue(name, out var handlers))
			{
				handlers.Remove(handler);
			}
		}

		/// <summary>
		/// A handler of the message that this side sends for a request of that name once it is
		/// made (the request on the side that asks, the reply on the side that answers): it may
		/// add to it, and returns false to drop it.
		/// </summary>
		public void RegisterControlMessagePostProcessorDelegate(RequestName name, Func<Connection, JObject, CancellationToken, Task<bool>> handler)
		{
			if (!postProcessorDelegates.TryGetValue(name, out var handlers))
			{
				postProcessorDelegates[name] = handlers = new List<Func<Connection, JObject, CancellationToken, Task<bool>>>();
			}
			handlers.Add(handler);
		}

		public void UnRegisterControlMessagePostProcessorDelegate(RequestName name, Func<Connection, JObject, CancellationToken, Task<bool>> handler)
		{
			if (postProcessorDelegates.TryGetValue(name, out var handlers))
			{
				handlers.Remove(handler);
			}
		}

		/// <summary>
		/// Runs the handlers of a received request in their order; false as soon as one refuses.
		/// </summary>
		public async Task<bool> HandleControlMessage(RequestName name, JObject request, JObject reply, CancellationToken ct)
		{
			if (controlMessageDelegates.TryGetValue(name, out var handlers))
			{
				foreach (var handler in handlers.ToArray())
				{
					if (!await handler(this, request, reply, ct))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Runs the post processors of a message about to be sent; false as soon as one drops it.
		/// </summary>
		public async Task<bool> PostProcessControlMessage(RequestName name, JObject message, CancellationToken ct)
		{
			if (postProcessorDelegates.TryGetValue(name, out var handlers))
			{
				foreach (var handler in handlers.ToArray())
				{
					if (!await handler(this, message, ct))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Answers a control request.
		/// </summary>
		public void Respond(JObject request, JObject response, bool success = true)
		{
			JObject message = response != null ? (JObject)response.DeepClone() : new JObject();
			message["messageType"] = "response";
			message["action"] = request["action"];
			message["id"] = request["id"];
			message["success"] = success;
			SendControlMessage(message);
		}

		private async Task<ResultWithException> TryRequest(string action, JObject request, CancellationToken ct)
		{
			try
			{
				await Request(action, request, ct);
				return true;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				return e;
			}
		}

		/// <summary>
		/// Asks the peer for a sign of life.
		/// </summary>
		public Task<ResultWithException> CheckLifesign(CancellationToken ct)
		{
			return TryRequest("lifesign", null, ct);
		}

		public Task<ResultWithException> PingOnce(CancellationToken ct)
		{
			return TryRequest("ping", null, ct);
		}

		/// <summary>
		/// Tells the peer that this side pauses (the peer stops sending game data) until Resume.
		/// </summary>
		public async Task Pause(JObject request, CancellationToken ct)
		{
			await Request("pause", request, ct);
			SetState(ConnectionState.Paused);
		}

		public async Task Resume(JObject request, CancellationToken ct)
		{
			await Request("resume", request, ct);
			SetState(ConnectionState.Opened);
		}

		/// <summary>
		/// Says goodbye to the peer (when it still listens) and closes the sockets.
		/// </summary>
		public async Task CloseAsync(JObject request, CancellationToken ct)
		{
			if (IsConnected)
			{
				try
				{
					await Request("close", request, ct);
				}
				catch (ConnectionException)
				{
				}
				catch (ControlRequestException)
				{
				}
			}
			Close();
		}

		/// <summary>
		/// Closes after an error that leaves the connection unusable.
		/// </summary>
		public Task CloseOnError(Exception e, CancellationToken ct)
		{
			Log.Error($"Closing connection {FedId} after an error: {e.Message}", null, e);
			Close();
			return Task.CompletedTask;
		}

		public void Close()
		{
			reliableSocket.Close();
			unreliableSocket?.Close();
			SetState(ConnectionState.Closed);
		}

		public void Dispose()
		{
			Close();
			(reliableSocket as IDisposable)?.Dispose();
			(unreliableSocket as IDisposable)?.Dispose();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The game server of a server world: it listens on a TCP port (the -Port argument, or a
	/// free one), takes each client as a Connection, answers the control requests (handshake,
	/// ping, lifesign, pause, resume, close) and hands game data on through DataReceived.
	/// Starts enabled on servers and disabled on clients.
	/// </summary>
	[Component("Network/Server", false)]
	[KeepInHeadlessMode(true)]
	public class ServerComponent : Component
	{
		private TcpListener listener;

		public List<Connection> Connections { get; private set; } = new List<Connection>();

		/// <summary>
		/// The port to listen on; 0 takes the -Port argument, or else a free port.
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// The port listened on, once started.
		/// </summary>
		public int ListeningPort { get; private set; }

		public bool IsConnected => Connections.Any(x => x.IsConnected);

		public event EventHandler<Connection.DataReceivedEventArgs> DataReceived;

		/// <summary>
		/// Raised when a client connects, before its handshake.
		/// </summary>
		public event EventHandler<Connection> ConnectionAdded;

		public event EventHandler<Connection> ClosingConnection;

		public event EventHandler<Connection> PausingServer;

		public event EventHandler<Connection> ResumingServer;

		public event EventHandler<Connection> ConnectionClosed;

		protected override void OnCreate()
		{
			base.OnCreate();
			Enabled = World.IsServer == true;
		}

		public override void OnStart()
		{
			base.OnStart();
			if (Enabled)
			{
				StartListening();
			}
		}

		public void StartListening()
		{
			if (listener != null)
			{
				return;
			}
			int port = Port != 0 ? Port : (GameApplication.Instance.Args.Port ?? 0);
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			ListeningPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			Log.Info($"Game server listening on port {ListeningPort}.");
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			while (listener != null && listener.Pending())
			{
				Connection connection = new Connection(new TcpSocket(listener.AcceptTcpClient()));
				connection.DataReceived += Connection_DataReceived;
				connection.ControlMessageReceived += Connection_ControlMessageReceived;
				connection.StateChanged += Connection_StateChanged;
				Connections.Add(connection);
				OnConnectionAdded(connection);
				ConnectionAdded?.Invoke(this, connection);
			}
			foreach (Connection connection in Connections.ToArray())
			{
				connection.Update();
			}
		}

		protected virtual void OnConnectionAdded(Connection connection)
		{
		}

		protected virtual void OnConnectionClosed(Connection connection)
		{
		}

		private void Connection_DataReceived(object sender, Connection.DataReceivedEventArgs e)
		{
			DataReceived?.Invoke(this, e);
		}

		private void Connection_StateChanged(object sender, Connection.ConnectionState oldState, Connection.ConnectionState newState)
		{
			if (newState == Connection.ConnectionState.Closed)
			{
				Connection connection = (Connection)sender;
				Connections.Remove(connection);
				ConnectionClosed?.Invoke(this, connection);
				OnConnectionClosed(connection);
			}
		}

		private void Connection_ControlMessageReceived(object sender, JObject message)
		{
			if (!string.Equals((string)message["messageType"], "request", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			Connection connection = (Connection)sender;
			switch ((string)message["action"])
			{
			case "handshake":
				HandleHandshake(connection, message, connection.CancellationToken).FireAndForgetTask();
				break;
			case "ping":
			case "lifesign":
				connection.Respond(message, null);
				break;
			case "pause":
				PausingServer?.Invoke(this, connection);
				connection.Respond(message, null);
				break;
			case "resume":
				ResumingServer?.Invoke(this, connection);
				connection.Respond(message, null);
				break;
			case "close":
				ClosingConnection?.Invoke(this, connection);
				connection.Respond(message, null);
				connection.Close();
				break;
			}
		}

		/// <summary>
		/// Takes the client's user: opens the session that acts for it (when this server has an
		/// online session), runs the handshake handlers and answers with the server's client id,
		/// slot and time.
		/// </summary>
		private async Task HandleHandshake(Connection connection, JObject message, CancellationToken ct)
		{
			connection.FedId = (string)message["fedId"] ?? (string)message["credential"];
			AuthenticationComponent authentication = World.GetAuthentication();
			if (authentication != null && !string.IsNullOrEmpty(connection.FedId))
			{
				connection.Session = await authentication.OpenSessionForUser(connection.FedId, ct);
			}
			JObject reply = new JObject
			{
				["clientId"] = GameApplication.Instance.ClientId,
				["dlcSlot"] = GameApplication.Instance.DlcSlot,
				["fedId"] = connection.FedId,
				["serverTime"] = System.DateTime.UtcNow
			};
			bool accepted = await connection.HandleControlMessage(Connection.RequestName.Handshake, message, reply, ct)
				&& await connection.PostProcessControlMessage(Connection.RequestName.Handshake, reply, ct);
			connection.Respond(message, reply, accepted);
		}

		public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol, Connection connection)
		{
			return connection.Send(segment, transportProtocol);
		}

		public int Send(ArraySegment<byte> segment, IChannel channel)
		{
			return channel.Send(segment);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			foreach (Connection connection in Connections.ToArray())
			{
				connection.Dispose();
			}
			Connections.Clear();
			listener?.Stop();
			listener = null;
		}
	}
}

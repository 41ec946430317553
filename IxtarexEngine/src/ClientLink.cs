/*
 * Defines how a client link finds and joins its server (ClientLinkSettings) and the link itself
 * (ClientLink). Rooms are created, joined, updated and left through the world's matchmaking
 * component, and the link stores the room it gets back. ConnectToServer then opens TCP to that
 * room's address, and Handshake, which needs the connection ConnectToServer made, exchanges ids
 * with the server and measures the clock offset. Events from the connection are passed on as the
 * link's own Connected, Disconnected and DataReceived events. SaveSettings keeps a copy of the
 * settings, and Stop tears everything down and restores that copy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// How a client link finds and joins its server.
	/// </summary>
	public class ClientLinkSettings
	{
		/// <summary>
		/// A new link starts offline, pointed at the loopback address.
		/// </summary>
		public ClientComponent.ClientMode ClientMode { get; set; } = ClientComponent.ClientMode.Offline;

		public string ServerIp { get; set; } = "127.0.0.1";

		public int ServerPort { get; set; }

		public string ServerType { get; set; }

		public RoomUser RoomUser { get; set; }

		public Dictionary<string, object> FindRoomFilters { get; set; } = new Dictionary<string, object>();

		public Dictionary<string, object> FindTeamRoomFilters { get; set; } = new Dictionary<string, object>();

		public int FindRoomLimit { get; set; } = 20;

		public int FindTeamRoomLimit { get; set; } = 20;

		public bool AutoLaunchGame { get; set; }

		public bool EnableUnreliableChannel { get; set; }

		public bool StartSynchronizationUponConnection { get; set; } = true;

		public bool StartRPCSynchronizationUponConnection { get; set; } = true;

		/// <summary>
		/// Makes a copy that can be edited without touching the original.
		/// </summary>
		public ClientLinkSettings Clone()
		{
			// MemberwiseClone only copies the fields themselves, so the two filter dictionaries
			// are replaced below. Otherwise editing a clone's filters would also change the
			// original; the values inside the dictionaries are still shared.
			ClientLinkSettings copy = (ClientLinkSettings)MemberwiseClone();
			copy.FindRoomFilters = new Dictionary<string, object>(FindRoomFilters);
			copy.FindTeamRoomFilters = new Dictionary<string, object>(FindTeamRoomFilters);
			return copy;
		}
	}

	/// <summary>
	/// A client's way to one server: its settings, the room it plays in (and the team room it
	/// waits in), and the connection once connected. Rooms are handled by the world's matchmaking
	/// component over the current link's connection; the game server is reached over TCP at the
	/// room's address.
	/// </summary>
	public class ClientLink
	{
		/// <summary>
		/// This nested type hides System.EventArgs inside ClientLink, which is why the code below
		/// writes System.EventArgs.Empty in full.
		/// </summary>
		public class EventArgs : System.EventArgs
		{
			public ClientLink Link { get; private set; }

			public EventArgs(ClientLink link)
			{
				Link = link;
			}
		}

		/// <summary>
		/// Raised on the world when the server asks for a newer client.
		/// </summary>
		public static readonly WorldEvent<EventArgs> UpgradeRequired = new WorldEvent<EventArgs>("ClientLink.UpgradeRequired");

		/// <summary>
		/// Raised on the world when the server refuses a banned user.
		/// </summary>
		public static readonly WorldEvent<BanInfo> UserBanned = new WorldEvent<BanInfo>("ClientLink.UserBanned");

		/// <summary>
		/// Stays null until SaveSettings runs; while it is null, Stop leaves Settings as they are.
		/// </summary>
		private ClientLinkSettings savedSettings;

		public string Id { get; set; }

		public ClientLinkSettings Settings { get; set; } = new ClientLinkSettings();

		[Ixtarex.Templates.TemplateIgnore(true)]
		public ClientComponent Owner { get; set; }

		[Ixtarex.Templates.TemplateIgnore(true)]
		public Room Room { get; set; }

		[Ixtarex.Templates.TemplateIgnore(true)]
		public Room TeamRoom { get; set; }

		[Ixtarex.Templates.TemplateIgnore(true)]
		public List<Room> AvailableRooms { get; set; } = new List<Room>();

		[Ixtarex.Templates.TemplateIgnore(true)]
		public List<Room> AvailableTeamRooms { get; set; } = new List<Room>();

		[Ixtarex.Templates.TemplateIgnore(true)]
		public Connection Connection { get; private set; }

		/// <summary>
		/// True while the connection is up, even before the handshake. IsReady is the separate flag
		/// that also covers the handshake.
		/// </summary>
		public bool IsConnected => Connection != null && Connection.IsConnected;

		/// <summary>
		/// Connected and handshaken.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool IsReady { get; set; }

		/// <summary>
		/// A link added at run time; it is dropped from the client when it disconnects.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnore(true)]
		public bool Ephemeral { get; set; }

		/// <summary>
		/// Round trip time of the last ping, in milliseconds.
		/// </summary>
		public long RTT { get; private set; }

		/// <summary>
		/// Round trip time measured during the action phase of a match, in milliseconds.
		/// </summary>
		public int ActionPhaseRTT { get; set; }

		public event System.EventHandler Connected;

		public event System.EventHandler Disconnected;

		public event EventHandler<Exception> ConnectionFailed;

		public event EventHandler<Connection.DataReceivedEventArgs> DataReceived;

		/// <summary>
		/// Keeps the settings as loaded, so that Stop can put them back.
		/// </summary>
		public void SaveSettings()
		{
			// Stores a clone, so later edits to Settings leave the saved copy unchanged.
			savedSettings = Settings.Clone();
		}

		public void Update()
		{
			Connection?.Update();
		}

		public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol)
		{
			// With no connection, this throws ConnectionException instead of dropping the data
			// quietly; otherwise it returns whatever Connection.Send returns.
			if (Connection == null)
			{
				throw new ConnectionException($"Link {Id} is not connected.");
			}
			return Connection.Send(segment, transportProtocol);
		}

		public int Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol)
		{
			if (Connection == null)
			{
				throw new ConnectionException($"Link {Id} is not connected.");
			}
			return Connection.Send(segments, transportProtocol);
		}

		/// <summary>
		/// Opens the connection to the room's game server.
		/// </summary>
		public async Task ConnectToServer(CancellationToken ct)
		{
			// The room must be set and valid first, normally by CreateRoom, JoinRoom or
			// LaunchGame.
			if (Room == null || !Room.IsValid)
			{
				throw new ConnectionException($"Link {Id} has no valid room to connect to.");
			}
			TcpSocket socket = await TcpSocket.ConnectAsync(Room.Ip, Room.Port, ct);
			Connection = new Connection(socket);
			// The owning client component becomes the connection's post-processor.
			Connection.PostProcessor = Owner;
			// Handlers are attached before Connected is raised, so listeners of Connected already
			// get data and state changes.
			Connection.DataReceived += Connection_DataReceived;
			Connection.StateChanged += Connection_StateChanged;
			Connected?.Invoke(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Introduces the user to the server; the server answers with its client id and slot.
		/// </summary>
		public async Task Handshake(CancellationToken ct)
		{
			// The session may be null; in that case the request is sent without fedId and the
			// connection gets a null session.
			Session session = Owner?.Authentication?.Session;
			JObject request = new JObject
			{
				["credential"] = (string)(Settings.RoomUser?.Credential ?? default(Credential)),
				["room"] = Room?.Id,
				["clientId"] = GameApplication.Instance.ClientId,
				["dlcSlot"] = GameApplication.Instance.DlcSlot
			};
			if (session != null)
			{
				request["fedId"] = (string)session.FedId;
			}
			// The session is given to the connection before the control message is post-processed,
			// so the post-processor can use it.
			Connection.Session = session;
			await Connection.PostProcessControlMessage(Connection.RequestName.Handshake, request, ct);
			// The stopwatch covers only the handshake round trip, and that time becomes RTT.
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			JObject response = await Connection.Request("handshake", request, ct);
			RTT = watch.ElapsedMilliseconds;
			Connection.ServerClientId = (string)response["clientId"];
			Connection.ServerDlcSlot = (string)response["dlcSlot"];
			Connection.FedId = (string)response["fedId"];
			// If the reply has no serverTime, ServerTimeOffset keeps its previous value.
			DateTime? serverTime = (DateTime?)response["serverTime"];
			if (serverTime.HasValue)
			{
				// Half the round trip is added because the server stamped its time about halfway
				// through it. For example, server 10:00:10.000, local 10:00:09.500 and RTT 200
				// give an offset of 0.5 s + 0.1 s = 0.6 s.
				Connection.ServerTimeOffset = serverTime.Value.ToUniversalTime() - DateTime.UtcNow + TimeSpan.FromMilliseconds(RTT / 2.0);
			}
		}

		private void Connection_DataReceived(object sender, Connection.DataReceivedEventArgs e)
		{
			DataReceived?.Invoke(this, e);
		}

		private void Connection_StateChanged(object sender, Connection.ConnectionState oldState, Connection.ConnectionState newState)
		{
			// Only the Closed state matters here: it clears IsReady and raises the link's
			// Disconnected event.
			if (newState == Connection.ConnectionState.Closed)
			{
				IsReady = false;
				Disconnected?.Invoke(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Closes the connection, leaves the rooms and puts the saved settings back.
		/// </summary>
		public void Stop()
		{
			if (Connection != null)
			{
				Connection.DataReceived -= Connection_DataReceived;
				Connection.Close();
				Connection.StateChanged -= Connection_StateChanged;
				// Once this is null, IsConnected is false and Send throws.
				Connection = null;
				Disconnected?.Invoke(this, System.EventArgs.Empty);
			}
			IsReady = false;
			Room = null;
			TeamRoom = null;
			if (savedSettings != null)
			{
				// The saved copy is cloned again, so it stays untouched for the next Stop.
				Settings = savedSettings.Clone();
			}
		}

		internal void OnConnectionFailed(Exception e)
		{
			ConnectionFailed?.Invoke(this, e);
		}

		/// <summary>
		/// Every room method goes through this first, so without a matchmaking component they throw
		/// ConnectionException before sending any request.
		/// </summary>
		private MatchmakingComponent Matchmaking
		{
			get
			{
				MatchmakingComponent matchmaking = Owner?.World?.GetMatchmaking();
				if (matchmaking == null)
				{
					throw new ConnectionException($"Link {Id} cannot handle rooms without a matchmaking component.");
				}
				return matchmaking;
			}
		}

		public async Task CreateRoom(CancellationToken ct, IEnumerable<string> reservationCodes = null)
		{
			Room = await Matchmaking.CreateRoom(this, false, reservationCodes, ct);
		}

		public async Task CreateTeamRoom(CancellationToken ct, IEnumerable<string> reservationCodes = null)
		{
			TeamRoom = await Matchmaking.CreateRoom(this, true, reservationCodes, ct);
		}

		public async Task JoinRoom(CancellationToken ct, string reservationCode = null)
		{
			Room = await Matchmaking.JoinRoom(this, false, reservationCode, ct);
		}

		public async Task JoinTeamRoom(CancellationToken ct)
		{
			TeamRoom = await Matchmaking.JoinRoom(this, true, null, ct);
		}

		public async Task LeaveRoom(CancellationToken ct)
		{
			await Matchmaking.RoomRequest(this, "leaveRoom", Room, null, ct);
			// Room is cleared only after the request finishes; if the request throws, Room is
			// kept.
			Room = null;
		}

		public async Task LeaveTeamRoom(CancellationToken ct)
		{
			await Matchmaking.RoomRequest(this, "leaveRoom", TeamRoom, null, ct);
			TeamRoom = null;
		}

		public async Task DeleteRoom(CancellationToken ct)
		{
			await Matchmaking.RoomRequest(this, "deleteRoom", Room, null, ct);
			Room = null;
		}

		public async Task DeleteTeamRoom(CancellationToken ct)
		{
			await Matchmaking.RoomRequest(this, "deleteRoom", TeamRoom, null, ct);
			TeamRoom = null;
		}

		public Task UpdateRoom(Dictionary<string, object> updateRoomInfo, CancellationToken ct)
		{
			// A null dictionary becomes an empty JSON object, so the request always carries an
			// info object.
			return UpdateRoom(updateRoomInfo != null ? JObject.FromObject(updateRoomInfo) : new JObject(), ct);
		}

		public async Task UpdateRoom(JObject updateRoomInfo, CancellationToken ct)
		{
			// If the reply holds no room, the current Room is kept rather than set to null.
			Room = await Matchmaking.RoomRequest(this, "updateRoom", Room, new JObject { ["info"] = updateRoomInfo }, ct) ?? Room;
		}

		public Task UpdateTeamRoom(Dictionary<string, object> updateRoomInfo, CancellationToken ct)
		{
			return UpdateTeamRoom(updateRoomInfo != null ? JObject.FromObject(updateRoomInfo) : new JObject(), ct);
		}

		public async Task UpdateTeamRoom(JObject updateRoomInfo, CancellationToken ct)
		{
			TeamRoom = await Matchmaking.RoomRequest(this, "updateRoom", TeamRoom, new JObject { ["info"] = updateRoomInfo }, ct) ?? TeamRoom;
		}

		public Task UpdateUser(RoomUser user, CancellationToken ct)
		{
			// Settings.RoomUser is replaced before the request is sent, so it keeps the new user
			// even if the request fails.
			Settings.RoomUser = user;
			// The user is sent by parsing its ToString output, so that output has to be a JSON
			// object.
			return UpdateUser(user.Credential, new JObject { ["user"] = JObject.Parse(user.ToString()) }, ct);
		}

		public Task UpdateUser(Credential credential, Dictionary<string, object> updateRoomUserInfo, CancellationToken ct)
		{
			return UpdateUser(credential, updateRoomUserInfo != null ? JObject.FromObject(updateRoomUserInfo) : new JObject(), ct);
		}

		public async Task UpdateUser(Credential credential, JObject updateRoomUserInfo, CancellationToken ct)
		{
			Room = await Matchmaking.RoomRequest(this, "updateUser", Room, new JObject { ["credential"] = (string)credential, ["info"] = updateRoomUserInfo }, ct) ?? Room;
		}

		public Task UpdateTeamRoomUser(Credential credential, Dictionary<string, object> updateRoomUserInfo, CancellationToken ct)
		{
			return UpdateTeamRoomUser(credential, updateRoomUserInfo != null ? JObject.FromObject(updateRoomUserInfo) : new JObject(), ct);
		}

		public async Task UpdateTeamRoomUser(Credential credential, JObject updateRoomUserInfo, CancellationToken ct)
		{
			TeamRoom = await Matchmaking.RoomRequest(this, "updateUser", TeamRoom, new JObject { ["credential"] = (string)credential, ["info"] = updateRoomUserInfo }, ct) ?? TeamRoom;
		}

		public async Task GetRoomInfo(CancellationToken ct)
		{
			Room = await Matchmaking.RoomRequest(this, "getRoom", Room, null, ct) ?? Room;
		}

		/// <summary>
		/// Starts the game of the room; the answer gives the game server's address.
		/// </summary>
		public async Task LaunchGame(CancellationToken ct)
		{
			Room = await Matchmaking.RoomRequest(this, "launchGame", Room, null, ct) ?? Room;
			// GameStarted is set on the local Room after the reply is handled.
			Room.GameStarted = true;
		}

		public override string ToString()
		{
			// For example, a link with Id "lobby" in Offline mode prints "lobby (Offline)".
			return $"{Id} ({Settings.ClientMode})";
		}
	}
}

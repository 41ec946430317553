using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Finds rooms for the client links of its world by control requests over an open
	/// connection (the lobby server's): automatch, create, join, update, leave, delete and launch.
	/// Every answer that holds a room gives it as "room".
	/// </summary>
	[Component("Network/Matchmaking", false)]
	[KeepInHeadlessMode(true)]
	public class MatchmakingComponent : Component
	{
		/// <summary>
		/// The automatcher that matches the users.
		/// </summary>
		public string Automatcher { get; set; }

		public Task<Room> Automatch(Connection connection, CancellationToken ct)
		{
			return Automatch(connection, null, ct);
		}

		public async Task<Room> Automatch(Connection connection, string teamRoomId, CancellationToken ct)
		{
			JObject request = new JObject
			{
				["automatcher"] = Automatcher ?? GameApplication.Instance.Args.Automatcher,
				["teamRoomId"] = teamRoomId
			};
			return ToRoom(await RequireConnection(connection).Request("automatch", request, ct));
		}

		internal async Task<Room> CreateRoom(ClientLink link, bool team, IEnumerable<string> reservationCodes, CancellationToken ct)
		{
			JObject request = RoomRequestFor(link, team);
			if (reservationCodes != null)
			{
				request["reservationCodes"] = new JArray(reservationCodes.ToArray());
			}
			return ToRoom(await CurrentConnection(link).Request("createRoom", request, ct));
		}

		internal async Task<Room> JoinRoom(ClientLink link, bool team, string reservationCode, CancellationToken ct)
		{
			JObject request = RoomRequestFor(link, team);
			request["reservationCode"] = reservationCode;
			request["roomId"] = (team ? link.TeamRoom : link.Room)?.Id;
			return ToRoom(await CurrentConnection(link).Request("joinRoom", request, ct));
		}

		/// <summary>
		/// A request about an existing room; the room in the answer, if any.
		/// </summary>
		internal async Task<Room> RoomRequest(ClientLink link, string action, Room room, JObject request, CancellationToken ct)
		{
			if (room == null)
			{
				throw new ConnectionException($"Cannot {action}: link {link.Id} has no room.");
			}
			request = request ?? new JObject();
			request["roomId"] = room.Id;
			JObject response = await CurrentConnection(link).Request(action, request, ct);
			return response["room"] != null ? ToRoom(response) : null;
		}

		private static JObject RoomRequestFor(ClientLink link, bool team)
		{
			return new JObject
			{
				["serverType"] = link.Settings.ServerType,
				["team"] = team,
				["user"] = link.Settings.RoomUser != null ? JObject.Parse(link.Settings.RoomUser.ToString()) : null
			};
		}

		private Connection CurrentConnection(ClientLink link)
		{
			return RequireConnection(link.Owner?.CurrentClientLink?.Connection);
		}

		private static Connection RequireConnection(Connection connection)
		{
			if (connection == null || !connection.IsConnected)
			{
				throw new ConnectionException("Matchmaking needs an open connection.");
			}
			return connection;
		}

		private static Room ToRoom(JObject response)
		{
			return new Room(response["room"]);
		}
	}
}

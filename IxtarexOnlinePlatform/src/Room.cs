using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A game room: the address of the game server that runs it and the users in it.
    /// </summary>
    public class Room
    {
        /// <summary>
        /// A room as the matchmaker answers it.
        /// </summary>
        public Room(JToken data)
        {
            Data = data;
            Id = (string)data?["id"];
            Name = (string)data?["name"];
            Ip = (string)data?["ip"];
            Port = (int?)data?["port"] ?? 0;
            GameStarted = (bool?)data?["game_started"] ?? false;
            Users = (data?["users"] as JArray)?.Select(u => new RoomUser(u)).ToList() ?? new List<RoomUser>();
        }

        /// <summary>
        /// A room at a known server address (no matchmaker involved).
        /// </summary>
        public Room(string ip, int port, string name, string id, RoomUser user)
        {
            Ip = ip;
            Port = port;
            Name = name;
            Id = id;
            Users = user != null ? new List<RoomUser> { user } : new List<RoomUser>();
        }

        public string Id { get; protected set; }

        public string Name { get; protected set; }

        public string Ip { get; protected set; }

        public int Port { get; protected set; }

        public bool GameStarted { get; set; }

        public List<RoomUser> Users { get; }

        /// <summary>The matchmaker's answer; null for a room made from an address.</summary>
        public JToken Data { get; }

        /// <summary>A room can be joined once it has a server address.</summary>
        public virtual bool IsValid => !string.IsNullOrEmpty(Ip) && Port > 0;

        public override string ToString() => $"{Name} [{Id}] {Ip}:{Port}";
    }

    /// <summary>
    /// A user in a room, sent to the matchmaker as the JSON text of ToString.
    /// </summary>
    public class RoomUser
    {
        public RoomUser(Session session)
        {
            Credential = session?.FedId.IsValid == true ? session.FedId : session?.Credential ?? default(Credential);
            DeviceId = session?.DeviceId;
        }

        public RoomUser(JToken data)
        {
            Credential = (Credential)(string)data?["credential"];
            DeviceId = (string)data?["device_id"];
        }

        public Credential Credential { get; }

        public string DeviceId { get; }

        public override string ToString()
        {
            var json = new JObject { ["credential"] = Credential.ToString() };
            if (DeviceId != null)
            {
                json["device_id"] = DeviceId;
            }
            return json.ToString(Formatting.None);
        }
    }
}

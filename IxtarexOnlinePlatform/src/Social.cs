using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A pending social request: a friend request or a request to join a clan (then Clan is the
    /// clan and Requester the player who asked).
    /// </summary>
    public class SocialRequestObject
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("requester")] public SocialConnection Requester { get; set; }
        [JsonProperty("group")] public Clan Clan { get; set; }
        [JsonProperty("created")] public DateTimeOffset CreationDate { get; set; }
    }

    /// <summary>
    /// A game event (tournament, season...) as the social service describes it; the whole answer
    /// stays in Data.
    /// </summary>
    public class SocialEvent
    {
        public SocialEvent(JToken data)
        {
            Data = data;
            Id = (string)data?["id"];
            Name = (string)data?["name"];
        }

        public string Id { get; }

        public string Name { get; }

        public JToken Data { get; }
    }
}

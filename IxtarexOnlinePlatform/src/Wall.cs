using System;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>Owner kind of a wall: a user's wall or a group's (clan's) wall.</summary>
    public enum WallObjectType
    {
        Users,
        Groups,
    }

    /// <summary>Kind of wall post: written by a player, or posted by the game.</summary>
    public enum WallActivityType
    {
        Post,
        GamePost,
    }

    /// <summary>
    /// One wall post.
    /// </summary>
    public class Wall
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
        [JsonProperty("language")] public string Language { get; set; }
        [JsonProperty("sender")] public ChatUser Sender { get; set; }
        [JsonProperty("activity_type")] public WallActivityType ActivityType { get; set; }
        [JsonProperty("created")] public DateTimeOffset CreationDate { get; set; }
    }
}

using System;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>Why a room stopped listening.</summary>
    public enum ChatRoomState
    {
        Idle,
        Listening,
        DisconnectedIdleRoom,
        DisconnectedReplacedConnection,
    }

    /// <summary>A public channel (per language) or a private room.</summary>
    public enum ChannelType
    {
        Channel,
        Room,
    }

    /// <summary>Reason given when reporting a chat user.</summary>
    public enum ReportType
    {
        Spam,
        Offensive,
        Cheating,
        Other,
    }

    /// <summary>
    /// A chat participant as shown beside messages and wall posts.
    /// </summary>
    public class ChatUser
    {
        [JsonProperty("credential")] public Credential Credential { get; set; }
        [JsonProperty("nickname")] public string Nickname { get; set; }
        [JsonProperty("avatar")] public string AvatarUrl { get; set; }
    }

    /// <summary>
    /// One chat message; messages sort by the time they were sent. Custom "_" fields of the
    /// message land in CustomProperties.
    /// </summary>
    public class ChatMessage : ICustomProperties, IComparable<ChatMessage>
    {
        /// <summary>Custom field holding the text as the sender wrote it (before any filtering).</summary>
        public const string OriginalMessageJsonPropertyName = "_original_message";

        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("text")] public string Text { get; set; }
        [JsonProperty("user")] public ChatUser Sender { get; set; }
        [JsonProperty("date")] public DateTimeOffset DateSent { get; set; }

        /// <summary>Sent before the room's connection started.</summary>
        [JsonIgnore] public bool IsHistorical { get; set; }

        [JsonIgnore] public CustomProperties CustomProperties { get; } = new CustomProperties();

        public int CompareTo(ChatMessage other) => other == null ? 1 : DateSent.CompareTo(other.DateSent);
    }
}

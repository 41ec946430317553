/*
 * Builds the group chat's HTTP requests, all under the "chat" scope. Subscribing goes to the
 * GroupChat service and answers a room's command and listen urls. Every later room request is
 * built from those absolute urls rather than from a service path. That means Subscribe must come
 * first, and the caller has to keep cmd_url and listen_url. Room commands share one POST builder
 * that sets "action". Kick, unkick, mute and unmute further share a moderation builder. Listing
 * rooms and channels and filing reports go straight to the service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the group chat. Subscribing (POST channels/{name} or rooms/{name} with
    /// language, reconnect_key) answers the room's "cmd_url" and "listen_url"; the room's other
    /// requests go to those urls: POST {cmd_url} with "action" send_message, list_users, kick,
    /// unkick, mute, unmute; GET {listen_url} streams one JSON line per event. GET rooms and GET
    /// channels list them; POST reports files a report about a user.
    /// </summary>
    public static class ChatApi
    {
        const string Scope = "chat";

        /// <summary>
        /// Uses the absolute command url as given, with no service. All room commands differ only
        /// in their "action" value and extra parameters.
        /// </summary>
        static FedRequestMessage Command(Session session, string commandUrl, string action)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, commandUrl, Scope);
            request.Parameters["action"] = action;
            return request;
        }

        /// <summary>
        /// Channels and rooms subscribe the same way and differ only in the path prefix.
        /// </summary>
        static FedRequestMessage Subscribe(Session session, string path, string language, string reconnectKey)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.GroupChat, path, Scope);
            request.Parameters["language"] = language;
            request.Parameters["reconnect_key"] = reconnectKey;
            return request;
        }

        /// <summary>
        /// The name is url-encoded so it stays one path segment: "en general" becomes
        /// "channels/en+general".
        /// </summary>
        public static FedRequestMessage SubscribeToChannel(Session session, string channel, string language, string reconnectKey)
            => Subscribe(session, $"channels/{WebUtility.UrlEncode(channel)}", language, reconnectKey);

        public static FedRequestMessage SubscribeToRoom(Session session, string room, string language, string reconnectKey)
            => Subscribe(session, $"rooms/{WebUtility.UrlEncode(room)}", language, reconnectKey);

        public static FedRequestMessage ListRooms(Session session)
            => new FedRequestMessage(session, HttpMethod.Get, OnlineService.GroupChat, "rooms", Scope);

        public static FedRequestMessage ListChannels(Session session)
            => new FedRequestMessage(session, HttpMethod.Get, OnlineService.GroupChat, "channels", Scope);

        /// <summary>
        /// listenUrl is used exactly as the subscribe answer gave it.
        /// </summary>
        public static FedRequestMessage Listen(Session session, string listenUrl)
            => new FedRequestMessage(session, HttpMethod.Get, listenUrl, Scope);

        public static FedRequestMessage SendMessage(Session session, string commandUrl, ChatUser sender, string message, CustomProperties customParams)
        {
            var request = Command(session, commandUrl, "send_message");
            request.Parameters["message"] = message;
            // With a null sender, both nickname and avatar are null.
            request.Parameters["nickname"] = sender?.Nickname;
            request.Parameters["avatar"] = sender?.AvatarUrl;
            // Custom fields are sent as one JSON text only when there are any; null or empty gives
            // null.
            request.Parameters["custom"] = customParams != null && customParams.Count > 0 ? JsonConvert.SerializeObject(customParams) : null;
            return request;
        }

        /// <summary>
        /// offset and limit page through the room's users, for example offset 20 and limit 10 for
        /// the third page of ten.
        /// </summary>
        public static FedRequestMessage ListUsers(Session session, string commandUrl, int offset, int limit)
        {
            var request = Command(session, commandUrl, "list_users");
            request.Parameters["offset"] = offset;
            request.Parameters["limit"] = limit;
            return request;
        }

        /// <summary>
        /// Credential is a struct and cannot be null, but default(Credential) is written as "".
        /// Unkick and unmute pass null reason and duration.
        /// </summary>
        static FedRequestMessage Moderate(Session session, string commandUrl, string action, Credential user, string reason, int? durationInSeconds)
        {
            var request = Command(session, commandUrl, action);
            request.Parameters["credential"] = user.ToString();
            request.Parameters["reason"] = reason;
            // Duration is in seconds; null is passed on as is.
            request.Parameters["duration"] = durationInSeconds;
            return request;
        }

        public static FedRequestMessage KickUser(Session session, string commandUrl, Credential user, string reason, int? durationInSeconds)
            => Moderate(session, commandUrl, "kick", user, reason, durationInSeconds);

        public static FedRequestMessage UnkickUser(Session session, string commandUrl, Credential user)
            => Moderate(session, commandUrl, "unkick", user, null, null);

        public static FedRequestMessage MuteUser(Session session, string commandUrl, Credential user, string reason, int? durationInSeconds)
            => Moderate(session, commandUrl, "mute", user, reason, durationInSeconds);

        public static FedRequestMessage UnmuteUser(Session session, string commandUrl, Credential user)
            => Moderate(session, commandUrl, "unmute", user, null, null);

        /// <summary>
        /// Reports a user, with the room's recent messages as evidence.
        /// </summary>
        public static FedRequestMessage ReportUser(Session session, ChatUser sender, ChatUser reported, string clientId, string language,
            ChannelType channelType, string channelName, ReportType reportType, string description, IEnumerable<ChatMessage> messages)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.GroupChat, "reports", Scope);
            // A null sender or reported user gives a null parameter rather than "".
            request.Parameters["reporter"] = sender?.Credential.ToString();
            request.Parameters["reported"] = reported?.Credential.ToString();
            request.Parameters["client_id"] = clientId;
            request.Parameters["language"] = language;
            // Enum names are lower-cased: Room becomes "room", and ReportType.Offensive becomes
            // "offensive" below.
            request.Parameters["channel_type"] = channelType.ToString().ToLowerInvariant();
            request.Parameters["channel"] = channelName;
            request.Parameters["type"] = reportType.ToString().ToLowerInvariant();
            request.Parameters["description"] = description;
            // Only id, text and sender credential of each message are sent, as one compact JSON
            // array; dates and custom properties are dropped. One message gives
            // [{"id":"m1","text":"hi","credential":"fed_id:42"}]. Null messages give "[]", and a
            // message without sender gets a null credential.
            request.Parameters["messages"] = new JArray((messages ?? Enumerable.Empty<ChatMessage>())
                .Select(m => new JObject { ["id"] = m.Id, ["text"] = m.Text, ["credential"] = m.Sender?.Credential.ToString() })).ToString(Formatting.None);
            return request;
        }
    }
}

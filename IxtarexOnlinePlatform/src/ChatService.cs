using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Http;
using Ixtarex.Logs;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Base for the chat calls. Each call builds a request against the current Session and disposes
    /// it once the response has been read.
    /// </summary>
    public class ChatService : Service
    {
        /// <summary>
        /// Subscribe to a chat channel
        /// </summary>
        /// <param name="channel">Channel to subscribe to</param>
        /// <param name="language">Language to subscribe to</param>
        /// <param name="reconnectKey">Empty string to create a new subscription, or reconnect to an existing subscription</param>
        /// <returns>Chat Room object offering all you need to communicate in the channel</returns>
        public async Task<ChatRoom> SubscribeToChannel(string channel, string language, string reconnectKey = null, CancellationToken ct = default(CancellationToken))
        {
            ChatRoom chatRoom = null;
            using (var request = ChatApi.SubscribeToChannel(Session, channel, language, reconnectKey))
            {
                Newtonsoft.Json.Linq.JObject chatRoomData;
                JsonResponse response;
                // Request and parse failures are caught and logged, and the method returns null,
                // so callers must check for null rather than expect an exception. The request's
                // own cancellation shows up here as a null too.
                try
                {
                    response = await Session.JsonRequest(request, ct);
                    // If the response body is not a JSON object, this cast gives null, and the
                    // ChatRoom is built with null data instead of the method failing.
                    chatRoomData = response.Token as Newtonsoft.Json.Linq.JObject;
                }
                catch (Exception exception)
                {
                    Log.Error($"{nameof(ChatService)}.{nameof(SubscribeToChannel)}(room:{channel}, language:{language}, reconnectKey:{reconnectKey}", $"{nameof(ChatService)}", null, exception);
                    return null;
                }
                // The server date from the response goes to the room along with the channel type
                // and name, so the room knows which channel it belongs to.
                chatRoom = new ChatRoom(Session, response.Date, chatRoomData, ChannelType.Channel, channel, language);
            }
            return chatRoom;
        }

        /// <summary>
        /// Subscribe to a chat room
        /// </summary>
        /// <param name="room">Room to subscribe to</param>
        /// <param name="language">Language to subscribe to</param>
        /// <param name="reconnectKey">Empty string to create a new subscription, or reconnect to an existing subscription</param>
        /// <returns>Chat Room object offering all you need to communicate in the room</returns>
        public async Task<ChatRoom> SubscribeToRoom(string room, string language, string reconnectKey = null, CancellationToken ct = default(CancellationToken))
        {
            ChatRoom chatRoom = null;
            using (var request = ChatApi.SubscribeToRoom(Session, room, language, reconnectKey))
            {
                Newtonsoft.Json.Linq.JObject chatRoomData;
                JsonResponse response;
                // Same rule as SubscribeToChannel: any failure is logged and turned into a null
                // return.
                try
                {
                    response = await Session.JsonRequest(request, ct);
                    chatRoomData = response.Token as Newtonsoft.Json.Linq.JObject;
                }
                catch (Exception exception)
                {
                    Log.Error($"{nameof(ChatService)}.{nameof(SubscribeToRoom)}(room:{room}, language:{language}, reconnectKey:{reconnectKey}", $"{nameof(ChatService)}", null, exception);
                    return null;
                }
                // ChannelType.Room is the only thing that separates this from a channel
                // subscription on the client side.
                chatRoom = new ChatRoom(Session, response.Date, chatRoomData, ChannelType.Room, room, language);
            }
            return chatRoom;
        }

        /// <summary>
        /// List all of my chat rooms
        /// </summary>
        public async Task ListRooms(CancellationToken ct)
        {
            using (var request = ChatApi.ListRooms(Session))
            {
                await Session.JsonRequest(request, ct);
            }
        }

        /// <summary>
        /// List all channels available to me
        /// </summary>
        public async Task ListChannels(CancellationToken ct)
        {
            using (var request = ChatApi.ListChannels(Session))
            {
                await Session.JsonRequest(request, ct);
            }
        }
    }
}

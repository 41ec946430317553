/*
 * Wraps one chat channel that is reached over HTTP. The constructor takes a command URL and a
 * listen URL from the join data. StartListening opens a long-lived response and reads it line by
 * line, and each JSON line either updates the room's info, adds a message, or ends the loop with a
 * disconnect state. The moderation and send methods each build one request from ChatApi and send
 * it through the Session. A room rebuilt after a disconnect can take over the old room's connect
 * time and message history through MergeRoomsFromDisconnection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Collections;
using Ixtarex.Util;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
  public class ChatRoom
  {
    /// <summary>
    /// Key in a message's custom properties that holds its subtype; when the key is absent,
    /// ParseMessageSubType falls back to SubTypeMessage.
    /// </summary>
    public const string SubType = "_sub_type";
    public const string SubTypeMessage = "Message";
    public const string SubTypeNotification = "Notification";

    /// <summary>
    /// Shared across all rooms: each room built by the session constructor gets the next value, so
    /// the first is 1. Rooms made by deserialization keep InstanceId 0.
    /// </summary>
    private static int IdCounter = 0;
    private int InstanceId;

    public const int MaxCharactersInMessage = 256;
    /// <summary>
    /// Upper bound on chatMessages enforced in ParseMessage: adding a 101st message removes one so
    /// 100 remain.
    /// </summary>
    public const int MaxMessages = 100;

    public string LogCategory { get { return string.Format("ChatRoom{0}", this.InstanceId); } }
    /// <summary>
    /// Adds the channel name to the log category when one is set, for example InstanceId 3 and
    /// channel "general" give "ChatRoom3_general".
    /// </summary>
    public string LogChannel
    {
      get
      {
        if(!string.IsNullOrEmpty(this.ChannelName))
        {
          return string.Format("{0}_{1}", this.LogCategory, this.ChannelName);
        }

        return LogCategory;
      }
    }

    [SerializeIgnoreAttribute][CanBeNull] public Session Session { get; private set; } = null;

    [SerializeIgnoreAttribute][JsonProperty(PropertyName = "cmd_url")] [CanBeNull] public string CommandUrl { get; private set; } = null;
    [SerializeIgnoreAttribute][JsonProperty(PropertyName = "listen_url")] [CanBeNull] public string ListenUrl { get; private set; } = null;

    [SerializeIgnoreAttribute][JsonProperty(PropertyName = "send_quota")] public int MaxSendQuotaPerPeriod { get; internal set; } = 0;
    [SerializeIgnoreAttribute][JsonProperty(PropertyName = "quota_period")] public int SendQuotaPeriodInSeconds { get; internal set; } = 0;

    [SerializeIgnoreAttribute][JsonProperty(PropertyName = "reconnect_key")] public string ReconnectKey { get; internal set; } = null;

    [SerializeIgnoreAttribute] public ChannelType ChannelType { get; internal set; }
    /// <summary>
    /// Set from "num_members" when a room_info line is deserialized, then copied onto the live room
    /// by MergeRooms.
    /// </summary>
    [JsonProperty(PropertyName = "num_members")] public int CurrentNumberOfMembers { get; protected set; }
    [JsonProperty(PropertyName = "motd")] public string MessageOfTheDay { get; protected set; }
    public string Language { get; protected set; }
    public string ChannelName { get; protected set; }
    public DateTimeOffset ConnectedAt { get; set; }

    [SerializeIgnoreAttribute] public bool Listening { get; private set; } = false;

    public delegate void ChatMessageReceivedDelegate(ChatRoom sender, ChatMessage message);
    public delegate void ChangedHandler(ChatRoom sender);

    public event ChatMessageReceivedDelegate ChatMessageReceived;
    public event ChangedHandler Changed;

    //-----------------------------------------------------------------------------
    public IEnumerable<ChatMessage> ChatMessages { get { return this.chatMessages.AsEnumerable(); } }
    //-----------------------------------------------------------------------------
    internal ChatRoom() {}
    /// <summary>
    /// Reads only the URLs from data; quota, reconnect key and member count arrive later through
    /// room_info lines.
    /// </summary>
    internal ChatRoom([NotNull] Session session, DateTimeOffset connectedAt, JObject data, ChannelType channelType, string channelName, string language)
    {
      this.InstanceId = ++ChatRoom.IdCounter;

      this.Session = session;
      this.ConnectedAt = connectedAt;
      this.ChannelType = channelType;
      this.ChannelName = channelName;
      this.Language = language;

      if(data.TryGetValue("cmd_url", out JToken token)) { this.CommandUrl = (string)token; }
      // The HTTPS listen URL wins when both keys are present; "listen_url" is only a fallback.
      if(data.TryGetValue("https_listen_url", out token)) { this.ListenUrl = (string)token; }
      else if(data.TryGetValue("listen_url", out token)) { this.ListenUrl = (string)token; }
    }
    //-----------------------------------------------------------------------------
    private CancellationTokenSource listeningCancellationSource = new CancellationTokenSource();
    /// <summary>
    /// Messages are kept in the set's sort order, and the eviction in ParseMessage removes the
    /// first element in that order.
    /// </summary>
    protected Ixtarex.Collections.SortedSet<ChatMessage> chatMessages = new Ixtarex.Collections.SortedSet<ChatMessage>();
    //-----------------------------------------------------------------------------
    public async Task<ChatRoomState> StartListening(CancellationToken ct)
    {
      Log.Info($"{this.LogChannel}.{nameof(StartListening)}", this.LogCategory);

      ChatRoomState state = ChatRoomState.Idle;
      // Links the instance source with the caller's token so that either StopListening or the
      // caller can end the loop.
      using(CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(this.listeningCancellationSource.Token, ct))
      {
        try
        {
          using(HttpResponseMessage response = await this.Listen(cts.Token))
          using(Stream stream = await response.Content.ReadAsStreamAsync(ct))
          using(StreamReader streamReader = new StreamReader(stream))
          {
            this.Listening = true;
            state = ChatRoomState.Listening;
            // Read returns Listening for blank lines, messages and room_info, so the loop ends
            // only on a disconnect line, end of stream, or cancellation.
            while(!cts.IsCancellationRequested && state == ChatRoomState.Listening)
            {
              state = await this.Read(streamReader, cts.Token);
            }
          }
        }
        catch(OperationCanceledException)
        {
          // Cancellation during the loop is reported as Idle; a disconnect state already returned
          // by Read is kept.
          if(state == ChatRoomState.Listening)
          {
            state = ChatRoomState.Idle;
          }
        }
        catch(Exception e)
        {
          Log.Error($"{this.LogChannel}.{nameof(StartListening)}", this.LogCategory, e);
          // Any other failure, such as a failed request or a broken stream, is reported the same
          // way as a server-side replaced connection.
          state = ChatRoomState.DisconnectedReplacedConnection;
        }
        finally
        {
          this.Listening = false;
        }
      }

      return state;
    }
    //-----------------------------------------------------------------------------
    public void StopListening()
    {
      Log.Info($"{this.LogChannel}.{nameof(StopListening)}", this.LogCategory);

      // The field is passed by reference, so it may hold a different source afterwards;
      // StartListening links to whichever source the field holds when it starts.
      MoreAsync.CancelAndRenew(ref this.listeningCancellationSource);
    }
    //-----------------------------------------------------------------------------
    public async Task<bool> SendMessage([NotNull] ChatUser sender, string message, CustomProperties customParams, CancellationToken ct)
    {
      if(customParams == null)
      {
        customParams = new CustomProperties();
      }

      // Messages longer than 256 characters are cut to that length before sending.
      message = StringExtension.Truncate(message, ChatRoom.MaxCharactersInMessage);
      // Stores the truncated text under the original-message key only if the caller has not
      // already set that key.
      customParams.AddIfNotExists(ChatMessage.OriginalMessageJsonPropertyName, message);

      using(FedRequestMessage request = ChatApi.SendMessage(this.Session, this.CommandUrl, sender, message, customParams))
      {
        await this.Session.Federation.SendRequest(request, ct);

        if(ct.IsCancellationRequested)
        {
          // False means cancellation was requested after the request finished; true does not
          // reflect anything read from the response.
          return false;
        }
      }

      return true;
    }
    //-----------------------------------------------------------------------------
    public async Task ReportUser([NotNull] ChatUser sender, [NotNull] ChatUser reported, ReportType reportType, string reportDescription, CancellationToken ct)
    {
      // The report carries the room's current message history in chatMessages along with the
      // channel's language, type and name.
      using(FedRequestMessage request = ChatApi.ReportUser(this.Session, sender, reported, this.Session.Federation.ClientId, this.Language, this.ChannelType, this.ChannelName, reportType, reportDescription, this.chatMessages))
      {
        await this.Session.Federation.SendRequest(request, ct);

        if(ct.IsCancellationRequested)
        {
          return;
        }
      }
    }
    //-----------------------------------------------------------------------------
    public async Task ListUsers(int offset = 0, int limit = 100, CancellationToken ct = default(CancellationToken))
    {
      // Callers must pass a real token; the default value fails this assertion.
      Log.Assert(ct != default(CancellationToken));

      using(FedRequestMessage request = ChatApi.ListUsers(this.Session, this.CommandUrl, offset, limit))
      {
        // Only the Token of the JSON result is read, and it is discarded.
        _ = (await this.Session.JsonRequest(request, ct)).Token;

        if(ct.IsCancellationRequested)
        {
          return;
        }
      }
    }
    //-----------------------------------------------------------------------------
    public async Task KickUser([NotNull] Credential userToKick, string reason, int? durationInSeconds = 86400/*24 hours*/, CancellationToken ct = default(CancellationToken))
    {
      // Same precondition as ListUsers: a default token fails the assertion. A null duration is
      // passed through to ChatApi as is.
      Log.Assert(ct != default(CancellationToken));

      using(FedRequestMessage request = ChatApi.KickUser(this.Session, this.CommandUrl, userToKick, reason, durationInSeconds))
      {
        _ = (await this.Session.JsonRequest(request, ct)).Token;

        if(ct.IsCancellationRequested)
        {
          return;
        }
      }
    }
    //-----------------------------------------------------------------------------
    public async Task UnkickUser([NotNull] Credential userToUnkick, CancellationToken ct)
    {
      using(FedRequestMessage request = ChatApi.UnkickUser(this.Session, this.CommandUrl, userToUnkick))
      {
        _ = (await this.Session.JsonRequest(request, ct)).Token;

        if(ct.IsCancellationRequested)
        {
          return;
        }
      }
    }    
    //-----------------------------------------------------------------------------
    public async Task MuteUser([NotNull] Credential userToMute, string reason, int? durationInSeconds = 86400/*24 hours*/, CancellationToken ct = default(CancellationToken))
    {
      Log.Assert(ct != default(CancellationToken));

      using(FedRequestMessage request = ChatApi.MuteUser(this.Session, this.CommandUrl, userToMute, reason, durationInSeconds))
      {
        _ = (await this.Session.JsonRequest(request, ct)).Token;

        if(ct.IsCancellationRequested)
        {
          return;
        }
      }
    }
    //-----------------------------------------------------------------------------
    public async Task UnmuteUser([NotNull] Credential userToUnmute, CancellationToken ct)
    {
      using(FedRequestMessage request = ChatApi.UnmuteUser(this.Session, this.CommandUrl, userToUnmute))
      {
        _ = (await this.Session.JsonRequest(request, ct)).Token;

        if(ct.IsCancellationRequested)
        {
          return;
        }
      }
    }
    //-----------------------------------------------------------------------------
    public void MergeRoomsFromDisconnection(ChatRoom oldRoom)
    {
      if(oldRoom == null)
      {
        return;
      }

      // Taking the older connect time means that messages replayed after reconnecting are compared
      // with the first connection when IsHistorical is set.
      this.ConnectedAt = oldRoom.ConnectedAt;
      foreach(ChatMessage message in oldRoom.ChatMessages)
      {
        // Adds messages here without the MaxMessages trim; that trim runs only when ParseMessage
        // adds a message.
        this.chatMessages.Add(message);
      }
    }

    //-----------------------------------------------------------------------------
    private async Task<HttpResponseMessage> Listen(CancellationToken ct)
    {
      using(FedRequestMessage request = ChatApi.Listen(this.Session, this.ListenUrl))
      {
        // The listen request stays open for the life of the room, so it must not time out.
        request.Timeout = AsyncTimeout.Infinite;

        // ResponseHeadersRead returns once headers arrive, letting StartListening stream the body
        // instead of waiting for it to end.
        HttpResponseMessage response = await this.Session.Federation.SendRequest(request, HttpCompletionOption.ResponseHeadersRead, ct);

        if(ct.IsCancellationRequested)
        {
          return null;
        }

        return response;
      }
    }

    private async Task<ChatRoomState> Read(StreamReader reader, CancellationToken ct)
    {
      ChatRoomState state = ChatRoomState.Listening;

      try
      {
        // A blank line is skipped and the state stays Listening; the end of the stream is reported
        // as a disconnect.
        string line = await reader.ReadLineAsync(ct);
        if(line == null)
        {
          state = ChatRoomState.DisconnectedReplacedConnection;
        }
        else if(!string.IsNullOrWhiteSpace(line))
        {
          state = this.ParseLine(line, ct);
        }
      }
      catch(OperationCanceledException)
      {
        // A cancelled read ends the loop as Idle rather than throwing into StartListening.
        state = ChatRoomState.Idle;
      }

      return state;
    }
    //-----------------------------------------------------------------------------
    private ChatRoomState ParseLine(string line, CancellationToken ct)
    {
      // Each line is expected to be one JSON object whose "type" field selects the handler;
      // unknown types leave the state at Listening.
      Log.Debug($"{this.LogChannel}.ParseLine(line:{line})", this.LogCategory);

      ChatRoomState state = ChatRoomState.Listening;

      try
      {
        JObject data = JObject.Parse(line);
        string type = (string)data["type"];
        if(type == "room_info")
        {
          this.ParseRoomInfo(data);
        }
        else if(type == "message")
        {
          this.ParseMessage(data);
        }
        else if(type == "disconnect")
        {
          state = this.ParseDisconnect(data, ct);
        }
      }
      catch(JsonReaderException e)
      {
        Log.Error($"{this.LogChannel}.{MoreReflection.GetCaller()}{{line:{line}}}", this.LogCategory, e);
      }

      return state;
    }
    //-----------------------------------------------------------------------------
    private void ParseRoomInfo(JObject roomInfo)
    {
      // Deserializes the line into a temporary ChatRoom that only carries the fields MergeRooms
      // copies.
      ChatRoom room = roomInfo.ToObject<ChatRoom>();
      this.MergeRooms(room);
    }
    //-----------------------------------------------------------------------------
    private void ParseMessage(JObject message)
    {
      ChatMessage chatMessage = message.ToObject<ChatMessage>();
      // A message is treated as a duplicate if its id matches one already held; distinct messages
      // with the same DateSent are all kept.
      if(!this.ChatMessages.Any(x=> x.Id == chatMessage.Id))
      {
        // A message sent before ConnectedAt is marked as history, for example backlog the server
        // replays on connect.
        chatMessage.IsHistorical = chatMessage.DateSent < this.ConnectedAt;

        this.chatMessages.Add(chatMessage);
        if(this.chatMessages.Count > ChatRoom.MaxMessages)
        {
          // The set is over the cap by exactly one here, so a single removal brings it back to
          // 100.
          this.chatMessages.Remove(this.chatMessages.First());
        }

        // extract subtype of message
        this.ParseMessageSubType(chatMessage);

        // send it back to event listeners
        this.ChatMessageReceived?.Invoke(this, chatMessage);
        // Changed fires after ChatMessageReceived, once per new message; duplicates fire neither
        // event.
        this.Changed?.Invoke(this);
      }
    }
    //-----------------------------------------------------------------------------
    private void ParseMessageSubType(ChatMessage chatMessage)
    {
      // Reads the subtype, defaulting to SubTypeMessage when the property is missing.
      string messageSubType = chatMessage.CustomProperties.Get(ChatRoom.SubType, ChatRoom.SubTypeMessage, (RequireClass<string>)null);
      switch(messageSubType)
      {
        case ChatRoom.SubTypeNotification:
          break;
        case ChatRoom.SubTypeMessage:
        default: break;
      }
    }
    //-----------------------------------------------------------------------------
    private ChatRoomState ParseDisconnect(JObject disconnect, CancellationToken ct)
    {
      JToken disconnectReasonToken;
      string disconnectReason = "";
      if(disconnect.TryGetValue("reason", out disconnectReasonToken))
      {
        disconnectReason = (string)disconnectReasonToken;
      }

      Log.Warning($"{this.LogChannel}.{nameof(ParseDisconnect)}{{reason:{disconnectReason}}}", this.LogCategory);
      // Only these two exact reason strings count as an idle disconnect. A missing reason stays ""
      // and, like any other reason, is treated as a replaced connection.
      if(disconnectReason == "Idle channel" ||
         disconnectReason == "Idle room")
      {
        return ChatRoomState.DisconnectedIdleRoom;
      }
      else
      {
        return ChatRoomState.DisconnectedReplacedConnection;
      }
    }
    //-----------------------------------------------------------------------------
    private void MergeRooms([CanBeNull] ChatRoom room)
    {
      if(room == null)
      {
        return;
      }

      // The URLs keep their current values when room_info omits them.
      this.CommandUrl             = room.CommandUrl             ?? this.CommandUrl;
      this.ListenUrl              = room.ListenUrl              ?? this.ListenUrl;
      // These fields are overwritten even when absent from room_info, so a missing key resets them
      // to 0 or null.
      this.CurrentNumberOfMembers = room.CurrentNumberOfMembers;
      this.MaxSendQuotaPerPeriod  = room.MaxSendQuotaPerPeriod;
      this.SendQuotaPeriodInSeconds = room.SendQuotaPeriodInSeconds;
      this.ReconnectKey           = room.ReconnectKey;
      this.MessageOfTheDay        = room.MessageOfTheDay;

      // send it back to event listeners
      this.Changed?.Invoke(this);
    }
    //-----------------------------------------------------------------------------
  }
}

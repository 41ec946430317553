/*
 * Manages a world's client-side network links. It keeps a list of ClientLink objects, picks one as
 * the current link, and drives connecting, room negotiation, handshake, pause, resume and
 * disconnect through them. Each update may start a one-time auto-connect, then updates every link
 * and the shared ENet socket. Connect runs authentication for online modes, then GetRoom chosen by
 * ClientMode, then ConnectToServer, which pauses the previous current link, connects, handshakes,
 * wires events and switches the current link. Network failures pass through ShouldCatchException
 * and are routed by ProcessException to ConnectionFailed, OnlineFailed or world events, so most
 * operations return a ResultWithException instead of throwing.
 */
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Engine;
using Ixtarex.OnlinePlatform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;


namespace Ixtarex.Engine
{
    /// <summary>
    /// The component owns one EnetSocket shared by all links through IEnetSocketOwner. It also
    /// serves as a Connection.IControlMessagePostProcessor, whose hook here does nothing and
    /// completes at once.
    /// </summary>
    [Component("Network/Client", false)]
    public class ClientComponent : Component, IEnetSocketOwner, Connection.IControlMessagePostProcessor
    {
        #region Properties
        /// <summary>
        /// The mode decides how GetRoom obtains a room and whether Connect authenticates first.
        /// CurrentClientMode maps Undefined to Offline, and InitLinkSettings ignores an Undefined
        /// mode taken from the arguments.
        /// </summary>
        public enum ClientMode
        {
            Undefined = 0,
            Offline,
            QuickLaunch,
            Automatch,
            Embedded,
            Remote,
            Alpha,
            BuildMachine,
            Tunneling,
            SSH,
            CreateRoom,
            JoinRoom,
            Reconnect,
        };

        #region enetSocket
        /// <summary>
        /// The setter moves the SocketDisposing subscription from the old socket to the new one, so
        /// a socket that disposes itself clears this property.
        /// </summary>
        private EnetSocket enetSocket;
        [Browsable(false)]
        public EnetSocket EnetSocket { 
            get => enetSocket; 
            set { 
                // Assigning the same instance does nothing, so the handler is never subscribed
                // twice.
                if (enetSocket != value)
                {
                    if (enetSocket != null)
                    {
                        enetSocket.SocketDisposing -= EnetSocket_SocketDisposing;
                    }
                    enetSocket = value;
                    if (enetSocket != null)
                    {
                        enetSocket.SocketDisposing += EnetSocket_SocketDisposing;
                    }
                }
            }
        }

        /// <summary>
        /// Setting null through the property also unsubscribes this handler from the disposing
        /// socket.
        /// </summary>
        private void EnetSocket_SocketDisposing()
        {
            EnetSocket = null;
        }

        /// <summary>
        /// Replaces the property with a new socket and starts it in client mode straight away, so
        /// Links should already be filled.
        /// </summary>
        public void CreateEnetSocket()
        {
            EnetSocket = new EnetSocket();
            StartEnetSocket();
        }

        public void StartEnetSocket()
        {
            // Sizes are taken from Links when the client starts: one peer per link and
            // DefaultChannelCount channels per link. For example, 3 links with DefaultChannelCount
            // 2 give 3 peers and 6 channels. The IsClientStarted guard means a later call does not
            // resize a running socket.
            if (!EnetSocket.IsClientStarted)
            {
                var peerCount = (uint)Links.Count;
                var channelCount = Connection.DefaultChannelCount * (uint)Links.Count;
                EnetSocket.StartClient(peerCount, channelCount);
            }
        }
        
        /// <summary>
        /// Closes, then disposes, then clears the property. Clearing it through the setter detaches
        /// SocketDisposing; a second call finds null and does nothing.
        /// </summary>
        public void DestroyEnetSocket()
        {
            if (EnetSocket != null)
            {
                EnetSocket.Close();
                EnetSocket.Dispose();
                EnetSocket = null;
            }
        }

        #endregion enentSocket

        #region links
        [Category("Links")]
        public List<ClientLink> Links { get; set; } = new List<ClientLink>();

        public int UpdateNetworkDelayDuringLoadingMS { get; set; } = 1000;

        /// <summary>
        /// Changes go through NotifySet. GetCurrentClientLinkAsyncTask listens for a
        /// PropertyChanged named CurrentClientLink to notice when the current link is swapped.
        /// </summary>
        private ClientLink currentClientLink;
        [Category("Links")]
        public ClientLink CurrentClientLink
        {
            get => currentClientLink;
            protected set => NotifySet(ref currentClientLink, value);
        }

        #endregion links
        
        #region connections
        /// <summary>
        /// Both round-trip values read 0 when no current link is selected.
        /// </summary>
        public long RTT => CurrentClientLink?.RTT ?? 0;
        public int ActionPhaseRTT => CurrentClientLink?.ActionPhaseRTT ?? 0;

        [Category("Links")]
        [Browsable(true)]
        public int ActiveConnectionCount
        {
            get
            {
                // Counts connected links across all of Links, not just the current one.
                // ConnectToServer uses the count to detect the first connection, and
                // Link_Disconnected uses it to detect the last disconnection.
                return Links.Count(c => c.IsConnected);
            }
        }

        /// <summary>
        /// Reflects only the current link, unlike ActiveConnectionCount.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return CurrentClientLink.IsConnected;
            }
        }

        #endregion connections

        #region servers

        [Category("Servers")]
        [Choice("Server_Names")]
        public string CurrentServerId
        {
            get
            {
                // Reads as an empty string without a current link. The setter selects the first
                // link with a matching Id, or null when none matches.
                return CurrentClientLink != null ? CurrentClientLink.Id : "";
            }
            set
            {
                CurrentClientLink = Links.FirstOrDefault(x => x.Id == value);
            }
        }

        /// <summary>
        /// PostCreate uses this Id to choose the initial current link.
        /// DetermineCurrentClientLinkConnected falls back to it after a disconnect.
        /// </summary>
        [Category("Servers")]
        [Choice("Server_Names")]
        public string DefaultServerId { get; set; }

        [Category("Servers")]
        [Browsable(true)]
        public bool AutoConnect { get; set; }

        /// <summary>
        /// Set when DoAutoConnect starts and never reset here, so OnUpdate attempts the
        /// auto-connect at most once, even if it fails.
        /// </summary>
        [Browsable(false)]
        public bool AutoConnected { get; set; }

        #endregion servers

        #region authentication
        /// <summary>
        /// Looked up from the world on every access rather than cached.
        /// </summary>
        [Browsable(true)]
        public AuthenticationComponent Authentication => World.GetAuthentication();

        #endregion authentication

        #region events

        public event EventHandler<Connection.DataReceivedEventArgs> DataReceived;
        public event EventHandler<ClientLink> LinkReady;
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler<Exception> ConnectionFailed;
        public event EventHandler<Exception> OnlineFailed;
        public event Action<object, ClientLink> BeginConnectToServer;

        #endregion
        
        #region settings
        /// <summary>
        /// Offline when there is no current link or its mode is Undefined.
        /// </summary>
        public ClientMode CurrentClientMode
        {
            get
            {
                var mode = CurrentClientLink?.Settings.ClientMode ?? ClientMode.Offline;
                return mode != ClientMode.Undefined ? mode : ClientMode.Offline;
            }
        }
        
        /// <summary>
        /// Keys and values are both link Ids and feed the Choice lists of CurrentServerId and
        /// DefaultServerId. Two links with the same Id make Dictionary.Add throw ArgumentException.
        /// </summary>
        [TemplateIgnore(true)]
        public Dictionary<string, string> Server_Names
        {
            get
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                Links.ForEach(x => values.Add(x.Id, x.Id));
                return values;
            }
        }
        #endregion settings

        #endregion

        #region Events

        protected override void OnCreate()
        {
            base.OnCreate();
            // Enabled only when World.IsServer has a value and it is false; an unknown role leaves
            // the component disabled.
            Enabled = World.IsServer.HasValue && !World.IsServer.Value; //starts enabled on client and disabled on server
            // PostCreate must run before InitLinkSettings, because the latter writes into the
            // CurrentClientLink that PostCreate selects.
            PostCreate();
            InitLinkSettings();
            UpdateOnLoad = true;
            // Pings every link when the app regains focus; OnDestroy removes this subscription.
            World.AppFocusGained += OnEnterForeground;
        }

        private void InitLinkSettings()
        {
            // The application arguments override the current link's settings one by one. An
            // Undefined mode, a null IP or a port with no value leaves that setting as it was.
            var args = GameApplication.Instance.Args;

            if (args.ClientMode != ClientMode.Undefined)
            {
                CurrentClientLink.Settings.ClientMode = args.ClientMode;
            }
            if (args.RemoteIp != null)
            {
                CurrentClientLink.Settings.ServerIp = args.RemoteIp;
            }
            if (args.Port.HasValue)
            {
                CurrentClientLink.Settings.ServerPort = args.Port ?? 0;
            }
        }
        
        public void PostCreate()
        {
            // Every configured link gets this component as Owner and saves its settings before the
            // default link is chosen.
            Links.ForEach(x =>
            {
                x.Owner = this;
                x.SaveSettings();
            });
            CurrentClientLink = Links.FirstOrDefault(x => x.Id == DefaultServerId);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            World.AppFocusGained -= OnEnterForeground;
            // Iterates a copy because Disconnect removes ephemeral links from Links.
            foreach (var link in Links.ToArray())
            {
                Disconnect(link);
            }
            DestroyEnetSocket();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enabled)
            {
                // Auto-connect needs four conditions: the world is not loading, AutoConnect is on,
                // no attempt was made yet, and the mode is not Offline.
                if (World.PlayMode != PlayMode.Loading
                    && AutoConnect && !AutoConnected && CurrentClientMode != ClientMode.Offline)
                {
                    // Started without awaiting, so UpdateNetwork still runs this frame while the
                    // connect is pending.
                    _ = MoreAsync.FireAndForgetTask(DoAutoConnect(CancellationToken));
                }
                UpdateNetwork();
            }
        }

        private async Task DoAutoConnect(CancellationToken ct)
        {
            try
            {
                // The flag is set before awaiting, so later frames do not start a second attempt
                // while this one runs.
                AutoConnected = true;
                await Connect(ct);
            }
            catch (Exception e)
            {
                // Connect already turns caught network exceptions into results. Only exceptions it
                // rethrows, including cancellations, reach here and are reported as a connection
                // error on the current link.
                OnConnectionError(CurrentClientLink, e);
            }
        }

        protected void UpdateNetwork()
        {
            // Each link is updated on its own. A caught network exception is reported for that
            // link and the loop goes on; any other exception aborts the loop before the socket
            // update.
            foreach (var link in Links.ToArray())
            {
                try
                {
                    link.Update();
                }
                catch (Exception e)
                {
                    if (ShouldCatchException(e))
                    {
                        ProcessException(link, e);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            // The shared socket is serviced once per update, after all links.
            EnetSocket?.Update();
        }
        
        #region greedy property accesses
        /// <summary>
        /// Overridable; GetRoom calls it only when the link's settings have no RoomUser yet,
        /// building one from the authentication session.
        /// </summary>
        protected virtual RoomUser MakeRoomUser()
        {
            return new RoomUser(Authentication.Session);
        }

        #endregion

        #endregion
        
        #region Public Function

        #region network send

        /// <summary>
        /// Send data to server for CurrentClientLink
        /// </summary>
        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol)
        {
            // Uses whatever link is current at call time; the link overload handles errors.
            return Send(segment, transportProtocol, CurrentClientLink);
        }

        /// <summary>
        /// Send data to server for CurrentClientLink
        /// </summary>
        public int Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol)
        {
            return Send(segments, transportProtocol, CurrentClientLink);
        }

        /// <summary>
        /// send data to the server of the given client link
        /// </summary>
        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol, ClientLink link)
        {
            // Returns the link's own send result. A caught network exception is reported for the
            // link and 0 is returned; other exceptions propagate.
            try
            {
                return link.Send(segment, transportProtocol);
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// send data to the server of the given client link
        /// </summary>
        public int Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol, ClientLink link)
        {
            try
            {
                return link.Send(segments, transportProtocol);
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
            return 0;
        }

        /// <summary>
        /// Send data to the given connection
        /// </summary>
        public int Send(ArraySegment<byte> segment, TransportProtocol transportProtocol, Connection connection)
        {
            // Errors are reported through ProcessException(Connection, ...), which looks up the
            // link that owns this connection and may pass a null link to the handlers.
            try
            {
                return connection.Send(segment, transportProtocol);
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    ProcessException(connection, e);
                }
                else
                {
                    throw;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Send data to the given connection
        /// </summary>
        public int Send(List<ArraySegment<byte>> segments, TransportProtocol transportProtocol, Connection connection)
        {
            try
            {
                return connection.Send(segments, transportProtocol);
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    ProcessException(connection, e);
                }
                else
                {
                    throw;
                }
            }
            return 0;
        }

        /// <summary>
        /// Send data over the given channel
        /// </summary>
        public int Send(ArraySegment<byte> segment, IChannel channel)
        {
            try
            {
                // Errors are attributed to the channel's connection, and then to its link when one
                // matches.
                return channel.Send(segment);
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    ProcessException(channel.Connection, e);
                }
                else
                {
                    throw;
                }
            }
            return 0;
        }

        /// <summary>
        /// Send data over the given channel
        /// </summary>
        public int Send(List<ArraySegment<byte>> segments, IChannel channel)
        {
            try
            {
                return channel.Send(segments);
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    ProcessException(channel.Connection, e);
                }
                else
                {
                    throw;
                }
            }
            return 0;
        }
        #endregion network send

        /// <summary>
        /// In Embedded mode, judged by the world's client current link, every headless world is
        /// removed from the application and disposed first. After that every link is disconnected
        /// and the socket destroyed, so the next connect needs a new socket.
        /// </summary>
        public virtual void DisconnectFromServers()
        {
            if (World.GetClient().CurrentClientLink.Settings.ClientMode == ClientMode.Embedded)
            {
                foreach (var embeddedWorld in GameApplication.Instance.Worlds.Where(X => X.Headless).ToArray())
                {
                    GameApplication.Instance.Worlds.Remove(embeddedWorld);
                    embeddedWorld.Dispose();
                }
            }

            foreach (var link in Links.ToArray())
            {
                Disconnect(link);
            }
            DestroyEnetSocket();
        }

        /// <summary>
        /// Order matters: links and socket are torn down, then authentication, then Connect runs on
        /// whatever CurrentClientLink is after the teardown. That may be the default server link if
        /// an ephemeral current link was removed.
        /// </summary>
        public async Task<ResultWithException> Reconnect(CancellationToken ct)
        {
            DisconnectFromServers();
            Authentication.Disconnect();
            return await Connect(ct);
        }

        /// <summary>
        /// Registers the link without connecting it. In Offline mode the scene template is
        /// reapplied and the world's client is enabled first. A new link is marked Ephemeral so
        /// Disconnect removes it from Links again; a link already present is left unchanged.
        /// </summary>
        public void ConnectLink(ClientLink link)
        {
            if (CurrentClientMode == ClientMode.Offline)
            {
                World.SceneComponents.Template.ApplyTo(World.SceneComponents,
                    ApplyOptions.IgnoreOrphanChildren | ApplyOptions.LoadEntityOnlyChildren);
                World.GetClient().Enabled = true;
            }
            if (!Links.Contains(link))
            {
                Links.Add(link);
                link.Ephemeral = true;
            }
        }

        protected virtual void OnDisconnected()
        {
            Disconnected?.Invoke(this, null);
        }

        protected virtual void OnConnectionError(ClientLink link, Exception e)
        {
            ConnectionFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Forwards with a null link; the event only carries the exception.
        /// </summary>
        protected virtual void OnOnlineError(Exception e)
        {
            OnOnlineError(e, null);
        }
        
        protected virtual void OnOnlineError(Exception e, ClientLink link)
        {
            OnlineFailed?.Invoke(this, e);
        }

        protected virtual void OnConnected()
        {
            Connected?.Invoke(this, null);
        }

        /// <summary>
        /// False when there is no current link or it is not connected, and true at once in Offline
        /// mode. Otherwise it waits until the link's connection delivers any control message
        /// (true), the link raises Disconnected (false), or the token is cancelled.
        /// </summary>
        private async Task<bool> WaitForLifesign(CancellationToken ct)
        {
            // Captured so the handlers detach from the same link even if CurrentClientLink changes
            // while waiting.
            var savedCurrentClientLink = CurrentClientLink;
            if (savedCurrentClientLink == null)
            {
                return false;
            }
            if (savedCurrentClientLink.Settings.ClientMode == ClientMode.Offline)
            {
                return true;
            }
            if (!savedCurrentClientLink.IsConnected)
            {
                return false;
            }
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            var Connection = World.GetClient().CurrentClientLink.Connection;
            
            EventHandler errorFunc = (sender, args) =>
            {
                tcs.TrySetResult(false);
            };
            // Any control message resolves the wait, not only the reply to the lifesign check.
            EventHandler<JObject> lifesignFunc = (sender, reply) =>
            {
               tcs.TrySetResult(true);
            };
            try
            {
                Connection.ControlMessageReceived += lifesignFunc;
                savedCurrentClientLink.Disconnected += errorFunc;
                // The handlers are subscribed before the check is sent, so a fast reply cannot be
                // missed.
                _ = MoreAsync.FireAndForgetTask(checkLifesign(Connection, ct));
                using (var ctctr = ct.Register(() => tcs.TrySetCanceled()))
                {
                    await tcs.Task;
                    // Covers a task that completed with a result just as the token was cancelled;
                    // a cancelled tcs already throws on await.
                    ct.ThrowIfCancellationRequested();
                    return tcs.Task.Result;
                }
            }
            finally
            {
                savedCurrentClientLink.Disconnected -= errorFunc;
                Connection.ControlMessageReceived -= lifesignFunc;
            }
        }

        /// <summary>
        /// Sends a lifesign check and reports a failed result through ProcessException for the link
        /// that owns the connection.
        /// </summary>
        private async Task checkLifesign(Connection connection, CancellationToken ct)
        {
            var result = await connection.CheckLifesign(ct);
            if (!result)
            {
                ProcessException(connection, result.Exception);
            }
        }

        public Task<ClientLink> GetCurrentClientLinkAsync(CancellationToken ct)
        {
           // The work runs through the getCurrentClientLink SharedTask; the comment in
           // GetCurrentClientLinkAsyncTask relies on later callers waiting on that same running
           // task.
           return getCurrentClientLink.RunTask(() => GetCurrentClientLinkAsyncTask(ct));
            
        }
        private SharedTask<ClientLink> getCurrentClientLink = new SharedTask<ClientLink>(false);
        /// <summary>
        /// Returns the current link once a lifesign confirms it. Otherwise it waits for the saved
        /// link's Connected event, which yields that link, or for any change of CurrentClientLink,
        /// which yields null. For example, if link A is down and then raises Connected while still
        /// current, A is returned without a new lifesign. If the current link switches to B, the
        /// null result makes the method run again and check B.
        /// </summary>
        private async Task<ClientLink> GetCurrentClientLinkAsyncTask(CancellationToken ct)
        {
            if (await WaitForLifesign(ct))
            {
                return CurrentClientLink;
            }
            TaskCompletionSource<ClientLink> tcs = new TaskCompletionSource<ClientLink>();
            var savedCurrentClientLink = CurrentClientLink;
            // Any change of CurrentClientLink gives null, so the loop below re-evaluates from the
            // new current link.
            Component.PropertyChangedDelegate linkHandler = (Component obj, string name) =>
            {
                if (name == nameof(CurrentClientLink))
                {
                    tcs.TrySetResult(null);
                }
            };
            EventHandler connectedHandler = (object obj, EventArgs evt) =>
            {
                tcs.TrySetResult(savedCurrentClientLink);
            };
            // With no current link, only a change of CurrentClientLink can end the wait.
            if (savedCurrentClientLink != null)
            {
                savedCurrentClientLink.Connected += connectedHandler;
            }
            PropertyChanged += linkHandler;
            try
            {
                using (var ctctr = ct.Register(() => tcs.TrySetCanceled()))
                {
                    var result = await tcs.Task;
                    ct.ThrowIfCancellationRequested();
                    // Accepts the result only if it is still the current link once the wait ends.
                    if (result != null && result == CurrentClientLink)
                    {
                        return result;
                    }
                    // Runs the check again inside the same shared task, so other callers keep
                    // waiting on it.
                    return await GetCurrentClientLinkAsyncTask(ct);
                }
            }
            finally
            {
                if (savedCurrentClientLink != null)
                {
                    savedCurrentClientLink.Connected -= connectedHandler;
                }
                PropertyChanged -= linkHandler;
            }
        }

        /// <summary>
        /// Links not in Links are ignored. A known link is stopped and loses the three handlers
        /// added by ConnectToServer. Ephemeral links are also removed, and if one was current, the
        /// current link falls back to the default server link, which may be null. Non-ephemeral
        /// links stay in Links for reuse.
        /// </summary>
        public void Disconnect(ClientLink link)
        {
            if (Links.Contains(link))
            {
                link.Stop();
                link.Disconnected -= Link_Disconnected;
                link.DataReceived -= Link_DataReceived;
                link.ConnectionFailed -= Link_ConnectionFailed;
                if (link.Ephemeral && Links.Contains(link))
                {
                    Links.Remove(link);
                    if (CurrentClientLink == link)
                    {
                        CurrentClientLink = DetermineCurrentClientLinkConnected(link, LinkEvent.Disconnected);
                    }
                }
            }
        }
        
        public async Task<ResultWithException> Connect(CancellationToken ct)
        {
            // Connects whatever link is current at call time.
            return await Connect(CurrentClientLink, ct);
        }


        public virtual Task<ResultWithException> CloseConnection(ClientLink link, CancellationToken ct)
        {
            return CloseConnection(link, new JObject(), ct);
        }
        
        /// <summary>
        /// Sends a close request only when a connection exists, then disconnects the link either
        /// way. Returns true on success, or the processed exception for caught network errors.
        /// </summary>
        public virtual async Task<ResultWithException> CloseConnection(ClientLink link, JObject request, CancellationToken ct)
        {
            try
            {
                if (link.Connection != null)
                {
                    await link.Connection.CloseAsync(request, ct);
                }
                Disconnect(link);
                return true;
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    return ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Cancellation is never caught. Only the listed network, request and online exception
        /// kinds are; anything else is rethrown by the callers.
        /// </summary>
        protected bool ShouldCatchException(Exception e)
        {
            return !(e is OperationCanceledException)
                && (e is IControlRequestException
                    || e is RemoteRequestException
                    || e is SocketException
                    || e is IOnlineRequestException
                    || e is IAnubisRequestException
                    || e is ConnectionException);
        }

        protected ResultWithException ProcessException(Connection connection, Exception e)
        {
            // Maps a connection to the first link sharing it; if none matches, the handlers below
            // receive a null link.
            return ProcessException(Links.FirstOrDefault(x => x.Connection == connection), e);
        }

        /// <summary>
        /// The first matching branch wins. Connection-level errors raise ConnectionFailed; an
        /// upgrade requirement raises a world event with the link; a ban raises a world event with
        /// the ban info; online-service errors raise OnlineFailed. Other exceptions raise nothing,
        /// but every exception is returned wrapped as the result.
        /// </summary>
        protected ResultWithException ProcessException(ClientLink link, Exception e)
        {
            if (e is IControlRequestException
                    || e is RemoteRequestException
                    || e is SocketException
                    || e is ConnectionException)
            {
                OnConnectionError(link, e);
            }
            else if (e is UpgradeRequiredException)
            {
                World.RaiseEvent(ClientLink.UpgradeRequired, new ClientLink.EventArgs(link));
            }
            else if (e is UserBannedException)
            {
                World.RaiseEvent(ClientLink.UserBanned, ((UserBannedException)e).BanInfo);
            }
            else if (e is IOnlineRequestException
                  || e is IAnubisRequestException)
            {
                OnOnlineError(e, link);
            }

            return e;
        }

        public virtual Task<ResultWithException> ResumeServer(ClientLink link, CancellationToken ct)
        {
            return ResumeServer(link, new JObject(), ct);
        }

        /// <summary>
        /// Succeeds without doing anything when the link has no connection.
        /// </summary>
        public virtual async Task<ResultWithException> ResumeServer(ClientLink link, JObject request, CancellationToken ct)
        {
            try
            {
                if (link.Connection != null)
                {
                    await link.Connection.Resume(request, ct);
                }
                return true;
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    return ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
        }

        public Task<ResultWithException> PauseServer(ClientLink link, CancellationToken ct)
        {
            return PauseServer(link, new JObject(), ct);
        }

        /// <summary>
        /// Wraps PauseServerInternal with the same error policy as the other requests.
        /// PauseCurrentLink calls the internal method directly and applies its own handling.
        /// </summary>
        public async Task<ResultWithException> PauseServer(ClientLink link, JObject request, CancellationToken ct)
        {
            try
            {
                await PauseServerInternal(link, request, ct);
                return true;
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    return ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
        }

        protected virtual async Task PauseServerInternal(ClientLink link, JObject request, CancellationToken ct)
        {
            if (link.Connection != null)
            {
                await link.Connection.Pause(request, ct);
            }
        }

        #region connect
        /// <summary>
        /// Runs the steps in order: authentication for online modes when an online platform exists,
        /// then GetRoom, then ConnectToServer. A cancellation noticed between steps returns false
        /// instead of throwing. Caught network errors become a failed result; others propagate.
        /// </summary>
        public virtual async Task<ResultWithException> Connect(ClientLink link, CancellationToken ct)
        {
            try
            {
                if (ClientModeExtension.IsOnlineMode(link.Settings.ClientMode) && World.GetOnlinePlatform() != null)
                {
                    var result = await Authentication.Connect(ct);
                    if (ct.IsCancellationRequested)
                    {
                        return false;
                    }
                    // A failed authentication result without an exception is not treated as an
                    // error, and connecting continues.
                    if (!result && result.Exception != null)
                    {
                        throw result.Exception;
                    }
                }

                // GetRoom also stores the room on the link; the assignment repeats it with the
                // returned value.
                link.Room = await GetRoom(link, null, ct);
                if (ct.IsCancellationRequested)
                {
                    return false;
                }

                await ConnectToServer(link, ct);
                if (ct.IsCancellationRequested)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    return ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The matchmaking request goes over the current link's connection, not the given link's,
        /// so a connected current link is required. When the link has a team room, its Id is sent
        /// along.
        /// </summary>
        public virtual async Task Automatch(ClientLink link, CancellationToken ct)
        {
            if (CurrentClientLink.Connection == null)
            {
                throw new ConnectionException($"Cannot get room for client mode {link.Settings.ClientMode} because a valid connection is needed.");
            }

            if (link.TeamRoom != null)
            {
                link.Room  = await World.GetMatchmaking().Automatch(CurrentClientLink.Connection, link.TeamRoom.Id, ct);
            }
            else
            {
                link.Room = await World.GetMatchmaking().Automatch(CurrentClientLink.Connection, ct);
            }
        }

        /// <summary>
        /// Asks the session's matchmaker for a room by the link's server type; the room is stored
        /// only if cancellation was not requested meanwhile.
        /// </summary>
        public virtual async Task QuickLaunch(ClientLink link, CancellationToken ct)
        {
            var room = await Authentication.Session.GetService<MatchmakerService>().QuickLaunch(link.Settings.ServerType, ct);
            ct.ThrowIfCancellationRequested();
            link.Room = room;
        }
        #endregion connect

        #region rooms
        /// <summary>
        /// Creates the room and launches it only when AutoLaunchGame is set. GetRoom's CreateRoom
        /// case launches any room whose game has not started.
        /// </summary>
        public virtual async Task CreateRoom(ClientLink link, CancellationToken ct)
        {
            await link.CreateRoom(ct);
            ct.ThrowIfCancellationRequested();
            if (link.Settings.AutoLaunchGame)
            {
                await link.LaunchGame(ct);
            }
        }

        /// <summary>
        /// Same sequence as the other CreateRoom overload, but forwards reservation codes (null by
        /// default) to the link.
        /// </summary>
        public virtual async Task CreateRoom(CancellationToken ct, ClientLink link, IEnumerable<string> reservationCodes = null)
        {
            await link.CreateRoom(ct, reservationCodes);
            ct.ThrowIfCancellationRequested();
            if (link.Settings.AutoLaunchGame)
            {
                await link.LaunchGame(ct);
            }
        }
        
        public virtual async Task CreateTeamRoom(ClientLink link, CancellationToken ct)
        {
            await link.CreateTeamRoom(ct);
        }

        public virtual async Task CreateTeamRoom(CancellationToken ct, ClientLink link, IEnumerable<string> reservationCodes = null)
        {
            await link.CreateTeamRoom(ct, reservationCodes);
        }

        public virtual async Task JoinRoom(ClientLink link, CancellationToken ct)
        {
            await link.JoinRoom(ct);
        }

        public virtual async Task JoinRoom(CancellationToken ct, ClientLink link, string reservationCode)
        {
            await link.JoinRoom(ct, reservationCode);
        }

        public virtual async Task JoinTeamRoom(ClientLink link, CancellationToken ct)
        {
            await link.JoinTeamRoom(ct);
        }

        public virtual async Task LeaveRoom(ClientLink link, CancellationToken ct)
        {
            await link.LeaveRoom(ct);
        }
        
        public virtual async Task LeaveTeamRoom(ClientLink link, CancellationToken ct)
        {
            await link.LeaveTeamRoom(ct);
        }

        public virtual async Task DeleteRoom(ClientLink link, CancellationToken ct)
        {
            await link.DeleteRoom(ct);
        }

        public virtual async Task DeleteTeamRoom(ClientLink link, CancellationToken ct)
        {
            await link.DeleteTeamRoom(ct);
        }

        /// <summary>
        /// A default token is replaced by the component's CancellationToken. CancellationToken.None
        /// equals default, so it is replaced too; the same applies to each Update overload below.
        /// </summary>
        public virtual async Task UpdateRoom(ClientLink link, Dictionary<string, object> updateRoomInfo = null, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateRoom(updateRoomInfo, ct);
        }

        public virtual async Task UpdateRoom(ClientLink link, JObject updateRoomInfo, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateRoom(updateRoomInfo, ct);
        }

        public virtual async Task UpdateTeamRoom(ClientLink link, Dictionary<string, object> updateRoomInfo = null, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateTeamRoom(updateRoomInfo, ct);
        }

        public virtual async Task UpdateTeamRoom(ClientLink link, JObject updateRoomInfo, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateTeamRoom(updateRoomInfo, ct);
        }

        public virtual async Task UpdateUser(ClientLink link, RoomUser user, CancellationToken ct)
        {
            await link.UpdateUser(user, ct);
        }

        public virtual async Task UpdateUser(ClientLink link, Credential credential, Dictionary<string, object> updateRoomUserInfo = null, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateUser(credential, updateRoomUserInfo, ct);
        }

        public virtual async Task UpdateUser(ClientLink link, Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateUser(credential, updateRoomUserInfo, ct);
        }

        public virtual async Task UpdateTeamRoomUser(ClientLink link, Credential credential, Dictionary<string, object> updateRoomUserInfo = null, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateTeamRoomUser(credential, updateRoomUserInfo, ct);
        }

        public virtual async Task UpdateTeamRoomUser(ClientLink link, Credential credential, JObject updateRoomUserInfo, CancellationToken ct = default(CancellationToken))
        {
            if (ct == default(CancellationToken))
            {
                ct = CancellationToken;
            }
            await link.UpdateTeamRoomUser(credential, updateRoomUserInfo, ct);
        }

        public virtual async Task GetRoomInfo(ClientLink link, CancellationToken ct)
        {
            await link.GetRoomInfo(ct);
        }

        public virtual async Task FindRooms(ClientLink link, CancellationToken ct)
        {
            // Make sure the filter contains at least one filter so that the server does not ignore our filters
            link.Settings.FindRoomFilters["randomPseudoFilter"] =
                new RoomFilter(DateTime.Now.Ticks.ToString(), RoomFilter.OperatorEnum.NotEqual);
            var rooms = await Authentication.Session.GetService<MatchmakerService>().FindRooms(link.Settings.ServerType, link.Settings.FindRoomFilters, link.Settings.FindRoomLimit ,ct);
            ct.ThrowIfCancellationRequested();
            // Results replace AvailableRooms only if cancellation was not requested.
            link.AvailableRooms = rooms;
        }

        /// <summary>
        /// Same as FindRooms but with the team-room filters and limit, storing into
        /// AvailableTeamRooms.
        /// </summary>
        public virtual async Task FindTeamRooms(ClientLink link, CancellationToken ct)
        {
            // Make sure the filter contains at least one filter so that the server does not ignore our filters
            link.Settings.FindTeamRoomFilters["randomPseudoFilter"] =
                new RoomFilter(DateTime.Now.Ticks.ToString(), RoomFilter.OperatorEnum.NotEqual);
            var rooms = await Authentication.Session.GetService<MatchmakerService>().FindRooms(link.Settings.ServerType, link.Settings.FindTeamRoomFilters, link.Settings.FindTeamRoomLimit ,ct);
            ct.ThrowIfCancellationRequested();
            link.AvailableTeamRooms = rooms;
        }

        #endregion rooms

        /// <summary>
        /// Marks the link ready and raises LinkReady. The StateChanged subscription lets
        /// Connection_StateChanged remove the handler that Handshaking added once the connection
        /// closes.
        /// </summary>
        protected virtual void OnLinkConnected(ClientLink link)
        {
            link.IsReady = true;

            LinkReady?.Invoke(this, link);

            if (link.Connection != null)
            {
                link.Connection.StateChanged += Connection_StateChanged;
            }
        }
        
        /// <summary>
        /// Fills the link's Room according to its mode and returns it, creating a RoomUser first if
        /// none is set. CreateRoom, JoinRoom and Automatch reuse an existing room; Reconnect always
        /// joins again; QuickLaunch always requests a new room. Embedded starts a local server
        /// scene at the current level. SSH leaves Room as it is. Undefined, Alpha, BuildMachine and
        /// Tunneling throw a ConnectionException.
        /// </summary>
        public async Task<Room> GetRoom(ClientLink link, int? port, CancellationToken ct)
        {
            Stopwatch sw = Stopwatch.StartNew();
            if (link.Settings.RoomUser == null)
                link.Settings.RoomUser = MakeRoomUser();

            switch (link.Settings.ClientMode)
            {
                case ClientMode.Offline:
                    link.Room = null;
                    break;
                case ClientMode.CreateRoom:
                    {
                        if (link.Room == null)
                        {
                            await CreateRoom(link, ct);
                            ct.ThrowIfCancellationRequested();
                        }
                        if (!link.Room.GameStarted)
                        {
                            await link.LaunchGame(ct);
                            ct.ThrowIfCancellationRequested();
                        }
                        break;
                    }
                case ClientMode.JoinRoom:
                    {
                        if (link.Room == null)
                        {
                            await JoinRoom(link, ct);
                            ct.ThrowIfCancellationRequested();
                        }
                        break;
                    }
                case ClientMode.Reconnect:
                {
                    await JoinRoom(link, ct);
                    ct.ThrowIfCancellationRequested();
                    break;
                }
                case ClientMode.Embedded:
                    {
                        link.Room = new EmbeddedRoom(link);
                        await (link.Room as EmbeddedRoom).StartServerScene(World.CurrentLevelPath, ct);
                        ct.ThrowIfCancellationRequested();
                        break;
                    }
                case ClientMode.QuickLaunch:
                    {
                        await QuickLaunch(link, ct);
                        ct.ThrowIfCancellationRequested();
                        break;
                    }
                case ClientMode.Automatch:
                    {
                        if (link.Room == null)
                        {
                            await Automatch(link, ct);
                            ct.ThrowIfCancellationRequested();
                        }
                        break;
                    }
                case ClientMode.Remote:
                    {
                        // The port argument overrides the settings port for both address and name.
                        // For example, with no port and ServerPort 7777 the room is named
                        // "Remote-7777"; with port 9000 it is "Remote-9000" and uses 9000.
                        link.Room = new Room(link.Settings.ServerIp, port ?? link.Settings.ServerPort, $"{link.Settings.ClientMode}-{port ?? link.Settings.ServerPort}", "", link.Settings.RoomUser);
                        break;
                    }
                case ClientMode.SSH:
                    break;
                default:
                    throw new ConnectionException($"Cannot get room for client mode {link.Settings.ClientMode}");
            }
            return link.Room;
        }

        protected virtual void OnBeginConnectToServer(ClientLink link)
        {
            BeginConnectToServer?.Invoke(this, link);
        }

        /// <summary>
        /// The control-message handler is attached before the handshake starts, so messages during
        /// the handshake are dispatched too.
        /// </summary>
        protected virtual Task Handshaking(ClientLink link, CancellationToken ct)
        {
            link.Connection.ControlMessageReceived += ControlMessageReceived;
            return link.Handshake(ct);
        }

        private void ControlMessageReceived(object sender, JObject message)
        {
            // Parses the "messageType" field case-insensitively and passes "action" as the request
            // name; a missing field or unknown type name throws.
            var messageType = (Connection.MessageType)Enum.Parse(typeof(Connection.MessageType), message["messageType"].ToString(), true);
            ControlMessageReceived(sender, message, messageType, message["action"].ToString());
        }

        /// <summary>
        /// Empty hook for derived clients to react to control messages after the handshake has
        /// subscribed them.
        /// </summary>
        protected virtual void ControlMessageReceived(object sender, JObject message, Connection.MessageType messageType, string requestName)
        {

        }
        
        /// <summary>
        /// On Closed, detaches the handlers that Handshaking and OnLinkConnected attached to this
        /// connection.
        /// </summary>
        private void Connection_StateChanged(object sender, Connection.ConnectionState oldState, Connection.ConnectionState newState)
        {
            var connection = sender as Connection;
            if (newState == Connection.ConnectionState.Closed)
            {
                connection.ControlMessageReceived -= ControlMessageReceived;
                connection.StateChanged -= Connection_StateChanged;
            }
        }

        /// <summary>
        /// Offline links skip the network entirely: the previous link is paused and this one
        /// becomes current. Otherwise it needs a valid room, pauses the previous link except in
        /// Reconnect mode, connects, opens an anonymous session, handshakes, wires events and makes
        /// the link current.
        /// </summary>
        public async Task ConnectToServer(ClientLink link, CancellationToken ct)
        {
            if (link.Settings.ClientMode == ClientMode.Offline)
            {
                await PauseCurrentLink(link, ct);
                CurrentClientLink = link;
                return;
            }

            if (link.Room == null || !link.Room.IsValid)
            {
                throw new ConnectionException($"Failed to obtain a valid room: {link.Room?.ToString() ?? ""}");
            }
            if (link.Settings.ClientMode != ClientMode.Reconnect)
            {
                await PauseCurrentLink(link, ct);
                ct.ThrowIfCancellationRequested();
            }

            OnBeginConnectToServer(link);
            Stopwatch sw = Stopwatch.StartNew();
            await link.ConnectToServer(ct);
            ct.ThrowIfCancellationRequested();

            await Authentication.OpenAnonymousSession(ct);
            ct.ThrowIfCancellationRequested();

            // Removing before adding keeps exactly one subscription when the same link connects
            // again.
            link.ConnectionFailed -= Link_ConnectionFailed;
            link.ConnectionFailed += Link_ConnectionFailed;
            link.Disconnected -= Link_Disconnected;
            link.Disconnected += Link_Disconnected;

            sw = Stopwatch.StartNew();
            await Handshaking(link, ct);
            ct.ThrowIfCancellationRequested();

            // Data is forwarded only once the handshake has finished.
            link.DataReceived -= Link_DataReceived;
            link.DataReceived += Link_DataReceived;
            CurrentClientLink = DetermineCurrentClientLinkConnected(link, LinkEvent.Connected);
            OnLinkConnected(link);
            // Connected fires only for the first connected link. For example, if A is connected
            // and B connects, the count is 2 and no event is raised.
            if (ActiveConnectionCount == 1)
            {
                OnConnected();
            }
        }

        protected enum LinkEvent
        {
            Connected,
            Disconnected,
        };

        /// <summary>
        /// After a connect the new link becomes current. After a disconnect it falls back to the
        /// default server link, which may be the dropped link itself or null.
        /// </summary>
        protected virtual ClientLink DetermineCurrentClientLinkConnected(ClientLink link, LinkEvent linkEvent)
        {
            if (linkEvent == LinkEvent.Connected)
            {
                return link;
            }
            return Links.FirstOrDefault(x => x.Id == DefaultServerId);
        }

        /// <summary>
        /// Pauses the previous current link only when it is connected and differs from the new one.
        /// Caught errors are reported against the new link and swallowed, so connecting continues.
        /// </summary>
        private async Task PauseCurrentLink(ClientLink link, CancellationToken ct)
        {

            try
            {
                if (CurrentClientLink != null && IsConnected && CurrentClientLink != link)
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    await PauseServerInternal(CurrentClientLink, new JObject(), ct);
                }
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The current link is reset only when the dropped link is the current one. Disconnected is
        /// raised only once no link remains connected; for example, if one of two links drops, the
        /// count is 1 and nothing is raised.
        /// </summary>
        protected void Link_Disconnected(object link, EventArgs e)
        {
            // The current link is reset only when the link that dropped is the current one.
            if (CurrentClientLink == link)
            {
                CurrentClientLink = DetermineCurrentClientLinkConnected(link as ClientLink, LinkEvent.Disconnected);
            }
            if (ActiveConnectionCount == 0)
            {
                OnDisconnected();
            }
        }

        protected void Link_DataReceived(object sender, Connection.DataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, e);
        }

        protected void Link_ConnectionFailed(object sender, Exception e)
        {
            // The sender is cast to a link; a sender of another type is reported with a null link.
            OnConnectionError(sender as ClientLink, e);
        }
        #endregion

        #region Pinging
        /// <summary>
        /// Starts one unawaited ping per link, each inside its own context scope, which is disposed
        /// right after the task starts.
        /// </summary>
        protected void OnEnterForeground()
        {
            foreach (var link in Links.ToArray())
            {
                using (var scope = GameApplication.Instance.Context.Scope())
                {
                    _ = MoreAsync.FireAndForgetTask(PingOnce(link, CancellationToken));
                }
            }
        }

        /// <summary>
        /// Links that are null or not connected count as success. A failed ping result goes through
        /// ProcessException, as do caught network exceptions.
        /// </summary>
        protected async Task<ResultWithException> PingOnce(ClientLink link, CancellationToken ct)
        {
            try
            {
                if (link?.Connection != null && link.Connection.IsConnected)
                {
                    var pingresult = await link.Connection.PingOnce(ct);
                    if (!pingresult)
                    {
                        return ProcessException(link, pingresult.Exception);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                if (ShouldCatchException(e))
                {
                    return ProcessException(link, e);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion Pinging


        #region ost
        /// <summary>
        /// Hook for derived clients; this one completes immediately without processing anything.
        /// </summary>
        public virtual Task PostProcessControlMessage(Connection connection, Connection.ControlMessageData request, CancellationToken ct)
        {
            return Task.FromResult(true);
        }
        #endregion ost
    }
}

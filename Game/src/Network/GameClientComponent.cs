/*
 * Extends the base client component with game-specific connection handling. In online mode the
 * update loop lets the base class auto-connect; in offline mode it opens an anonymous session and
 * loads the player profile directly. A connection error raises ConnectionError and disconnects,
 * and this component answers its own event by starting a single reconnection check. That check
 * waits for internet, or for a NoInternetEvent handler, before clearing AutoConnected so the next
 * update retries. The handshake also carries the debug app preferences, Crashlytics is started
 * once, and debug entry points reset the profile or connect and send to a link whose Id is "ss".
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Game.Components.Debug;
using Game.Gameplay;
using Game.Online;
using static Game.Online.RequestResponse;
using Game.Player;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.Math;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Network
{
    [Component("Game/Network/GameClient")]
    public class GameClientComponent : ClientComponent
    {
        /// <summary>
        /// Set by every connection error and cleared only by OnConnectionErrorPromtResponse.
        /// </summary>
        public bool ErrorOccured { get; private set; } = false;
        /// <summary>
        /// Carries the exception behind a connection error to ConnectionError subscribers.
        /// </summary>
        public class ConnectionErrorEventArgs : EventArgs
        {
            public Exception exception;

            public ConnectionErrorEventArgs(Exception e)
            {
                exception = e;
            }
        }
        /// <summary>
        /// Raised from OnConnectionError before the servers are disconnected; OnStart subscribes
        /// this component to it so each error can start a reconnection check.
        /// </summary>
        public event EventHandler<ConnectionErrorEventArgs> ConnectionError;
        /// <summary>
        /// Handlers receive a TaskCompletionSource; ReconnectionTask waits until a handler
        /// completes it before letting auto-connect retry.
        /// </summary>
        public event EventHandler<TaskCompletionSource<bool>> NoInternetEvent;

        /// <summary>
        /// Non-null while a reconnection check is pending, so repeated errors do not start
        /// overlapping checks; OnStop cancels it.
        /// </summary>
        private CancellationTokenSource noInternetTokenSource = null;
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        /// <summary>
        /// Starts a check only when none is pending; the token is linked to the world token, so
        /// world cancellation also ends the check.
        /// </summary>
        private void GameClientComponent_ConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            if (noInternetTokenSource == null)
            {
                noInternetTokenSource = CancellationTokenSource.CreateLinkedTokenSource(World.CancellationToken);
                MoreAsync.FireAndForgetTask(ReconnectionTask(noInternetTokenSource.Token));
            }
        }

        /// <summary>
        /// Decides when auto-connect may retry: setting AutoConnected to false makes the next
        /// OnUpdate attempt a connection again.
        /// </summary>
        async Task ReconnectionTask(CancellationToken ct)
        {
            try
            {
                bool hasInternet = await Connectivity.IsInternetAvailable(2000, ct);
                ct.ThrowIfCancellationRequested();
                if (hasInternet)
                {
                    // With internet available, only offline mode is re-armed at once; in other
                    // modes AutoConnected is left unchanged.
                    if (CurrentClientMode == ClientMode.Offline)
                    {
                        AutoConnected = false;
                    }
                }
                else
                {
                    // Without internet, the retry waits for a NoInternetEvent handler to complete
                    // tcs, or for a fixed 4000 ms delay when nobody subscribes.
                    var tcs = new TaskCompletionSource<bool>();
                    if (NoInternetEvent != null)
                    {
                        NoInternetEvent?.Invoke(this, tcs);
                    }
                    else
                    {
                        await Task.Delay(4000);
                        tcs.TrySetResult(true);
                    }

                    await tcs.Task.WithCancellation(false, ct);
                    AutoConnected = false;
                }
            }
            finally
            {
                // Runs on success, failure or cancellation, so a later error can start a new
                // check.
                noInternetTokenSource = null;
            }
        }
        /// <summary>
        /// Outside standalone play, an auto-connect client that is not yet connected and is online
        /// calls base.OnUpdate and returns early, which skips UpdateNetwork for that frame; in
        /// offline mode it starts InitOfflineMode and then still updates the network.
        /// </summary>
        public override void OnUpdate()
        {
            if (Enabled)
            {
                if (World.PlayMode != PlayMode.Standalone)
                {
                    if (AutoConnect && !AutoConnected)
                    {
                        if (CurrentClientMode != ClientMode.Offline)
                        {
                            base.OnUpdate();// auto-connect will attempt to connect to the game server from update loop
                            return;
                        }
                        else // we're in offline mode
                        {
                            // InitOfflineMode sets AutoConnected before its first await, so it is
                            // launched only once until a reconnection check clears the flag.
                            MoreAsync.FireAndForgetTask(this.InitOfflineMode());
                        }
                    }
                }
                UpdateNetwork();
            }
        }
        /// <summary>
        /// Offline start path: opens an anonymous session and loads the profile through it; any
        /// failure goes to OnConnectionError, which starts the reconnection check.
        /// </summary>
        internal async Task InitOfflineMode()
        {
           

            InitializeCrashlytics();

            AutoConnected = true;
            PlayerProfileManagerComponent profileManager = null;
            profileManager = World.GetProfileManager() as PlayerProfileManagerComponent;
            try
            {
                var result = await Authentication.OpenAnonymousSession(CancellationToken);
                // The result tests as a bool for success; on failure its stored exception is
                // thrown so both kinds of failure reach the same catch.
                if (result)
                    await profileManager.LoadPlayerProfile(Authentication.Session, CancellationToken);
                else
                    throw result.Exception;
            }
            catch (Exception e)
            {
                OnConnectionError(CurrentClientLink, e);
            }
        }

        /// <summary>
        /// Subscribers, including the reconnection handler, are notified first, then the servers
        /// are disconnected, and only then is the error flag set.
        /// </summary>
        protected override void OnConnectionError(ClientLink link, Exception e)
        {
            base.OnConnectionError(link, e);
            ConnectionError?.Invoke(this, new ConnectionErrorEventArgs(e));
            DisconnectFromServers();
            ErrorOccured = true;
        }

        protected void OnConnectionErrorPromtResponse(bool success)
        {
            ErrorOccured = false;
        }

        /// <summary>
        /// The error handler is attached here and removed in OnStop; the profile-loaded handler is
        /// registered only when the world is not a server.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            ConnectionError += GameClientComponent_ConnectionError;
            if (!World.IsServer())
            {
                World.AddHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            ConnectionError -= GameClientComponent_ConnectionError;
            if (!World.IsServer())
            {
                World.RemoveHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
            }
            // Cancels a pending reconnection check; the check's finally block then clears the
            // field.
            noInternetTokenSource?.Cancel();
        }

        /// <summary>
        /// Removes the handshake hook that Handshaking adds, so the closed link's connection no
        /// longer calls OnHandshakePostProcess.
        /// </summary>
        public override Task<ResultWithException> CloseConnection(ClientLink link, CancellationToken ct)
        {
            link.Connection.UnRegisterControlMessagePostProcessorDelegate(Connection.RequestName.HandShake, OnHandshakePostProcess);
            return base.CloseConnection(link, ct);
        }

        protected override async Task Handshaking(ClientLink link, CancellationToken ct)
        {
            // Unregistering first means a repeated handshake on the same connection does not
            // register the hook twice.
            link.Connection.UnRegisterControlMessagePostProcessorDelegate(Connection.RequestName.HandShake, OnHandshakePostProcess);
            link.Connection.RegisterControlMessagePostProcessorDelegate(Connection.RequestName.HandShake, OnHandshakePostProcess);
            // The linked source cancels the handshake when either the caller's token or the
            // connection's own token is cancelled, and it is disposed once the handshake ends.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, link.Connection.CancellationToken))
            {
                await base.Handshaking(link, cts.Token);
            }
        }

        /// <summary>
        /// Adds the debug app preferences, dumped as JSON, to the handshake arguments under "dap";
        /// when ResetProfile is set it is cleared and saved, so the flag is sent only once. Always
        /// returns true.
        /// </summary>
        async Task<bool> OnHandshakePostProcess(Connection connection, JObject args, CancellationToken ct)
        {

            var dap = GameDll.DebugAppPref;
            var jo = dap?.DumpToJObject();
            if (jo != null )
            {
                args.Add("dap", jo);
                if(dap.ResetProfile)
                {
                    dap.ResetProfile = false;
                    AppPreferences.SavePreferences();
                }
            }

            await Task.Yield();

            return true;
        }

        /// <summary>
        /// When the link has a connection and the debug ResetProfile flag is set, clears the flag,
        /// starts a profile reset and saves preferences and local storage; the reset's callback
        /// later kills the process.
        /// </summary>
        protected override void OnLinkConnected(ClientLink link)
        {
            base.OnLinkConnected(link);

            if (link.Connection != null)
            {
                var dap = GameDll.DebugAppPref;
                if (dap != null)
                {
                    if (dap.ResetProfile)
                    {
                        dap.ResetProfile = false;
                        ResetProfile();
                        AppPreferences.SavePreferences();
                        World.GetLocalStorage()?.Save();
                    }

                }
            }
        }

        /// <summary>
        /// Keeps the debug FriendCode equal to the loaded profile's Alias, and saves the
        /// preferences only when the value changed.
        /// </summary>
        void ProfileLoaded(object sender, ProfileComponent.ProfileEventArgs e)
        {
            var dap = GameDll.DebugAppPref;
            if (e.Profile is PlayerProfileComponent profile)
            {
                if (dap.FriendCode != profile.Alias)
                {
                    dap.FriendCode = profile.Alias;
                    AppPreferences.SavePreferences();
                }
            }
        }

        /// <summary>
        /// Any response control message with EnableCrashlytics true starts Crashlytics;
        /// InitializeCrashlytics ignores repeated calls.
        /// </summary>
        protected override void ControlMessageReceived(object sender, JObject message, Connection.MessageType messageType, string requestName)
        {
            base.ControlMessageReceived(sender, message, messageType, requestName);
            if (messageType == Connection.MessageType.Response)
            {
                if (message.SafeGetBool("EnableCrashlytics"))
                    InitializeCrashlytics();
            }
                    
        }
        /// <summary>
        /// Guard so the Crashlytics setup runs at most once per component instance.
        /// </summary>
        bool EnableCrashlytics_state = false;
        private void InitializeCrashlytics()
        {
            if (!EnableCrashlytics_state)
            {
                EnableCrashlytics_state = true;

                Crashlytics.Instance.Start();
                Game.Components.Debug.GlobalOnScreenDisplayComponent.AddBuildInfoToCrashlytics();
                // The client mode and device id are read from the world client reached through the
                // debug component, not from this instance.
                var client = Game.Components.Debug.DebugComponent.GetInstance().World.GetClient();
                var dap = GameDll.DebugAppPref;
                var datacenter = GameApplication.Instance.DataCenter;
                Crashlytics.Instance.SetString($"{client.CurrentClientMode}", "clientmode");
                Crashlytics.Instance.SetString(datacenter, "datacenter");

                // Set AppPref strings for crash debugging
                dap.Silo = datacenter;
                dap.ClientIdVersion = GameApplication.Instance.ClientId;
                dap.Credential = (string)World.GetAuthentication().FedId;
                dap.DeviceId = client.Session()?.DeviceId ?? "";
                AppPreferences.SavePreferences();
            }
        }

        /// <summary>
        /// When RemoteRequest reports ShouldInvoke, the call is forwarded with the credential and
        /// the remote status is returned. Otherwise it runs locally, deleting the game profile
        /// section and then the whole profile from storage.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
        async Task<RequestStatus> ResetProfileRequest(CancellationToken ct, Credential credential, RemoteSource remoteSource = null)
        {
            var remote = RemoteRequest();
            if (remote.ShouldInvoke)
            {
                return (RequestStatus)await remote.InvokeAsync(ct, credential);
            }
            else
            {
                // Uses the caller's session when the request arrived remotely, otherwise the local
                // client's session.
                var storageService = remoteSource?.Session?.GetService<StorageService>() ??
                    World.GetClient().Session().GetService<StorageService>();
                var profile = storageService.GetProfile(credential);
                // Any exception from the deletes is caught, and the local path still returns
                // Success.
                try
                {
                    var gameProfileSection = await profile.GetGameProfile<TemplateProfileSection>(ct);
                    await gameProfileSection.Delete(ct);

                    await storageService.DeleteProfile(ct);
                }
                catch (Exception)
                {
                }
            }
            return RequestStatus.Success;
        }

        /// <summary>
        /// Wraps the request in a RequestResponse: cancellation is reported as a timeout, and other
        /// exceptions propagate to the fire-and-forget wrapper.
        /// </summary>
        async Task ResetProfileTask(CancellationToken ct, Credential credential, Action<RequestResponse> callback)
        {
            var response = new RequestResponse();
            try
            {
                response.Status = await ResetProfileRequest(ct, credential);
            }
            catch (OperationCanceledException)
            {
                response.SetTimeout();
            }
            callback?.Invoke(response);
        }

        /// <summary>
        /// Resets the profile of the FedId held by AuthenticationComponent on the world token, and
        /// kills the current process once a response arrives, whatever its status.
        /// </summary>
        public void ResetProfile(Credential credential, Action<RequestResponse> callback = null)
        {
            MoreAsync.FireAndForgetTask(ResetProfileTask(World.CancellationToken, World.GetGlobalComponent<AuthenticationComponent>().FedId,
                (RequestResponse response) =>
                {
                    Process.GetCurrentProcess().Kill();
                }));
        }

        [Ixtarex.Engine.UI.Diagnostics.Debug("Profile")]
        public static void ResetProfile()
        {
            GameDll.World.GetGlobalComponent<GameClientComponent>()?.ResetProfile(Credential.Me);
        }

        [Debug("AAA")]
        public static void StartSimpleServer()
        {
            var gameClient = GameApplication.Instance.World.GetGlobalComponent<GameClientComponent>();
            gameClient._startSS();
        }

        [Debug("AAA")]
        public static void SendMessageToSS()
        {
            var gameClient = GameApplication.Instance.World.GetGlobalComponent<GameClientComponent>();
            gameClient._SendToSS();
        }

        /// <summary>
        /// Sends a fixed six-byte payload reliably over the "ss" link.
        /// </summary>
        public void _SendToSS()
        {
            var data = new byte[] {4, 5, 6, 7, 8, 9 };

            var segment = new ArraySegment<byte>(data);
            SendToSS(segment, TransportProtocol.Reliable);
        }
        /// <summary>
        /// Returns the value from Send for the link whose Id is "ss", or -1 when no such link
        /// exists.
        /// </summary>
        public int SendToSS(ArraySegment<byte> segment, TransportProtocol transportProtocol)
        {
            var link = Links.Where(x => x.Id == "ss").FirstOrDefault();
            if (link != null)
                return Send(segment, transportProtocol, link);
            else
                return -1;
        }
        /// <summary>
        /// Turns off synchronization upon connection for the "ss" link, then connects it in the
        /// background; the link must exist.
        /// </summary>
        public void _startSS()
        {
            var link= Links.FirstOrDefault(x => x.Id == "ss");
            link.Settings.StartSynchronizationUponConnection = false;
            MoreAsync.FireAndForgetTask(ConnectToSecondaryServer(link, World.CancellationToken));
        }

        /// <summary>
        /// Connection sequence for a secondary link: authenticate, obtain a valid room, connect,
        /// open an anonymous session, hook failure and disconnect events, handshake, hook data
        /// reception, then report the link as connected.
        /// </summary>
        public async Task ConnectToSecondaryServer(ClientLink link , System.Threading.CancellationToken ct)
        {
            var result = await Authentication.Connect(ct);
            // Only a failed result that carries an exception aborts here; a failed result without
            // one continues.
            if (!result && result.Exception != null)
                throw result.Exception;

            ct.ThrowIfCancellationRequested();

            link.Room = await GetRoom(link, null, ct: ct);
            if (link.Room == null || !link.Room.IsValid)
                throw new ConnectionException($"Failed to obtain a valid room: {link.Room}");

            OnBeginConnectToServer(link);

            var linkConnectStopwatch = Stopwatch.StartNew();
            await link.ConnectToServer(ct);
            ct.ThrowIfCancellationRequested();

            linkConnectStopwatch = null;

            result = await Authentication.OpenAnonymousSession(ct);
            ct.ThrowIfCancellationRequested();

            // Each handler is removed before it is added, so connecting the same link again does
            // not subscribe it twice.
            link.ConnectionFailed -= Link_ConnectionFailed;
            link.ConnectionFailed += Link_ConnectionFailed;
            link.Disconnected -= Link_Disconnected;
            link.Disconnected += Link_Disconnected;

            var handShakingStopwatch = Stopwatch.StartNew();

            await Handshaking(link, ct);
            ct.ThrowIfCancellationRequested();

            handShakingStopwatch = null;

            link.DataReceived -= Link_DataReceived;
            link.DataReceived += Link_DataReceived;
            OnLinkConnected(link);
        }
    }
}

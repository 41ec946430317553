using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ixtarex.Logs;
using Ixtarex.Util;
using System.Net.Security;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Entry point to use the new online platform services. Contains FED specific request methods
    /// </summary>
    public class Federation : IDisposable, IResponseInspector
    {
        /// <summary>
        /// Setting the global default means every JsonConvert call in the process that does not
        /// pass its own settings uses the federation converters, not only calls made by this class.
        /// </summary>
        static Federation()
        {
            // Newtonsoft calls this delegate each time it needs default settings, so the getter
            // below returns one shared instance rather than building new settings per call.
            JsonConvert.DefaultSettings = GetFederationJsonSerializerSettings;
        }

        // \cond EXCLUDE_FOR_OLD_DOXY

        /// <summary>
        /// experimental feature 
        /// </summary>
        static public bool AcceptAllCertificatesPlease(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => true;

        /// \endcond

        #region Fields

        string datacenterName;
        int requestRetryCount;
        /// <summary>
        /// Occurs when the configuration was received from the backend. 
        /// </summary>
        public event Action<object, Configuration> ConfigurationReceived;

        /// <summary>
        /// Called when the configuration was received from the backend. 
        /// </summary>
        /// <param name="configuration">The received configuration.</param>
        protected virtual void OnConfigurationReceived(Configuration configuration)
            => ConfigurationReceived?.Invoke(this, configuration);

        /// <summary>
        /// Occurs when the datacenters list is received 
        /// </summary>
        public event Action<object, Datacenters> DatacentersReceived;

        /// <summary>
        /// Called when the list of datacenters is received from the backend. 
        /// </summary>
        /// <param name="datacenters">The received datacenters.</param>
        protected virtual void OnDatacentersReceived(Datacenters datacenters) =>
            DatacentersReceived?.Invoke(this, datacenters);

        /// <summary>
        /// Occurs when the default datacenter for the game changes 
        /// </summary>
        public event Action<object, string> DatacenterChanged;

        /// <summary>
        /// Called when the datacenter has changed.
        /// </summary>
        /// <param name="newDatacenterName">The new datacenter name.</param>
        protected virtual void OnDatacenterChanged(string newDatacenterName) =>
            DatacenterChanged?.Invoke(this, newDatacenterName);


        /// <summary>
        /// Keyed by service; each entry shares one in-flight or completed lookup so concurrent
        /// LocateService calls for the same service resolve the url only once.
        /// </summary>
        ConcurrentDictionary<string, SharedTask<string>> ServicesCache { get; set; } = new ConcurrentDictionary<string, SharedTask<string>>();
        /// <summary>
        /// The bool value is never read; the dictionary is used as a concurrent set of requests in
        /// flight, and a request object added twice counts once.
        /// </summary>
        ConcurrentDictionary<FedRequestMessage, bool> PendingRequest { get; set; } = new ConcurrentDictionary<FedRequestMessage, bool>();

        /// <summary>
        /// One shared config load: concurrent GetConfig callers await the same task instead of each
        /// sending a config request.
        /// </summary>
        readonly SharedTask<Configuration> loadConfig = new SharedTask<Configuration>(true);

        readonly ConcurrentDictionary<Type, Service> services = new ConcurrentDictionary<Type, Service>();

        /// <summary>
        /// Retrieve a service instance.
        /// </summary>
        /// <typeparam name="T">The type of Service to instantiate.</typeparam>
        /// <returns>The service instance.</returns>
        public T GetService<T>() where T : Service
        {
            // The check and the assignment are separate steps, so two threads asking for a new
            // type at the same moment can each create an instance; the last one written is the one
            // kept.
            if (!services.ContainsKey(typeof(T)))
            {
                // The service type must have a constructor that SuperActivator can call with this
                // Federation as its argument; if the result is not a Service, null is stored.
                services[typeof(T)] = SuperActivator.CreateInstance(typeof(T), this) as Service;
            }
            return services[typeof(T)] as T;
        }

        RequestHandler requestHandler;

        /// <summary>
        /// This indicates if the default datacenter should be the one by default <see cref="LoadDataCenter(CancellationToken)" />.  The default datacenter will be set as the current datacenter.
        /// </summary>
        public bool UseDefaultDatacenter { get; set; } = true;

        /// <summary>
        /// Replaced by CancellAllRequests, so code that needs the current token must read this
        /// field at the time of use rather than keep an earlier token.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        #endregion

        #region Properties

        /// <summary>
        /// E-Commerce client ID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the name of the datacenter.
        /// </summary>
        /// <value>
        /// The name of the datacenter.
        /// </value>
        public string DatacenterName
        {
            get
            {
                return datacenterName;
            }
            private set
            {
                // Setting the same name again does not log or raise DatacenterChanged.
                if (datacenterName != value)
                {
                    datacenterName = value;
                    Log.Info($"Setting datacenter to :{datacenterName}");
                    // Raised on the thread doing the set, including from LoadConfig during a
                    // config load and from the constructor, where no handler can be attached yet.
                    OnDatacenterChanged(datacenterName);
                }
            }
        }

        /// <summary>
        /// Default timeout for each request in milli second
        /// <para>Default : 300000</para>
        /// </summary>
        public int DefaultTimeoutMS { get; set; }

        /// <summary>
        /// Returned as-is as the EnvironmentSwitcher service url by LocateServiceTask, with no
        /// FormatUri applied.
        /// </summary>
        public string EnvironmentSwitcher { get; set; }

        /// <summary>
        /// Default protocol to use when requesting the microservices url
        /// The Service Url might need to be 'altered' by forcing it to use https using this field. 
        /// The protocol is only changed if the port is 80, 443 or not specified. 
        /// For example, "http://foo.example:8080" will not be altered. 
        /// \ref Unspecified is the default value. It will keep the protocol returned by the service.
        /// </summary>
        public Protocol DefaultProtocol { get; set; }

        /// <summary>
        /// Number of times to retry a request after receiving an error code
        /// </summary>
        public int RequestRetryCount { get => requestRetryCount; set => requestRetryCount = value; }

        /// <summary>
        /// Occurs when a pending request was added to the ConcurrentDictionary PendingRequest
        /// </summary>
        public event EventHandler<FedRequestMessage> RequestStarted;

        /// <summary>
        /// Occurs when a pending request was removed to the ConcurrentDictionary PendingRequest.
        /// This will even fire on Timeout and Cancel
        /// </summary>
        public event EventHandler<FedRequestMessage> RequestEnded;

        /// <summary>
        /// Gets the number of pending request in the ConcurrentDictionary PendingRequest
        /// </summary>
        public int PendingRequestCount => PendingRequest.Count;

        #endregion

        #region Methods

        /// <summary>
        /// Count pending request only for the given session
        /// </summary>
        /// <remarks>this method is slow because it iterate through the whole data structure</remarks>
        /// <param name="session"></param>
        /// <returns></returns>
        public int PendingRequestCountForSession(Session session)
        {
            // Counts by reference equality of the session, so a null session counts the requests
            // that were sent without one.
            return PendingRequest.Count(request => request.Key.Session == session);
        }

        /// <summary>
        /// Cancells pending requests.
        /// </summary>
        public void CancellAllRequests()
        {
            Log.Debug("CancellAllRequests", null);
            // Cancels the current source and puts a new one in its place, so requests started
            // afterwards are not affected by the earlier cancel.
            MoreAsync.CancelAndRenew(ref cancellationTokenSource);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Federation"/> class.
        /// </summary>
        /// <param name="clientId">the client id.</param>
        /// <param name="environmentSwitcher">the environment switcher.</param>
        /// <param name="datacenter">Using a specified datacenter. If this parameter is null, the first prefered datacenter will be used. </param>
        /// <param name="defaultTimeoutMS">The default time in milli seconds before timing out.</param>
        /// <param name="defaultRequestRetryCount">The default request retry count.</param>
        /// <param name="defaultProtocol">The default protocol.</param>
        /// <exception cref="System.ArgumentNullException">
        /// clientId
        /// or
        /// environmentSwitcher
        /// </exception>
        public Federation(string clientId, string environmentSwitcher, string datacenter = null, int defaultTimeoutMS = 300000, int defaultRequestRetryCount = 3, Protocol defaultProtocol = Protocol.Unspecified)
        {
            // Empty strings are rejected as well as null, even though the exception type says
            // null.
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }
            if (string.IsNullOrEmpty(environmentSwitcher))
            {
                throw new ArgumentNullException(nameof(environmentSwitcher));
            }
            ClientId = clientId;
            // A null or blank datacenter leaves the name to be found by LoadDataCenter on the
            // first config load.
            DatacenterName = datacenter;
            RequestRetryCount = defaultRequestRetryCount;
            DefaultTimeoutMS = defaultTimeoutMS;
            EnvironmentSwitcher = environmentSwitcher;
            DefaultProtocol = defaultProtocol;
            // Must come last: the request handler is built with this instance as its response
            // inspector.
            CreateRequestHandler();
        }

        /// <summary>
        /// Dispose the cancellation token source.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Disposing federation", null);

            if (cancellationTokenSource != null)
            {
                MoreAsync.CancelAndDispose(ref cancellationTokenSource);
            }

            // The handler is disposed unconditionally, so Dispose must not be called on an
            // instance whose constructor threw before CreateRequestHandler ran.
            requestHandler.Dispose();
        }

        #region Requests

        #region Session

        static FederationJsonSerializerSettings federationJsonSerializerSettings;
        /// <summary>
        /// This internal function is used by Newtonsoft to get a Jsonserializer. We are using our custom deserializer. 
        /// </summary>
        /// <returns></returns>
        static FederationJsonSerializerSettings GetFederationJsonSerializerSettings()
        {
            // The check is not locked; two threads racing here can each build settings, and either
            // one may be returned, which is harmless because both are configured the same way.
            if (federationJsonSerializerSettings == null)
            {
                federationJsonSerializerSettings = new FederationJsonSerializerSettings();
            }

            return federationJsonSerializerSettings;
        }

        /// <summary>
        /// Opens a user session on the service. 
        /// </summary>
        /// <param name="credential">The session credential (<b>Username</b> or <b>Email</b> or <b>UID</b> or <b>Device ID</b></param>
        /// <param name="password">The session password.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="deviceArgs">Obtains properties about the device for user session validation.</param>
        /// <param name="initialScopes">List of scopes to request upon session validation.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns> A task that represent the creation of a session</returns>
        public Task<Session> OpenSession(
             Credential credential,
             string password,
             string deviceId,
             IReadOnlyDictionary<string, object> deviceArgs = null,
             List<string> initialScopes = null,
             CancellationToken ct = default(CancellationToken))
        {
            return Session.GetSession(this, credential, password, deviceId, deviceArgs, initialScopes, ct);
        }

        /// <summary>
        /// Open a session for user.
        /// </summary>
        /// <param name="credential">The developer credential (<b>Username</b> or <b>Email</b> or <b>UID</b> or <b>Device ID</b></param>
        /// <param name="password">The developer password.</param>
        /// <param name="forUserCredential">The user credential (<b>Username</b> or <b>Email</b> or <b>UID</b> or <b>Device ID</b></param>
        /// <param name="deviceId"> The device identifier.</param>
        /// <param name="deviceArgs">Obtains properties about the device for user session validation.</param>
        /// <param name="initialScopes">List of scopes to request upon session validation.</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns> A task that represent the creation of a session</returns>
        public Task<SessionForUser> OpenSessionForUser(
            Credential credential, 
            string password,
            Credential forUserCredential,
            string deviceId = null,
            IReadOnlyDictionary<string, object> deviceArgs = null,
            List<string> initialScopes = null,
            CancellationToken ct = default(CancellationToken))
        {
            return SessionForUser.GetSessionForUser(this, credential, password, forUserCredential, deviceId, deviceArgs, initialScopes, ct);
        }

        #endregion

        #region Request

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <param name="requestMessage">The request message.</param>
        /// <param name="ct">The ct.</param>
        /// <param name="file">Automatic<see cref="CallerFilePathAttribute"/></param>
        /// <param name="member">Automatic<see cref="CallerMemberNameAttribute"/></param>
        /// <param name="line">Automatic<see cref="CallerLineNumberAttribute"/></param>
        /// <returns>A task that represents the sending of a request.</returns>
        /// <exception cref="ArgumentNullException">
        /// requestMessage
        /// or
        /// client
        /// </exception>
        public async Task<HttpResponseMessage> SendRequest(FedRequestMessage requestMessage, CancellationToken ct,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
            => await SendRequest(requestMessage, HttpCompletionOption.ResponseContentRead, ct, file, member, line);

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <param name="requestMessage">The request message.</param>
        /// <param name="option">The completion option when sending the request.</param>
        /// <param name="ct">The cancellation token</param>
        /// <param name="file">Automatic<see cref="CallerFilePathAttribute"/></param>
        /// <param name="member">Automatic<see cref="CallerMemberNameAttribute"/></param>
        /// <param name="line">Automatic<see cref="CallerLineNumberAttribute"/></param>
        /// <returns>A task that represents the sending of a request.</returns>
        public async Task<HttpResponseMessage> SendRequest(FedRequestMessage requestMessage, HttpCompletionOption option, CancellationToken ct,
            [CallerFilePath]string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            try
            {
                // The linked source makes the request stop when either the caller token or the
                // session token is cancelled; it is disposed at the end of the send.
                using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(requestMessage.Session?.CancellationToken ?? CancellationToken.None, ct))
                {
                    Log.Info($"[{requestMessage?.Session?.Credential}] Send http request: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters { requestMessage?.Parameters?.ToString()}\n", file: file, member: member, line: line);

                    // Must run inside the try so that the finally always pairs it with
                    // OnRequestEnded, including on cancel or failure.
                    OnRequestStarted(requestMessage);

                    // Send Request
                    HttpResponseMessage response;
                    try
                    {
                        response = await requestHandler.SendAsync(requestMessage, option, cts.Token);
                    }
                    catch (OnlineRequestFailedException ex)
                    {
                        Log.Error($"[{requestMessage?.Session?.Credential}] SendRequest failed: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters { requestMessage?.Parameters?.ToString()}", exception: ex, file: file, member: member, line: line);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Upgrade errors are rethrown unchanged so callers can tell them apart
                        // from ordinary request failures.
                        if(ex is UpgradeRequiredException || ex is UpgradeRequiredException)
                            throw;

                        if (ex is OperationCanceledException)
                        {
                            Log.Error($"[{requestMessage?.Session?.Credential}] SendRequest cancelled: [{requestMessage?.Service}]/{requestMessage?.Path}", file: file, member: member, line: line);

                            // Cancellation by the caller is passed on as cancellation; any other
                            // cancel, from the session token or an internal timeout, is reported
                            // as OnlineRequestTimeout.
                            if (ct.IsCancellationRequested)
                                throw;

                            throw new OnlineRequestTimeout($"[{requestMessage?.Session?.Credential}] SendRequest cancelled: [{requestMessage?.Service}]/{requestMessage?.Path}", null, requestMessage, ex);
                        }

                        Log.Error($"[{requestMessage?.Session?.Credential}] SendRequest failed: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters { requestMessage?.Parameters?.ToString()}", exception: ex, file: file, member: member, line: line);
                        throw new OnlineRequestFailedException($"[{requestMessage?.Session?.Credential}] SendRequest failed: [{requestMessage?.Service}]/{requestMessage?.Path} with parameters { requestMessage?.Parameters?.ToString()}", null, requestMessage, ex);
                    }

                    // A cancel that lands after the response arrives still fails the call, so the
                    // caller never gets a response for a request it cancelled.
                    cts.Token.ThrowIfCancellationRequested(requestMessage);

                    Log.Info($"[{requestMessage.Session?.Credential}] Receive http response: {response}", file: file, member: member, line: line);
                    // Turns a non-success status into an exception after the inspector has
                    // finished its retries.
                    response.EnsureSuccessStatusCode(requestMessage, file: file, member: member, line: line);

                    return response;
                }
            }
            finally
            {
                // Runs even if the request failed or was cancelled, keeping the pending count
                // correct.
                OnRequestEnded(requestMessage);
            }

        }


        /// <summary>
        /// Called when a pending request was added to the ConcurrentDictionary.
        /// </summary>
        /// <param name="request">The request that was added to the ConcurrentDictionary.</param>
        protected void OnRequestStarted(FedRequestMessage request)
        {
            PendingRequest.TryAdd(request, true);
            RequestStarted?.Invoke(this, request);
        }

        /// <summary>
        /// Called when a pending request was removed from the ConcurrentDictionary.
        /// </summary>
        /// <param name="request">The request that was removed from the ConcurrentDictionary.</param>
        protected void OnRequestEnded(FedRequestMessage request)
        {
            PendingRequest.TryRemove(request, out bool _);
            RequestEnded?.Invoke(this, request);
        }


        #endregion

        #region Config

        /// <summary>
        /// Drops a cached service url. it will need to be rediscovered with <see cref="LocateService(OnlineService, Protocol, CancellationToken)"/>
        /// </summary>
        /// <param name="service">The service to target.</param>
        internal void DropCachedService(OnlineService service)
        {
            // A default service value is never cached, so there is nothing to drop.
            if (service == default(OnlineService))
                return;

            // The next LocateService for this service starts a fresh lookup instead of reusing a
            // cached url or a failed task.
            ServicesCache.TryRemove(service, out SharedTask<string> val);
        }

        /// <summary>
        /// Gets the e-Commerce/e-Commerce status from the configuration file loaded by datacenter name and client_id
        /// </summary>
        /// <param name="ct">The ct.</param>
        /// <returns></returns>
        public async Task<Configuration.ConfigStatus> GetEveStatus(CancellationToken ct)
        {
            var config = await GetConfig(ct);

            return config.Status;
        }

        /// <summary>
        /// Gets or loads the configuration file by datacenter name and client_id.
        /// </summary>
        /// <returns>A task that the configuration is loaded or retrieved.</returns>
        /// <exception cref="OnlineRequestFailedException">Thrown when the datacenter doesn't exist or the configuration file wasn't found.</exception>
        public async Task<Configuration> GetConfig(CancellationToken ct)
        {
            using (var cancellationToken = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Bounds the whole config load, including the datacenter lookup, to
                // DefaultTimeoutMS, so a stuck load fails instead of hanging.
                cancellationToken.CancelAfter(new AsyncTimeout(DefaultTimeoutMS));
                // it's theorically not necessary to call WithCancellation() on RunTask, 
                // but we use it in case the task is a cached one.
                 return await loadConfig
                     .RunTask(() => LoadConfig(cancellationToken.Token))
                     .WithCancellation(linkWithTaskTimeout: true, ct: cancellationToken.Token);
            }
        }

        /// <summary>
        /// Waits until a valid config is available
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<Configuration> WaitForConfig(CancellationToken ct)
        {
            // early return when config is successfully loaded, but no await overhead is caused when config is not loaded yet
            try
            {
                // If a config is already available it is returned at once; any failure here falls
                // through to waiting for the next ConfigurationReceived.
                return await GetConfig(ct);
            }
            catch { /* ignore erros if: 1) toek cancelled args, 2) configload error etc */ }

            var tcs = new TaskCompletionSource<Configuration>();

            Action<object, Configuration> handler =  (sender, congiration) => tcs.TrySetResult(congiration);

            // Cancelling ct ends the wait; without it the call would wait until some later load
            // succeeds.
            using (ct.Register(()=>tcs.TrySetCanceled()))
            {
                try
                {
                    // A config received between the failed GetConfig above and this subscription
                    // is missed, so the wait lasts until the next load after it.
                    ConfigurationReceived += handler;
                    return await tcs.Task;
                }
                finally
                {
                    ConfigurationReceived -= handler;
                }
            }
        }

        /// <summary>
        /// Loads the configuration file by datacenter name and client_id.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <remarks>
        /// internal to allow testing
        /// </remarks>
        /// <returns>A task that the configuration is loaded or retrieved.</returns>
        /// <exception cref="OnlineRequestFailedException">Thrown when the datacenter doesn't exist or the configuration file wasn't found.</exception>
        internal async Task<Configuration> LoadConfig(CancellationToken ct)
        {
            try
            {
                // The datacenter must be known first because it is part of the config request
                // path.
                await LoadDataCenter(ct);
                ct.ThrowIfCancellationRequested();

                Log.Debug($"LoadConfig for {ClientId} on {DatacenterName}");

                string requestPath = $"config/{ClientId}/datacenters/{DatacenterName}/urls";
                using (var configRequest = new FedRequestMessage(OnlineService.EnvironmentSwitcher, requestPath, DatacenterName, ClientId))
                {
                    try
                    {
                        var response = await SendRequest(configRequest, ct);
                        ct.ThrowIfCancellationRequested();

                        var strResponse = await response.Content.ReadAsStringAsync();
                        ct.ThrowIfCancellationRequested();
                        Log.Debug($"Received config: {strResponse}");

                        // ConfigurationReceived is raised before the value is returned, so waiting
                        // WaitForConfig callers complete at the same time as the loader.
                        Configuration config = new Configuration(strResponse);
                        OnConfigurationReceived(config);
                        return config;
                    }
                    catch (OnlineRequestFailedException e)
                    {
                        Log.ErrorWhen(e.Response?.StatusCode == HttpStatusCode.NotFound, $"Configuration not found for client id {ClientId} on datacenter {DatacenterName}. Check the datacenter name and try again.");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorWhen(e is IOnlineRequestException, $"Failed to load configuration for client id {ClientId} on datacenter {DatacenterName}.. Check the datacenter name and try again.");
                throw;
            }
        }

        #endregion

        #region DataCenter

        /// <summary>
        /// Gets the list of datacenters for the specified client_id.
        /// </summary>
        /// <param name="clientId">The client_id.</param>
        /// <param name="country">The country ISO code</param>
        /// <param name="overrideIpGeolocalisation">The override ip geolocalisation.</param>
        /// <param name="ct">The cancelation token</param>
        /// <returns>A task to get the list of datacenters.</returns>
        /// <exception cref="OnlineRequestFailedException">Thrown when the datacenter doesn't exist.</exception>
        public async Task<Datacenters> ListDatacenters(string clientId, string country = null, string overrideIpGeolocalisation = null, CancellationToken ct = default(CancellationToken))
        {
            string requestPath = $"config/{clientId}/datacenters";
            using (var datacenterRequest = new FedRequestMessage(OnlineService.EnvironmentSwitcher, requestPath, DatacenterName, ClientId))
            {
                // TryAdd with a null value still adds the key; how null parameters are sent is up
                // to FedRequestMessage.
                datacenterRequest.Parameters.TryAdd("country", country);
                datacenterRequest.Parameters.TryAdd("override_ip_geolocalisation", overrideIpGeolocalisation);
                HttpResponseMessage response;
                try
                {
                    response = await SendRequest(datacenterRequest, ct);
                }
                catch (OnlineRequestFailedException e)
                {
                    Log.ErrorWhen(e.Response?.StatusCode == HttpStatusCode.Forbidden, $"Datacenter not found for client id {ClientId}. Check your client id and try again.");
                    throw;
                }
                var strResponse = await response.Content.ReadAsStringAsync();
                // A cancel that lands while the body is being read still fails the call instead of
                // returning datacenters.
                ct.ThrowIfCancellationRequested(datacenterRequest);
                Log.Debug($"Received datatenters: {strResponse}");
                return new Datacenters(strResponse);
            }
        }

        /// <summary>
        /// Loads the default datacenter.
        /// </summary>
        /// <param name="ct">The cancellation token</param>
        /// <returns> A task that the default datacenter is loaded</returns>
        /// <exception cref="OnlineRequestFailedException">Thrown when the datacenter doesn't exist.</exception>
        internal async Task LoadDataCenter(CancellationToken ct)
        {
            Log.Debug("LoadDataCenter");
            try
            {
                //datacenter could have been set with federation.DefaultDatacenterName = value
                if (string.IsNullOrWhiteSpace(DatacenterName))
                {
                    Datacenters datacenters = await ListDatacenters(ClientId, ct: ct);
                    // With UseDefaultDatacenter false and no name set, DatacenterName stays empty
                    // and the config path is built with an empty datacenter segment.
                    if (UseDefaultDatacenter)
                    {
                        if (string.IsNullOrEmpty(datacenters.Prefered.Name))
                        {
                            throw new OnlineRequestFailedException("Incorrect datacenter");
                        }
                        DatacenterName = datacenters.Prefered.Name;
                        Log.Debug($"Default datacenter is [{DatacenterName}]");
                    }
                    // Raised after DatacenterName is set, so handlers already see the chosen
                    // datacenter.
                    OnDatacentersReceived(datacenters);
                }
            }
            catch (Exception e)
            {
                Log.ErrorWhen(e is IOnlineRequestException, $"Failed to load datacenter for client id {ClientId}. Check your client id and try again.");
                throw;
            }
        }

        #endregion

        #region Locate

        /// <summary>
        /// Locate a service
        /// </summary>
        /// <param name="service">The service to target.</param>
        /// <param name="protocol">The protocol</param>
        /// <param name="ct">The ct.</param>
        /// <returns>The url of the targetted service.</returns>
        /// <exception cref="OnlineRequestFailedException">Thrown when the configuration doesn't contains the specified service.</exception>
        async Task<string> LocateServiceTask(OnlineService service, Protocol protocol = Protocol.Unspecified, CancellationToken ct = default(CancellationToken))
        {
            try
            {
                // The EnvironmentSwitcher url comes from the constructor, and no request is needed
                // to find it.
                if (service == OnlineService.EnvironmentSwitcher)
                {
                    return EnvironmentSwitcher;
                }
                if (!service.IsFedService)
                {
                    var config = await GetConfig(ct);
                    // Non-fed services come from the loaded configuration; no discovery request is
                    // sent for them.
                    if (!config.Services.ContainsKey(service))
                    {
                        throw new OnlineRequestFailedException($"Invalid online configuration. Config does not contain service [{service}]");
                    }
                    // Passing true for preservePort keeps the scheme on a non-standard port even
                    // when a protocol is forced.
                    string url = FormatUri(config.Services[service].ToString(), protocol == Protocol.Unspecified ? DefaultProtocol : protocol, true);
                    Log.Debug($"Service [{service}] located. Caching adress : {url}");
                    return url;
                }
                else
                {
                    using (FedRequestMessage request = LocateRequest(service))
                    {
                        var httpResponse = await SendRequest(request, ct);
                        string url = await httpResponse.Content.ReadAsStringAsync();
                        url = FormatUri(url, protocol == Protocol.Unspecified ? DefaultProtocol : protocol, true);

                        Log.Debug($"Service [{service}] located. Caching adress : {url}");
                        return url;
                    }
                }
            }
            catch (Exception e)
            {
                // Drops the cached failed task so the next call retries instead of getting the
                // same error back.
                DropCachedService(service);
                Log.Error($"LocateService [{service}] failed", exception: e);
                throw;
            }
        }

        /// <summary>
        /// Manually inserts a services URL in the <see cref="ServicesCache"/>.
        /// </summary>
        /// <remarks>
        /// Not a <see cref="Task"/> as it's always "completed" when it returns.
        /// </remarks>
        /// <param name="service"></param>
        /// <param name="url"></param>
        public void CacheService(OnlineService service, string url)
        {
            Log.Debug($"CacheService [{service}] : url : {url}");
            // If the service already has an entry, that entry is reused; whether it then takes the
            // new url depends on SharedTask.RunTask.
            ServicesCache.GetOrAdd(service, new SharedTask<string>(true))
                         .RunTask(() => Task.FromResult(url))
                         .FireAndForgetTask();
        }

        /// <summary>
        /// Locate a service (it will be in cache after a successfull request)
        /// Note that since the client has all configuration needed to locate a service, when not found, this methods
        /// always returns a url.
        /// <para>Run concurrently (Amortized O(1) for each request to locate the same service)</para>
        /// </summary>
        /// <param name="service">The service to target.</param>
        /// <param name="protocol">The protocol to use.</param>
        /// <param name="ct">The cancellation token</param>
        /// <returns>The url of the targeted service.</returns>
        public async Task<string> LocateService(
            OnlineService service, 
            Protocol protocol = Protocol.Unspecified, 
            CancellationToken ct = default(CancellationToken))
        {
            Log.Debug($"LocateService [{service}]");
            // The lookup runs on the instance token, not the caller's ct, so one caller cancelling
            // does not abort a lookup that other callers share; ct only ends this caller's wait.
            return await ServicesCache.GetOrAdd(service, new SharedTask<string>(true))
                                      .RunTask(() => LocateServiceTask(service, protocol, cancellationTokenSource.Token))
                                      .WithCancellation(linkWithTaskTimeout: true, ct: ct);
        }

        /// <summary>
        /// Creates a locate request for the specified service targeted by ClientId.
        /// </summary>
        /// <param name="service">The service to target.</param>
        /// <returns>an instance of FedRequestMessage</returns>
        FedRequestMessage LocateRequest(OnlineService service)
        {
            // The client id is sent both in the request and as the client_id query parameter.
            var req = new FedRequestMessage(OnlineService.Discovery, $"locate/{service}", DatacenterName, ClientId)
            {
                Parameters = { { "client_id", ClientId } }
            };

            return req;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Formats the uri and applies the given protocol when the port allows it.
        /// </summary>
        /// <param name="uri">The uri.</param>
        ///<param name="protocol">The protocol. see <seealso cref="Protocol"/></param>
        ///<param name="preservePort"> If true, the protocol is only switched when the port is 80, 443 or not set</param>
        ///<returns>The <see cref="Uri.AbsoluteUri"/> without trailing slash</returns>
        ///
        ///<remarks>
        /// A uri without protocol is considered as https. 
        /// </remarks>
        /// <example>
        /// For example: 
        /// <code>
        /// {
        ///     string url =  FormatUri("myweb.example")
        ///     //url = "https://myweb.example"
        ///     
        ///     url =  FormatUri("https://myweb.example/bar")
        ///     //url = "https://myweb.example/bar"
        ///     
        ///     url = FormatUri("http://myweb.example/sim/")
        ///     //url = "http://myweb.example/sim"
        ///    
        ///     url = FormatUri("http://myweb.example:8080/foo", protocol : Protocol.HTTPS)
        ///     // url = "http://myweb.example:8080/foo" 
        ///     // a non standard port was specified, so by default the url is not altered
        ///     
        ///     url = FormatUri("http://myweb.example:8080/foo", protocol : Protocol.HTTPS, preservePort:false)
        ///     //url = "https://myweb.example/foo"
        ///     
        ///     url = FormatUri("http://myweb.example:443/foo", protocol : Protocol.HTTP)
        ///     //url = "http://myweb.example/foo"
        /// }
        /// </code>
        /// </example>
        public static string FormatUri(string uri, Protocol protocol = Protocol.Unspecified, bool preservePort = true)
        {
            // Any value beginning with "http" is taken as having a scheme, so a host name such as
            // "httpbin.example" would be used as it stands without https added.
            var u = new UriBuilder(uri.StartsWith("http") ? uri : $"https://{uri}");
            // Port is -1 when UriBuilder reports no port.
            var isStandartProtocol = (u.Port == 80 || u.Port == 443 || u.Port == -1);
            if (protocol != Protocol.Unspecified)
            {
                //if it's not a standard port, we don't change the protocol
                //we should not use https because there is no SSL configured certificat.
                if (isStandartProtocol || !preservePort)
                {
                    u.Scheme = protocol.ToString().ToLower();
                    u.Port = -1;
                }
            }
            return u.Uri.AbsoluteUri.TrimEnd('/');
        }


        public enum Protocol
        {
            Unspecified,
            HTTP,
            HTTPS
        }
        #endregion

        #region Request Handling

        void CreateRequestHandler()
        {
            HttpClient httpClient = new HttpClient(new FedRequestHandler(new HttpClientHandler(), this));
            // Timeouts are left to the cancellation tokens passed per request, so HttpClient never
            // cancels on its own clock.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            // The constant 3 is used here, not RequestRetryCount, so changing that property does
            // not change this handler.
            requestHandler = new RequestHandler(httpClient, new IResponseInspector[] {this}, 3);
        }

        /// <summary>
        /// Check if a user exists on the target service supplied in cred. 
        /// </summary>
        /// <param name="ct"> cancellation token</param>
        /// <param name="cred">user credential</param>
        /// <returns>true if the user exists otherwise returns false</returns>
        public async Task<bool> CheckIfUserExists(CancellationToken ct , Credential cred)
        {
            bool returnVal = false;

            string encodedCredential = cred.ToUrlEncodedString();

            string requestString = $"users/{encodedCredential}";
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                using (FedRequestMessage request = new FedRequestMessage(OnlineService.Authentication,
                    requestString))
                {
                    request.Parameters["client_id"] = ClientId;
                    var responseMessage = await SendRequest(request, cts.Token);
                    // A non-success status throws inside SendRequest, so "false" is only returned
                    // for other success codes such as Created.
                    returnVal = responseMessage?.StatusCode == HttpStatusCode.OK;
                }
            }

            return returnVal;
        }


        public ResponseInspectorState GetInitialState()
        {
            // A new state per request, so the one-time service refresh and token refresh are
            // tracked separately for each request.
            return new FedRetryInspectorState();
        }

        public InspectionResult Inspect(ResponseInspectorState state, HttpRequestMessage request,
            HttpResponseMessage response, Exception exception)
        {
            if (request is FedRequestMessage fedRequest)
            {
                if (exception != null)
                {
                    // Only timeouts and WebException are retried; any other exception aborts at
                    // once.
                    if (exception is TimeoutException || exception is WebException)
                    {
                        return InspectionResult.Retry;
                    }

                    return InspectionResult.ThrowException;
                }

                if (response == null)
                {
                    // We can retry here as we can consider that
                    // We couldn't connect to the service for an unknown reason.
                    return InspectionResult.Retry;
                }

                var fedRetryState = state as FedRetryInspectorState;

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Created:
                    case HttpStatusCode.Accepted:
                    // Found is treated as success, so a redirect response is returned to the
                    // caller as it stands.
                    case HttpStatusCode.Found:
                        return InspectionResult.Ok;
                    case HttpStatusCode.RequestTimeout:
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.BadGateway:
                    case HttpStatusCode.ServiceUnavailable:
                    case HttpStatusCode.GatewayTimeout:
                        // The cached url is dropped only on the first server error of a request;
                        // later ones just retry against the same url.
                        if (!fedRetryState.ServiceRefreshed)
                        {
                            // These two services are never cached through discovery, so there is
                            // nothing to drop for them.
                            if (fedRequest.Service != OnlineService.EnvironmentSwitcher && fedRequest.Service != OnlineService.Discovery)
                            {
                                // We will assume that the cached URL might be outdated
                                DropCachedService(fedRequest.Service);
                            }

                            fedRetryState.ServiceRefreshed = true;
                        }

                        return InspectionResult.Retry;
                    case HttpStatusCode.Unauthorized:
                        // A failed authorize is final, since refreshing the token cannot help the
                        // request that obtains it.
                        if (fedRequest.Path == "authorize")
                        {
                            return InspectionResult.Abort;
                        }

                        if(!fedRequest.Parameters.ContainsKey("access_token"))
                            throw new OnlineRequestFailedException("Unauthorize. Did you forget to supply an access token ? Make sure you set the session when creating the FedRequest", response, fedRequest, exception);
                            
                        // The token is reset only once per request, so a second 401 aborts instead
                        // of looping.
                        if (fedRequest.Session != null && !fedRetryState.TokenRefreshed)
                        {
                            fedRequest.Session.ResetToken();
                            fedRetryState.TokenRefreshed = true;
                            return InspectionResult.Retry;
                        }

                        break;
                    default:
                        break;

                }

                return InspectionResult.Abort;
            }

            // Requests that are not FedRequestMessage are passed through without retry.
            return InspectionResult.Ok;
        }

        public class FedRetryInspectorState : ResponseInspectorState
        {
            internal bool ServiceRefreshed = false;
            internal bool TokenRefreshed = false;
        }
        #endregion

        #endregion

        #endregion
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A user signed in on the backend. The session keeps its password to get access tokens: one
    /// token per set of scopes, asked for on first use through the auth service's "authorize" and
    /// kept until it expires or ResetToken drops it (the federation does that once on a 401).
    /// Services are made once per session by GetService.
    /// </summary>
    public class Session : IDisposable
    {
        /// <summary>Scopes asked for when the session is opened without initial scopes.</summary>
        public static readonly string[] DefaultScopes = { "auth" };

        readonly string password;
        readonly ConcurrentDictionary<string, SharedTask<AccessToken>> tokens = new ConcurrentDictionary<string, SharedTask<AccessToken>>();
        readonly ConcurrentDictionary<Type, Service> services = new ConcurrentDictionary<Type, Service>();
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        class AccessToken
        {
            public string Value;
            public DateTime ExpiresAt;
        }

        protected Session(Federation federation, Credential credential, string password, string deviceId, IReadOnlyDictionary<string, object> deviceArgs)
        {
            Federation = federation ?? throw new ArgumentNullException(nameof(federation));
            Credential = credential;
            this.password = password;
            DeviceId = deviceId;
            DeviceArgs = deviceArgs;
        }

        public Federation Federation { get; }

        /// <summary>The credential the session was opened with.</summary>
        public Credential Credential { get; }

        /// <summary>The user's federation id ("fed_id:..."), known once the session is open.</summary>
        public Credential FedId { get; protected set; }

        public string DeviceId { get; }

        public IReadOnlyDictionary<string, object> DeviceArgs { get; }

        public string ClientId => Federation.ClientId;

        /// <summary>The silo that serves the session: the datacenter its federation talks to.</summary>
        public string Silo => Federation.DatacenterName;

        public bool IsOpen { get; private set; }

        /// <summary>Cancelled when the session is closed; every request of the session stops then.</summary>
        public CancellationToken CancellationToken => cancellationTokenSource?.Token ?? new CancellationToken(true);

        internal static async Task<Session> GetSession(Federation federation, Credential credential, string password, string deviceId,
            IReadOnlyDictionary<string, object> deviceArgs, List<string> initialScopes, CancellationToken ct)
        {
            var session = new Session(federation, credential, password, deviceId, deviceArgs);
            await session.Open(initialScopes, ct);
            return session;
        }

        /// <summary>
        /// Signs in by getting the first access token; a wrong password fails here.
        /// </summary>
        protected async Task Open(List<string> initialScopes, CancellationToken ct)
        {
            var scopes = initialScopes != null && initialScopes.Count > 0 ? initialScopes.ToArray() : DefaultScopes;
            await GetAccessToken(scopes, true, null, ct);
            IsOpen = true;
        }

        /// <summary>
        /// The access token for these scopes: the kept one, or a new one when there is none, it
        /// has expired, or forceRefresh is set. A password given here replaces the session's for
        /// this call.
        /// </summary>
        public async Task<string> GetAccessToken(IEnumerable<string> scopes, bool forceRefresh, string password, CancellationToken ct)
        {
            string scope = string.Join(" ", (scopes ?? DefaultScopes).SelectMany(s => s.Split(' ')).Where(s => s.Length > 0).Distinct().OrderBy(s => s, StringComparer.Ordinal));
            SharedTask<AccessToken> shared;
            if (forceRefresh)
            {
                shared = new SharedTask<AccessToken>(true);
                tokens[scope] = shared;
            }
            else
            {
                shared = tokens.GetOrAdd(scope, _ => new SharedTask<AccessToken>(true));
            }
            var token = await shared.RunTask(() => Authorize(scope, password ?? this.password, ct));
            if (token.ExpiresAt <= DateTime.UtcNow)
            {
                tokens.TryRemove(new KeyValuePair<string, SharedTask<AccessToken>>(scope, shared));
                shared = tokens.GetOrAdd(scope, _ => new SharedTask<AccessToken>(true));
                token = await shared.RunTask(() => Authorize(scope, password ?? this.password, ct));
            }
            return token.Value;
        }

        /// <summary>
        /// Drops every kept token, so the next request of each scope set signs in again.
        /// </summary>
        public void ResetToken()
        {
            tokens.Clear();
        }

        /// <summary>
        /// Parameters of the authorize request besides client id and scope.
        /// </summary>
        protected virtual void AddAuthorizeParameters(FedRequestMessage request, string password)
        {
            request.Parameters["username"] = Credential.ToString();
            request.Parameters["password"] = password;
            request.Parameters["device_id"] = DeviceId;
            if (DeviceArgs != null)
            {
                foreach (var pair in DeviceArgs)
                {
                    request.Parameters[pair.Key] = pair.Value;
                }
            }
        }

        async Task<AccessToken> Authorize(string scope, string password, CancellationToken ct)
        {
            // No Session on the request: it must not carry an access token itself.
            using (var request = new FedRequestMessage(OnlineService.Authentication, "authorize", Federation.DatacenterName, Federation.ClientId))
            {
                request.Method = HttpMethod.Post;
                request.Parameters["client_id"] = Federation.ClientId;
                request.Parameters["scope"] = scope;
                AddAuthorizeParameters(request, password);

                var response = await Federation.SendRequest(request, ct);
                var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                var fedId = (string)json["fed_id"];
                if (!string.IsNullOrEmpty(fedId))
                {
                    FedId = (Credential)fedId;
                }
                int expiresIn = (int?)json["expires_in"] ?? 3600;
                return new AccessToken
                {
                    Value = (string)json["access_token"],
                    // Renewed a little before the server would refuse it.
                    ExpiresAt = DateTime.UtcNow.AddSeconds(Math.Max(0, expiresIn - 30)),
                };
            }
        }

        /// <summary>
        /// One instance of each service type per session.
        /// </summary>
        public T GetService<T>() where T : Service
        {
            return (T)services.GetOrAdd(typeof(T), type =>
            {
                var service = (Service)SuperActivator.CreateInstance(type);
                service.Session = this;
                return service;
            });
        }

        /// <summary>
        /// Sends the request and reads the answer as JSON.
        /// </summary>
        public async Task<JsonResponse> JsonRequest(FedRequestMessage request, CancellationToken ct)
        {
            var response = await Federation.SendRequest(request, ct);
            string text = await response.Content.ReadAsStringAsync();
            return new JsonResponse(response, text);
        }

        /// <summary>
        /// Sends the request and reads the answer as a T (default(T) for an empty body).
        /// </summary>
        public async Task<ObjectResponse<T>> ObjectRequest<T>(FedRequestMessage request, CancellationToken ct)
        {
            var json = await JsonRequest(request, ct);
            return new ObjectResponse<T>(json.Token != null ? json.Token.ToObject<T>() : default(T), json);
        }

        /// <summary>
        /// Every credential attached to the user's account.
        /// </summary>
        public async Task<IReadOnlyList<Credential>> GetCredentialList(Credential credential, CancellationToken ct)
        {
            using (var request = new FedRequestMessage(this, HttpMethod.Get, OnlineService.Authentication, $"users/{credential.ToUrlEncodedString()}/credentials", "auth"))
            {
                var response = await JsonRequest(request, ct);
                return (response.Token as JArray)?.Select(t => (Credential)(string)t).ToList() ?? new List<Credential>();
            }
        }

        /// <summary>
        /// Ends the session: its pending requests are cancelled and its tokens dropped.
        /// </summary>
        public void Close()
        {
            IsOpen = false;
            ResetToken();
            if (cancellationTokenSource != null)
            {
                MoreAsync.CancelAndDispose(ref cancellationTokenSource);
            }
        }

        public void Dispose()
        {
            Close();
        }

        public override string ToString() => Credential.ToString();
    }

    /// <summary>
    /// A session of a developer credential acting for another user: its tokens are asked for
    /// with the developer's credential and password plus "for_username", and give access to that
    /// user's data.
    /// </summary>
    public class SessionForUser : Session
    {
        protected SessionForUser(Federation federation, Credential credential, string password, Credential forUserCredential, string deviceId, IReadOnlyDictionary<string, object> deviceArgs)
            : base(federation, credential, password, deviceId, deviceArgs)
        {
            ForUserCredential = forUserCredential;
        }

        public Credential ForUserCredential { get; }

        internal static async Task<SessionForUser> GetSessionForUser(Federation federation, Credential credential, string password, Credential forUserCredential,
            string deviceId, IReadOnlyDictionary<string, object> deviceArgs, List<string> initialScopes, CancellationToken ct)
        {
            var session = new SessionForUser(federation, credential, password, forUserCredential, deviceId, deviceArgs);
            await session.Open(initialScopes, ct);
            return session;
        }

        protected override void AddAuthorizeParameters(FedRequestMessage request, string password)
        {
            base.AddAuthorizeParameters(request, password);
            request.Parameters["for_username"] = ForUserCredential.ToString();
        }
    }
}

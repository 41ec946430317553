using System;
using System.Net.Http;
using System.Text;
using Ixtarex.Http;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A request to one backend service: the service and the path below its url, or a full url
    /// handed out by the backend (chat rooms). FedRequestHandler turns it into the HTTP request
    /// when it is sent: it locates the service, adds the session's access token for Scope to the
    /// parameters, and sends the parameters in the query (GET, DELETE) or as a form body (POST,
    /// PUT without Content).
    /// </summary>
    public class FedRequestMessage : HttpRequestMessage
    {
        /// <summary>
        /// A request without session, as the federation bootstrap sends them.
        /// </summary>
        public FedRequestMessage(OnlineService service, string path, string datacenter = null, string clientId = null)
            : base(HttpMethod.Get, ServiceUri(service, path))
        {
            Service = service;
            Path = path;
            Datacenter = datacenter;
            ClientId = clientId;
        }

        /// <summary>
        /// A request made for a session; its access token for scope is added when sent.
        /// </summary>
        public FedRequestMessage(Session session, HttpMethod method, OnlineService service, string path, string scope)
            : base(method, ServiceUri(service, path))
        {
            Session = session;
            Service = service;
            Path = path;
            Scope = scope;
            ClientId = session?.ClientId;
        }

        /// <summary>
        /// A request to a full url that the backend handed out (chat command and listen urls).
        /// </summary>
        public FedRequestMessage(Session session, HttpMethod method, string url, string scope)
            : base(method, url)
        {
            Session = session;
            Url = url;
            Path = "";
            Scope = scope;
            ClientId = session?.ClientId;
        }

        /// <summary>
        /// "fed://{service}/{path}" until the handler puts the located url in its place.
        /// </summary>
        static Uri ServiceUri(OnlineService service, string path)
        {
            return Uri.TryCreate($"fed://{service}/{path}", UriKind.Absolute, out Uri uri) ? uri : new Uri("fed://service/");
        }

        public OnlineService Service { get; }

        /// <summary>Path below the service url, without leading slash.</summary>
        public string Path { get; }

        /// <summary>Full url used instead of Service and Path, or null.</summary>
        public string Url { get; }

        public string Datacenter { get; }

        public string ClientId { get; }

        /// <summary>Session whose access token is sent; null for the bootstrap requests.</summary>
        public Session Session { get; set; }

        /// <summary>Space separated scopes that the access token must carry.</summary>
        public string Scope { get; set; }

        public RequestParameters Parameters { get; } = new RequestParameters();

        /// <summary>Time allowed for each attempt; null takes the federation's DefaultTimeoutMS.</summary>
        public AsyncTimeout? Timeout { get; set; }

        public override string ToString()
        {
            return $"{Method} [{(Url ?? Service.ToString())}]/{Path} {Parameters}";
        }
    }
}

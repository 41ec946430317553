using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Turns each attempt of a FedRequestMessage into the HTTP request: the service url found by
    /// the federation (or the request's own Url) plus Path, the session's access token for the
    /// request's scopes, the parameters in the query or as a form body, and a time limit per
    /// attempt (running out of it is a TimeoutException, which the federation retries).
    /// </summary>
    public class FedRequestHandler : DelegatingHandler
    {
        readonly Federation federation;

        public FedRequestHandler(HttpMessageHandler innerHandler, Federation federation)
            : base(innerHandler)
        {
            this.federation = federation;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (!(RequestHandler.OriginalRequest(request) is FedRequestMessage fed))
            {
                return await base.SendAsync(request, ct);
            }

            string baseUrl = fed.Url ?? await federation.LocateService(fed.Service, ct: ct);
            if (fed.Session != null)
            {
                var scopes = (fed.Scope ?? fed.Service.ToString()).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                fed.Parameters["access_token"] = await fed.Session.GetAccessToken(scopes, false, null, ct);
            }

            string url = string.IsNullOrEmpty(fed.Path) ? baseUrl : baseUrl.TrimEnd('/') + "/" + fed.Path.TrimStart('/');
            bool formBody = fed.Content == null && (fed.Method == HttpMethod.Post || fed.Method == HttpMethod.Put);
            if (formBody)
            {
                request.Content = new FormUrlEncodedContent(fed.Parameters.ToStrings());
            }
            else
            {
                string query = fed.Parameters.ToQueryString();
                if (query.Length > 0)
                {
                    url += (url.Contains("?") ? "&" : "?") + query;
                }
            }
            request.RequestUri = new Uri(url);

            var timeout = fed.Timeout ?? new AsyncTimeout(federation.DefaultTimeoutMS);
            using (var attemptCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                attemptCts.CancelAfter(timeout);
                try
                {
                    return await base.SendAsync(request, attemptCts.Token);
                }
                catch (OperationCanceledException e) when (!ct.IsCancellationRequested && attemptCts.IsCancellationRequested)
                {
                    throw new TimeoutException($"{fed.Method} {url} got no answer within {timeout}", e);
                }
            }
        }
    }
}

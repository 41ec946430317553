using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// What a response inspector wants done with an attempt.
    /// </summary>
    public enum InspectionResult
    {
        /// <summary>The attempt is the answer.</summary>
        Ok,
        /// <summary>Send the request again (while retries are left).</summary>
        Retry,
        /// <summary>Stop and hand back the response as it is.</summary>
        Abort,
        /// <summary>Stop and throw the exception of the attempt.</summary>
        ThrowException,
    }

    /// <summary>
    /// What an inspector remembers across the attempts of one request.
    /// </summary>
    public class ResponseInspectorState
    {
    }

    public interface IResponseInspector
    {
        ResponseInspectorState GetInitialState();

        /// <summary>
        /// Looks at one attempt: response is null when it failed with exception.
        /// </summary>
        InspectionResult Inspect(ResponseInspectorState state, HttpRequestMessage request, HttpResponseMessage response, Exception exception);
    }

    /// <summary>
    /// Sends requests through an HttpClient and lets the inspectors decide, after each attempt,
    /// whether to keep the answer, send again (at most retryCount more times) or stop. Each attempt
    /// goes out as a fresh copy of the request (HttpClient sends a message only once); handlers in
    /// the client find the request as it was given through OriginalRequest.
    /// </summary>
    public class RequestHandler : IDisposable
    {
        static readonly HttpRequestOptionsKey<HttpRequestMessage> originalKey = new HttpRequestOptionsKey<HttpRequestMessage>("Ixtarex.OriginalRequest");

        readonly HttpClient client;
        readonly IResponseInspector[] inspectors;
        readonly int retryCount;

        public RequestHandler(HttpClient client, IEnumerable<IResponseInspector> inspectors, int retryCount)
        {
            this.client = client;
            this.inspectors = inspectors?.ToArray() ?? new IResponseInspector[0];
            this.retryCount = retryCount;
        }

        /// <summary>
        /// The request given to SendAsync that this attempt copies, or the attempt itself.
        /// </summary>
        public static HttpRequestMessage OriginalRequest(HttpRequestMessage attempt)
        {
            return attempt.Options.TryGetValue(originalKey, out HttpRequestMessage original) ? original : attempt;
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption option, CancellationToken ct)
        {
            var states = inspectors.Select(i => i.GetInitialState()).ToArray();
            for (int attempt = 0; ; attempt++)
            {
                HttpResponseMessage response = null;
                Exception error = null;
                try
                {
                    response = await client.SendAsync(CopyForAttempt(request), option, ct);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception e)
                {
                    error = e;
                }

                var result = InspectionResult.Ok;
                for (int i = 0; i < inspectors.Length; i++)
                {
                    var verdict = inspectors[i].Inspect(states[i], request, response, error);
                    if (verdict > result)
                    {
                        result = verdict;
                    }
                }

                if (result == InspectionResult.Retry && attempt < retryCount)
                {
                    response?.Dispose();
                    // A short pause that grows with each attempt, so a busy server is not hit again
                    // at once.
                    await Task.Delay(100 * (attempt + 1), ct);
                    continue;
                }
                if (error != null && (result != InspectionResult.Abort || response == null))
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                }
                return response;
            }
        }

        static HttpRequestMessage CopyForAttempt(HttpRequestMessage request)
        {
            var copy = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Content = request.Content,
                Version = request.Version,
            };
            foreach (var header in request.Headers)
            {
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            copy.Options.Set(originalKey, request);
            return copy;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}

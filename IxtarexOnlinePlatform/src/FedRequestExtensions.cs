using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
    public static class FedRequestExtensions
    {
        /// <summary>
        /// Throws OperationCanceledException naming the request when the token is cancelled.
        /// </summary>
        public static void ThrowIfCancellationRequested(this CancellationToken ct, FedRequestMessage request)
        {
            if (ct.IsCancellationRequested)
            {
                throw new OperationCanceledException($"[{request?.Service}]/{request?.Path} cancelled", ct);
            }
        }

        /// <summary>
        /// Throws for a response that is not a success: UpgradeRequiredException for 426, otherwise
        /// OnlineRequestFailedException carrying the response (its body text is in the message).
        /// </summary>
        public static HttpResponseMessage EnsureSuccessStatusCode(this HttpResponseMessage response, FedRequestMessage request,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (response.IsSuccessStatusCode)
            {
                return response;
            }
            string body = "";
            try
            {
                body = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult() ?? "";
            }
            catch (Exception)
            {
            }
            string message = $"[{request?.Session?.Credential}] [{request?.Service}]/{request?.Path} failed with {(int)response.StatusCode} {response.StatusCode}: {body}";
            Log.Warning(message, "Federation", file: file, member: member, line: line);
            if (response.StatusCode == HttpStatusCode.UpgradeRequired)
            {
                throw new UpgradeRequiredException(message, response, request);
            }
            throw new OnlineRequestFailedException(message, response, request, null);
        }
    }
}

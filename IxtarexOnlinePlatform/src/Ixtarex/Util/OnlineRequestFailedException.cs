using System;
using System.Net.Http;

namespace Ixtarex.Util
{
    /// <summary>
    /// Any failure of a request to the online backend. Response is null when no answer came.
    /// </summary>
    public interface IOnlineRequestException
    {
        HttpResponseMessage Response { get; }
        HttpRequestMessage Request { get; }
    }

    /// <summary>
    /// A request to the online backend that failed: an error status after the retries, or a
    /// transport failure (then Response is null and InnerException holds the cause).
    /// </summary>
    public class OnlineRequestFailedException : Exception, IOnlineRequestException
    {
        public HttpResponseMessage Response { get; }
        public HttpRequestMessage Request { get; }

        public OnlineRequestFailedException(string message)
            : base(message)
        {
        }

        public OnlineRequestFailedException(string message, HttpResponseMessage response, HttpRequestMessage request, Exception innerException)
            : base(message, innerException)
        {
            Response = response;
            Request = request;
        }
    }

    /// <summary>
    /// A request to the online backend that was cancelled by a timeout rather than by its caller.
    /// </summary>
    public class OnlineRequestTimeout : OnlineRequestFailedException
    {
        public OnlineRequestTimeout(string message, HttpResponseMessage response, HttpRequestMessage request, Exception innerException)
            : base(message, response, request, innerException)
        {
        }
    }

    /// <summary>
    /// The backend refuses this client version (HTTP 426 Upgrade Required).
    /// </summary>
    public class UpgradeRequiredException : Exception, IOnlineRequestException
    {
        public HttpResponseMessage Response { get; }
        public HttpRequestMessage Request { get; }

        public UpgradeRequiredException(string message, HttpResponseMessage response, HttpRequestMessage request)
            : base(message)
        {
            Response = response;
            Request = request;
        }
    }
}

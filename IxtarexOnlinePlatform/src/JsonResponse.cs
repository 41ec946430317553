using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A successful answer read as JSON. Token is null for an empty body; Date is the server's
    /// Date header (or the local time when it has none).
    /// </summary>
    public class JsonResponse
    {
        public JsonResponse(HttpResponseMessage response, string text)
        {
            Response = response;
            Text = text;
            Token = string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
            Date = response?.Headers.Date ?? DateTimeOffset.UtcNow;
        }

        public HttpResponseMessage Response { get; }

        public HttpStatusCode StatusCode => Response?.StatusCode ?? HttpStatusCode.OK;

        public string Text { get; }

        public JToken Token { get; }

        public DateTimeOffset Date { get; }
    }

    /// <summary>
    /// A successful answer read as an object of type T.
    /// </summary>
    public class ObjectResponse<T>
    {
        public ObjectResponse(T value)
        {
            Value = value;
        }

        public ObjectResponse(T value, JsonResponse response)
        {
            Value = value;
            Response = response;
        }

        public T Value { get; }

        /// <summary>The JSON answer it was read from; null for a value made locally.</summary>
        public JsonResponse Response { get; }
    }
}

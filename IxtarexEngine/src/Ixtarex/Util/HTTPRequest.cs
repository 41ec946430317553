using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	/// <summary>
	/// A plain web request: the variables go in the query string; with content it is a POST of
	/// that content, a GET otherwise.
	/// </summary>
	public class HTTPRequest
	{
		private static readonly HttpClient client = new HttpClient();

		public string Uri { get; private set; }

		public Dictionary<string, string> Variables { get; private set; }

		public HttpContent Content { get; private set; }

		public HTTPRequest(string uri, Dictionary<string, string> variables, HttpContent content)
		{
			Uri = uri;
			Variables = variables ?? new Dictionary<string, string>();
			Content = content;
		}

		public Task<HttpResponseMessage> SendAsync(CancellationToken ct)
		{
			string query = string.Join("&", Variables.Select(x => System.Uri.EscapeDataString(x.Key) + "=" + System.Uri.EscapeDataString(x.Value)));
			string uri = query.Length > 0 ? Uri + "?" + query : Uri;
			HttpRequestMessage request = new HttpRequestMessage(Content != null ? HttpMethod.Post : HttpMethod.Get, uri);
			request.Content = Content;
			return client.SendAsync(request, ct);
		}
	}
}

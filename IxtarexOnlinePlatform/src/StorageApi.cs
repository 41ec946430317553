using System.Net.Http;
using System.Net.Http.Headers;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the storage service. A profile is one JSON object per user; a selector is a
    /// dotted path in it ("inventory.10010"), empty for the whole profile.
    /// <list type="bullet">
    /// <item>GET profiles/{credential}/myprofile?selector= : the value at selector</item>
    /// <item>POST profiles/{credential}/myprofile : selector, value (JSON text), operation, visibility</item>
    /// <item>POST profiles/{credential}/myprofile/delete : the whole profile</item>
    /// <item>GET profiles/batch?credentials=&amp;include_fields= : several users' profiles</item>
    /// <item>GET profiles/matches?name=&amp;limit=&amp;include_fields= : users by name</item>
    /// <item>GET|POST profiles/me/visibility : who sees which field</item>
    /// <item>GET|PUT data/{credential}/{key} : free data blobs</item>
    /// </list>
    /// </summary>
    public static class StorageApi
    {
        /// <summary>Who may read a profile field.</summary>
        public enum Visibility
        {
            Public,
            Friends,
            Private,
        }

        /// <summary>How a written value meets the one already stored at the selector.</summary>
        public enum Operation
        {
            /// <summary>The value replaces what is at the selector.</summary>
            Set,
            /// <summary>Like Set, also over fields that the user's own scopes may not write.</summary>
            Overwrite,
            /// <summary>An object value is merged key by key into the stored object.</summary>
            Update,
            /// <summary>The stored value is dropped and the value put instead.</summary>
            Replace,
        }

        static string ProfilePath(Credential credential) => $"profiles/{credential.ToUrlEncodedString()}/myprofile";

        public static FedRequestMessage GetProfileFieldRequest(Session session, Credential credential, string scope, string selector)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Storage, ProfilePath(credential), scope);
            request.Parameters["selector"] = selector;
            return request;
        }

        public static FedRequestMessage GetBatchProfiles(Session session, string credentials, string include_fields)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Storage, "profiles/batch", "storage_ro");
            request.Parameters["credentials"] = credentials;
            request.Parameters["include_fields"] = include_fields;
            return request;
        }

        /// <summary>
        /// Writes value (JSON text; null clears the field) at selector. With etag the write only
        /// happens while the stored profile still has that tag (412 otherwise); with returnProfile
        /// the answer holds the whole profile after the write.
        /// </summary>
        public static FedRequestMessage SetProfileRequest(Session session, Credential credential, string scope, string value, string selector,
            Visibility? visibility = null, Operation operation = Operation.Set, EntityTagHeaderValue etag = null, bool returnProfile = false)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Storage, ProfilePath(credential), scope);
            request.Parameters["selector"] = selector;
            request.Parameters["value"] = value ?? "null";
            request.Parameters["operation"] = operation.ToString().ToLowerInvariant();
            request.Parameters["visibility"] = visibility?.ToString().ToLowerInvariant();
            request.Parameters["return_profile"] = returnProfile ? (object)true : null;
            if (etag != null)
            {
                request.Headers.IfMatch.Add(etag);
            }
            return request;
        }

        public static FedRequestMessage PostDeleteProfileRequest(Session session, Credential credential, string scope)
        {
            return new FedRequestMessage(session, HttpMethod.Post, OnlineService.Storage, ProfilePath(credential) + "/delete", scope);
        }

        public static FedRequestMessage GetDataRequest(Session session, Credential credential, string scope, string key)
        {
            return new FedRequestMessage(session, HttpMethod.Get, OnlineService.Storage, $"data/{credential.ToUrlEncodedString()}/{System.Net.WebUtility.UrlEncode(key)}", scope);
        }

        public static FedRequestMessage PutDataRequest(Session session, Credential credential, string scope, string key, string data)
        {
            var request = new FedRequestMessage(session, HttpMethod.Put, OnlineService.Storage, $"data/{credential.ToUrlEncodedString()}/{System.Net.WebUtility.UrlEncode(key)}", scope);
            request.Content = new StringContent(data ?? "");
            return request;
        }

        public static FedRequestMessage GetMatchesRequest(Session session, string name, int limit, string include_fields)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Storage, "profiles/matches", "storage_ro");
            request.Parameters["name"] = name;
            request.Parameters["limit"] = limit;
            request.Parameters["include_fields"] = include_fields;
            return request;
        }

        public static FedRequestMessage SetVisibilityObject(Session session, string selector, Visibility visibility)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Storage, "profiles/me/visibility", "storage");
            request.Parameters["selector"] = selector;
            request.Parameters["visibility"] = visibility.ToString().ToLowerInvariant();
            return request;
        }

        public static FedRequestMessage GetVisibilityObject(Session session)
        {
            return new FedRequestMessage(session, HttpMethod.Get, OnlineService.Storage, "profiles/me/visibility", "storage_ro");
        }
    }
}

/*
 * Builds, without sending, the FedRequestMessage objects for the social service's events,
 * connections, pending requests, social profiles and walls. Each static method takes the Session,
 * sets the HTTP method and a path whose variable segments are URL-encoded, fills Parameters, and
 * returns the message. The caller sends it, for example through Session.JsonRequest or
 * ObjectRequest, and owns and disposes it, as Session does with its own messages in using blocks.
 * The three classes keep no state and pass the same "social" scope with every message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the social service for events, connections (friends) and pending requests
    /// (friend requests, clan membership approvals).
    /// <list type="bullet">
    /// <item>GET events/{id}?lang= ; GET events?ids=&amp;lang= ; GET events/{id}/awards/{credential}</item>
    /// <item>POST connections/{type} (credential, requester, require_approval, alert) ; POST connections/{type}/{credential}/delete ;
    /// GET connections/{type}?last_login_seconds=&amp;limit=&amp;online=</item>
    /// <item>GET requests?type=&amp;limit=&amp;offset=&amp;status= : requests sent to the user (or to groups the user owns)</item>
    /// <item>GET requests/sent?type=&amp;limit=&amp;offset= ; POST requests/{id}/cancel ; POST requests/{id}/accept|reject</item>
    /// </list>
    /// A request answers as {"id", "type", "status", "requester": connection, "group": clan}.
    /// </summary>
    public static class SocialApi
    {
        /// <summary>
        /// The member names are lowercase because MakeChoiceOnPendingRequest puts them into the
        /// path through ToString, so renaming one changes the URL, e.g. accept gives
        /// requests/{id}/accept.
        /// </summary>
        public enum RequestOperation
        {
            accept,
            reject,
        }

        const string Scope = "social";

        /// <summary>
        /// The one place SocialApi ties its session, the Social service and the scope together, so
        /// every builder below differs only in method, path and parameters.
        /// </summary>
        static FedRequestMessage Request(Session session, HttpMethod method, string path)
            => new FedRequestMessage(session, method, OnlineService.Social, path, Scope);

        public static FedRequestMessage GetEventRequest(Session session, string eventId, string lang)
        {
            // WebUtility.UrlEncode keeps an id from breaking the path; an id "a/b c" becomes
            // "a%2Fb+c".
            var request = Request(session, HttpMethod.Get, $"events/{WebUtility.UrlEncode(eventId)}");
            request.Parameters["lang"] = lang;
            return request;
        }

        public static FedRequestMessage GetEventsRequest(Session session, IEnumerable<string> eventIds, string lang)
        {
            var request = Request(session, HttpMethod.Get, "events");
            // A null list is joined as an empty string rather than throwing; ids ["e1","e2"]
            // become "e1,e2". The ids are joined unencoded, so an id holding a comma would split
            // in two.
            request.Parameters["ids"] = string.Join(",", eventIds ?? new string[0]);
            request.Parameters["lang"] = lang;
            return request;
        }

        public static FedRequestMessage GetAwardParticipantsRequest(Session session, string eventId, string credential)
            => Request(session, HttpMethod.Get, $"events/{WebUtility.UrlEncode(eventId)}/awards/{WebUtility.UrlEncode(credential)}");

        public static FedRequestMessage GetAddConnectionRequest(Session session, Credential targetCredential, string connectionType, Credential? requesterCredential,
            bool requiredApproval, bool alertKairos)
        {
            // Only the connection type goes into the path; the target and requester credentials
            // travel as parameters.
            var request = Request(session, HttpMethod.Post, $"connections/{WebUtility.UrlEncode(connectionType)}");
            request.Parameters["credential"] = targetCredential.ToString();
            // A null requester leaves a null value under the key rather than omitting the key.
            request.Parameters["requester"] = requesterCredential?.ToString();
            request.Parameters["require_approval"] = requiredApproval;
            request.Parameters["alert"] = alertKairos;
            return request;
        }

        /// <summary>
        /// The target uses Credential.ToUrlEncodedString, the credential's own path encoding, where
        /// the event and request ids use WebUtility.UrlEncode.
        /// </summary>
        public static FedRequestMessage GetDeleteConnectionRequest(Session session, Credential targetCredential, string connectionType)
            => Request(session, HttpMethod.Post, $"connections/{WebUtility.UrlEncode(connectionType)}/{targetCredential.ToUrlEncodedString()}/delete");

        public static FedRequestMessage GetConnectionListRequest(Session session, string connectionType, TimeSpan? timeSinceLastLogin, uint? limit, bool? online)
        {
            var request = Request(session, HttpMethod.Get, $"connections/{WebUtility.UrlEncode(connectionType)}");
            // The cast to object lets the conditional pair a long with null. The cast to long
            // drops fractions, so 90.7 seconds gives 90.
            request.Parameters["last_login_seconds"] = timeSinceLastLogin.HasValue ? (object)(long)timeSinceLastLogin.Value.TotalSeconds : null;
            // Unset optional filters are stored as null values under their keys.
            request.Parameters["limit"] = limit;
            request.Parameters["online"] = online;
            return request;
        }

        public static FedRequestMessage GetPendingRequests(Session session, string requestType, uint? limit, uint? offset, string status)
        {
            // These are the requests sent to the user or to groups the user owns;
            // GetSentPendingRequests lists the ones the user sent, through requests/sent.
            var request = Request(session, HttpMethod.Get, "requests");
            request.Parameters["type"] = requestType;
            request.Parameters["limit"] = limit;
            request.Parameters["offset"] = offset;
            request.Parameters["status"] = status;
            return request;
        }

        public static FedRequestMessage GetSentPendingRequests(Session session, string requestType, uint? limit, uint? offset)
        {
            var request = Request(session, HttpMethod.Get, "requests/sent");
            request.Parameters["type"] = requestType;
            request.Parameters["limit"] = limit;
            request.Parameters["offset"] = offset;
            return request;
        }

        public static FedRequestMessage CancelSentPendingRequest(Session session, string requestId)
            => Request(session, HttpMethod.Post, $"requests/{WebUtility.UrlEncode(requestId)}/cancel");

        /// <summary>
        /// The enum value's name becomes the last path segment, so the caller cannot pass an
        /// operation other than accept or reject.
        /// </summary>
        public static FedRequestMessage MakeChoiceOnPendingRequest(Session session, RequestOperation operation, string requestId)
            => Request(session, HttpMethod.Post, $"requests/{WebUtility.UrlEncode(requestId)}/{operation}");
    }

    /// <summary>
    /// Requests of the social profile: GET profiles/{credential} ; POST profiles/me (name,
    /// language, country, status_line). A social profile answers as {"credential", "name",
    /// "language", "country", "status_line", "groups": [clan ids]}.
    /// </summary>
    public static class SocialProfileApi
    {
        const string Scope = "social";

        public static FedRequestMessage GetSocialProfile(Session session, Credential credential)
            => new FedRequestMessage(session, HttpMethod.Get, OnlineService.Social, $"profiles/{credential.ToUrlEncodedString()}", Scope);

        /// <summary>
        /// Profile and status line both POST to profiles/me, so they can only change the signed-in
        /// user's own profile, never another credential's.
        /// </summary>
        public static FedRequestMessage UpdateSocialProfile(Session session, string name, string language, string country)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Social, "profiles/me", Scope);
            request.Parameters["name"] = name;
            request.Parameters["language"] = language;
            request.Parameters["country"] = country;
            return request;
        }

        public static FedRequestMessage UpdateStatusLine(Session session, string statusLine)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Social, "profiles/me", Scope);
            // A null status line is sent as an empty string, not as a null value.
            request.Parameters["status_line"] = statusLine ?? "";
            return request;
        }
    }

    /// <summary>
    /// Requests of walls: POST walls/{users|groups}/{id} (message, language, activity_type,
    /// alert) ; GET walls/{users|groups}/{id}?sort=&amp;language=&amp;limit= (newest first
    /// unless sort says otherwise).
    /// </summary>
    public static class WallApi
    {
        const string Scope = "social";

        /// <summary>
        /// The segment is the WallObjectType member's name lowercased with ToLowerInvariant, so its
        /// output does not depend on the current culture; the id is URL-encoded.
        /// </summary>
        static string Path(WallObjectType type, string id) => $"walls/{type.ToString().ToLowerInvariant()}/{WebUtility.UrlEncode(id)}";

        public static FedRequestMessage PostOnWall(Session session, WallObjectType wallObjectType, string id, string message, string language,
            WallActivityType activityType, bool alertKairos)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Social, Path(wallObjectType, id), Scope);
            request.Parameters["message"] = message;
            request.Parameters["language"] = language;
            // The enum is stored as the value itself; FedRequestMessage decides how it is written
            // out.
            request.Parameters["activity_type"] = activityType;
            request.Parameters["alert"] = alertKairos;
            return request;
        }

        public static FedRequestMessage ViewWall(Session session, WallObjectType wallObjectType, string id, WallSortType sortType, string language, int limit)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Social, Path(wallObjectType, id), Scope);
            // A null sortType yields a null sort parameter, otherwise its Value string is sent.
            request.Parameters["sort"] = sortType?.Value;
            request.Parameters["language"] = language;
            // Unlike the nullable limits of SocialApi, this limit is a plain int and always set,
            // so a value is sent even when the caller passes 0.
            request.Parameters["limit"] = limit;
            return request;
        }
    }
}

/*
 * Builds unsent leaderboard requests: each method makes a FedRequestMessage for the leaderboard
 * service with the session, HTTP method, path and scope, then fills its Parameters and hands it
 * back for the caller to send. Reads use the read-only scope, and only PostScore asks for the
 * write scope. Path gives every per-board path, so a board name is encoded the same way
 * everywhere.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the leaderboard service; {sort} is "desc" (highest first) or "asc".
    /// <list type="bullet">
    /// <item>GET leaderboards?sort=&amp;offset=&amp;limit= : the game's leaderboards</item>
    /// <item>POST leaderboards/{sort}/{name} : score, display_name, custom</item>
    /// <item>GET leaderboards/{sort}/{name}?offset=&amp;limit=&amp;local= : top entries</item>
    /// <item>GET leaderboards/{sort}/{name}/me/around?limit=&amp;local= : entries around the user</item>
    /// <item>GET leaderboards/{sort}/{name}/friends?limit= : the user and their friends</item>
    /// <item>GET leaderboards/{sort}/{name}/me : the user's own entry</item>
    /// </list>
    /// Lists answer {"entries": [...], "total": n, "me": entry or null}; an entry is
    /// {"rank", "score", "name", "credential"}.
    /// </summary>
    public static class LeaderboardApi
    {
        /// <summary>
        /// Scope of every GET here; a token for it cannot post scores.
        /// </summary>
        const string Scope = "leaderboard_ro";
        /// <summary>
        /// Only PostScore asks for this scope.
        /// </summary>
        const string WriteScope = "leaderboard";

        /// <summary>
        /// Only the name is URL-encoded and sort is used as given: sort "desc" with name "top
        /// players" gives "leaderboards/desc/top+players", because WebUtility.UrlEncode turns a
        /// space into "+".
        /// </summary>
        static string Path(string sort, string name) => $"leaderboards/{sort}/{WebUtility.UrlEncode(name)}";

        public static FedRequestMessage GetGameLeaderboards(Session session, string sort, int offset, int limit)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Leaderboard, "leaderboards", Scope);
            request.Parameters["sort"] = sort;
            request.Parameters["offset"] = offset;
            request.Parameters["limit"] = limit;
            return request;
        }

        public static FedRequestMessage PostScore(Session session, string sort, string name, long score, string displayName, CustomProperties custom)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Leaderboard, Path(sort, name), WriteScope);
            request.Parameters["score"] = score;
            request.Parameters["display_name"] = displayName;
            // Custom properties go as one JSON text parameter, and only when there is at least
            // one; a null or empty set gives null.
            request.Parameters["custom"] = custom != null && custom.Count > 0 ? JsonConvert.SerializeObject(custom) : null;
            return request;
        }

        public static FedRequestMessage GetTop(Session session, string sort, string name, int offset, int limit, bool local)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Leaderboard, Path(sort, name), Scope);
            request.Parameters["offset"] = offset;
            request.Parameters["limit"] = limit;
            // The cast to object lets the conditional join true and null; false gives null rather
            // than a false value.
            request.Parameters["local"] = local ? (object)true : null;
            return request;
        }

        public static FedRequestMessage GetAroundMe(Session session, string sort, string name, int limit, bool local)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Leaderboard, Path(sort, name) + "/me/around", Scope);
            request.Parameters["limit"] = limit;
            request.Parameters["local"] = local ? (object)true : null;
            return request;
        }

        public static FedRequestMessage GetFriends(Session session, string sort, string name, int limit)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Leaderboard, Path(sort, name) + "/friends", Scope);
            request.Parameters["limit"] = limit;
            return request;
        }

        public static FedRequestMessage GetSelf(Session session, string sort, string name)
        {
            // With no query parameters, the request is returned as built.
            return new FedRequestMessage(session, HttpMethod.Get, OnlineService.Leaderboard, Path(sort, name) + "/me", Scope);
        }
    }
}

using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the matchmaker. A room answers as {"id", "name", "server_type", "ip", "port",
    /// "game_started", "users": [...], "properties": {...}}.
    /// <list type="bullet">
    /// <item>POST rooms/quicklaunch (server_type) : a room of that type that is not full, new if none</item>
    /// <item>POST rooms/automatch (server_type, automatcher, user, timeout, filters, score, ...) : joins the user to a matching room</item>
    /// <item>GET rooms?server_type=&amp;filters=&amp;limit= : rooms whose properties match the filters</item>
    /// </list>
    /// </summary>
    public static class MatchmakerApi
    {
        const string Scope = "matchmaker";

        public static FedRequestMessage GetQuickLaunch(Session session, string serverType)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Matchmaker, "rooms/quicklaunch", Scope);
            request.Parameters["server_type"] = serverType;
            return request;
        }

        public static FedRequestMessage GetAutomatch(Session session, string serverType, string automatcher, string user, int? timeout,
            Dictionary<string, object> filters, int? score, int? scoreMinRange, int? scoreMaxRange, bool? scoreAutomatchEnabled, int? fill,
            bool? midgameJoin, int? joins, bool? instant, string country, string team_room_id, int? maxTags)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, OnlineService.Matchmaker, "rooms/automatch", Scope);
            request.Parameters["server_type"] = serverType;
            request.Parameters["automatcher"] = automatcher;
            request.Parameters["user"] = user;
            request.Parameters["timeout"] = timeout;
            request.Parameters["filters"] = filters != null ? JsonConvert.SerializeObject(filters) : null;
            request.Parameters["score"] = score;
            request.Parameters["score_min_range"] = scoreMinRange;
            request.Parameters["score_max_range"] = scoreMaxRange;
            request.Parameters["score_automatch"] = scoreAutomatchEnabled;
            request.Parameters["fill"] = fill;
            request.Parameters["midgame_join"] = midgameJoin;
            request.Parameters["joins"] = joins;
            request.Parameters["instant"] = instant;
            request.Parameters["country"] = country;
            request.Parameters["team_room_id"] = team_room_id;
            request.Parameters["max_tags"] = maxTags;
            return request;
        }

        public static FedRequestMessage FindRooms(Session session, string serverType, Dictionary<string, object> filters, int limit)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Matchmaker, "rooms", Scope);
            request.Parameters["server_type"] = serverType;
            request.Parameters["filters"] = filters != null ? JsonConvert.SerializeObject(filters) : null;
            request.Parameters["limit"] = limit;
            return request;
        }
    }
}

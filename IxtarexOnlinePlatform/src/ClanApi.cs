/*
 * Builds the social service's clan (group) requests, all under the "social" scope. Every per-clan
 * path starts from Group, which url-encodes the clan id. Member paths add the member's url-encoded
 * credential. Create and update share AddGroupFields, so the common group fields use the same
 * parameter names. Search variants share Search, which sets category, limit and offset. Each
 * builder only returns the message; sending it and reading the answer are left to the caller.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests for clans (groups of the social service). A group answers as
    /// {"id", "name", "category", "description", "membership", "member_count", "member_limit",
    /// "owner", "owners", "members", "score", ..., "_custom": ...}; a member as
    /// {"credential", "fed_id", "name", "online", "_custom": ...}.
    /// <list type="bullet">
    /// <item>POST groups : create (the creator becomes owner and member)</item>
    /// <item>GET groups?category=&amp;limit=&amp;offset=&amp;random=&amp;keywords=&amp;matchmaking_score=&amp;recommendation_filter=&amp;recommendation_score= : search</item>
    /// <item>GET|POST groups/config : the game's clan configuration</item>
    /// <item>GET groups/{id} ; POST groups/{id}/update ; POST groups/{id}/delete</item>
    /// <item>POST groups/{id}/join : 200 with the group, or 202 with the pending request when membership needs approval</item>
    /// <item>POST groups/{id}/leave</item>
    /// <item>GET groups/{id}/members?limit=&amp;owners= ; POST groups/{id}/members (credential) ;
    /// GET groups/{id}/members/{credential} ; POST groups/{id}/members/{credential}/delete ;
    /// POST groups/{id}/members/{credential}/fields (custom)</item>
    /// <item>GET|POST groups/{id}/fields/{field} ; POST groups/{id}/fields/{field}/increment|decrement (by)</item>
    /// </list>
    /// </summary>
    public static class ClanApi
    {
        const string Scope = "social";

        /// <summary>
        /// Every clan request targets the Social service with the "social" scope.
        /// </summary>
        static FedRequestMessage Request(Session session, HttpMethod method, string path)
            => new FedRequestMessage(session, method, OnlineService.Social, path, Scope);

        /// <summary>
        /// Url-encodes the id so it stays one path segment. All per-clan paths are built on this.
        /// </summary>
        static string Group(string clanId) => $"groups/{WebUtility.UrlEncode(clanId)}";

        /// <summary>
        /// Shared by create and update. clanMaxSize travels as "member_limit". A null membership
        /// sends null, and custom fields are JSON text only when there are any.
        /// </summary>
        static void AddGroupFields(FedRequestMessage request, string name, string category, string description, int? clanMaxSize, ClanMembership membership,
            string avatarUrl, long? score, int? matchmakingScore, int? recommendationScore, string recommendationFilter, CustomProperties customParams)
        {
            request.Parameters["name"] = name;
            request.Parameters["category"] = category;
            request.Parameters["description"] = description;
            request.Parameters["member_limit"] = clanMaxSize;
            request.Parameters["membership"] = membership?.Value;
            request.Parameters["avatar"] = avatarUrl;
            request.Parameters["score"] = score;
            request.Parameters["matchmaking_score"] = matchmakingScore;
            request.Parameters["recommendation_score"] = recommendationScore;
            request.Parameters["recommendation_filter"] = recommendationFilter;
            request.Parameters["custom"] = customParams != null && customParams.Count > 0 ? JsonConvert.SerializeObject(customParams) : null;
        }

        /// <summary>
        /// score is an int here and widens to the long that AddGroupFields takes.
        /// </summary>
        public static FedRequestMessage CreateClan(Session session, string clanName, string clanCategory, string clanDescription, int? clanMaxSize,
            ClanMembership clanMembership, ClanType clanType, ClanVisibility clanVisibility, string clanAvatarUrl, int? score, int? matchmakingScore,
            int? recommendationScore, string recommendationFilter, CustomProperties customParams, string clanID)
        {
            var request = Request(session, HttpMethod.Post, "groups");
            AddGroupFields(request, clanName, clanCategory, clanDescription, clanMaxSize, clanMembership, clanAvatarUrl, score, matchmakingScore,
                recommendationScore, recommendationFilter, customParams);
            // Type, visibility and id are only sent at creation. UpdateClan has no way to change
            // them.
            request.Parameters["type"] = clanType?.Value;
            request.Parameters["visibility"] = clanVisibility?.Value;
            request.Parameters["id"] = clanID;
            return request;
        }

        /// <summary>
        /// Every field is optional and defaults to null, so callers name only what they change.
        /// </summary>
        public static FedRequestMessage UpdateClan(Session session, string clanId, string name = null, string category = null, string description = null,
            int? clanMaxSize = null, ClanMembership membership = null, string avatarUrl = null, long? score = null, int? matchmakingScore = null,
            int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null,
            List<string> addOwners = null, List<string> removeOwners = null)
        {
            var request = Request(session, HttpMethod.Post, Group(clanId) + "/update");
            AddGroupFields(request, name, category, description, clanMaxSize, membership, avatarUrl, score, matchmakingScore,
                recommendationScore, recommendationFilter, customParams);
            // Owner lists are joined by commas: ["fed_id:1","fed_id:2"] gives "fed_id:1,fed_id:2".
            // Null stays null and an empty list gives "".
            request.Parameters["add_owners"] = addOwners != null ? string.Join(",", addOwners) : null;
            request.Parameters["remove_owners"] = removeOwners != null ? string.Join(",", removeOwners) : null;
            return request;
        }

        public static FedRequestMessage ShowClan(Session session, string clanId) => Request(session, HttpMethod.Get, Group(clanId));

        public static FedRequestMessage DeleteClan(Session session, string clanId) => Request(session, HttpMethod.Post, Group(clanId) + "/delete");

        /// <summary>
        /// With alertMembers the members are told by an alert that someone joined.
        /// </summary>
        public static FedRequestMessage JoinClan(Session session, string clanId, bool alertMembers)
        {
            // "alert" is always set, false included.
            var request = Request(session, HttpMethod.Post, Group(clanId) + "/join");
            request.Parameters["alert"] = alertMembers;
            return request;
        }

        public static FedRequestMessage LeaveClan(Session session, string clanId) => Request(session, HttpMethod.Post, Group(clanId) + "/leave");

        public static FedRequestMessage AddMember(Session session, string clanId, Credential member)
        {
            var request = Request(session, HttpMethod.Post, Group(clanId) + "/members");
            // Here the member goes in the body as plain text. Delete, check and field updates put
            // it url-encoded in the path instead.
            request.Parameters["credential"] = member.ToString();
            return request;
        }

        /// <summary>
        /// ToUrlEncodedString encodes the colon, so "fed_id:42" becomes "fed_id%3A42" in the path.
        /// </summary>
        public static FedRequestMessage DeleteMember(Session session, string clanId, Credential member)
            => Request(session, HttpMethod.Post, $"{Group(clanId)}/members/{member.ToUrlEncodedString()}/delete");

        public static FedRequestMessage CheckMembership(Session session, string clanId, Credential member)
            => Request(session, HttpMethod.Get, $"{Group(clanId)}/members/{member.ToUrlEncodedString()}");

        public static FedRequestMessage ListMembers(Session session, string clanId, int limit, bool onlyOwners = false)
        {
            var request = Request(session, HttpMethod.Get, Group(clanId) + "/members");
            request.Parameters["limit"] = limit;
            // The owners filter is sent only when true; otherwise the parameter is null.
            request.Parameters["owners"] = onlyOwners ? (object)true : null;
            return request;
        }

        public static FedRequestMessage MemberUpdateCustomFields(Session session, string clanId, Credential member, CustomProperties customProperties)
        {
            var request = Request(session, HttpMethod.Post, $"{Group(clanId)}/members/{member.ToUrlEncodedString()}/fields");
            // A null set is replaced by an empty CustomProperties, so "custom" always carries
            // serialized JSON text.
            request.Parameters["custom"] = JsonConvert.SerializeObject(customProperties ?? new CustomProperties());
            return request;
        }

        /// <summary>
        /// Shared base of the search variants: category, limit and offset.
        /// </summary>
        static FedRequestMessage Search(Session session, string category, int limit, int offset)
        {
            var request = Request(session, HttpMethod.Get, "groups");
            request.Parameters["category"] = category;
            request.Parameters["limit"] = limit;
            request.Parameters["offset"] = offset;
            return request;
        }

        public static FedRequestMessage SearchClans(Session session, string category, int limit, int offset, bool random)
        {
            var request = Search(session, category, limit, offset);
            // "random" is set only when true, like "owners" above.
            request.Parameters["random"] = random ? (object)true : null;
            return request;
        }

        public static FedRequestMessage SearchClansByKeywords(Session session, string category, string keywords, int limit, int offset)
        {
            var request = Search(session, category, limit, offset);
            request.Parameters["keywords"] = keywords;
            return request;
        }

        public static FedRequestMessage SearchClansByMatchmakingScore(Session session, string category, int limit, int? score)
        {
            // Matchmaking search always starts at offset 0, and a null score is sent as 0.
            var request = Search(session, category, limit, 0);
            request.Parameters["matchmaking_score"] = score ?? 0;
            return request;
        }

        public static FedRequestMessage SearchClansByRecommendationScore(Session session, string category, string filter, int limit, int? score)
        {
            var request = Search(session, category, limit, 0);
            // A null filter is sent as "" and a null score as 0.
            request.Parameters["recommendation_filter"] = filter ?? "";
            request.Parameters["recommendation_score"] = score ?? 0;
            return request;
        }

        public static FedRequestMessage GetClanConfiguration(Session session) => Request(session, HttpMethod.Get, "groups/config");

        public static FedRequestMessage UpdateClanConfiguration(Session session, JObject config)
        {
            var request = Request(session, HttpMethod.Post, "groups/config");
            // Sent as compact JSON text; a null config gives null.
            request.Parameters["config"] = config?.ToString(Formatting.None);
            return request;
        }

        /// <summary>
        /// The field name is url-encoded like the clan id, so names with spaces or slashes stay one
        /// segment.
        /// </summary>
        public static FedRequestMessage GetClanField(Session session, string clanId, string fieldName)
            => Request(session, HttpMethod.Get, $"{Group(clanId)}/fields/{WebUtility.UrlEncode(fieldName)}");

        /// <summary>value is JSON text.</summary>
        public static FedRequestMessage SetClanField(Session session, string clanId, string fieldName, string value)
        {
            // value is passed through untouched, so the caller must supply valid JSON text, for
            // example "\"gold\"" or "12".
            var request = Request(session, HttpMethod.Post, $"{Group(clanId)}/fields/{WebUtility.UrlEncode(fieldName)}");
            request.Parameters["value"] = value;
            return request;
        }

        public static FedRequestMessage IncrementClanField(Session session, string clanId, string fieldName, int incrementBy)
        {
            var request = Request(session, HttpMethod.Post, $"{Group(clanId)}/fields/{WebUtility.UrlEncode(fieldName)}/increment");
            // Increment and decrement use separate paths, each with the amount in "by".
            request.Parameters["by"] = incrementBy;
            return request;
        }

        public static FedRequestMessage DecrementClanField(Session session, string clanId, string fieldName, int decrementBy)
        {
            var request = Request(session, HttpMethod.Post, $"{Group(clanId)}/fields/{WebUtility.UrlEncode(fieldName)}/decrement");
            request.Parameters["by"] = decrementBy;
            return request;
        }
    }
}

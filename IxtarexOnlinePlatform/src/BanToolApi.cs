/*
 * Builds the ban tool's HTTP requests as FedRequestMessage objects, and lets a BanToolCampaign
 * send one. Every request goes through the "bantool" service with the "bantool" scope. Each
 * request carries a moderator's own credential and password as parameters, next to the session.
 * The static builders only fill in paths and parameters and never send anything.
 * BanToolCampaign.CreateCampaign builds the create request, sends it through its session as JSON
 * and keeps the "id" from the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the ban tool, made with a moderator's own credential and password:
    /// POST campaigns (users, actions, comment) ; GET campaigns?page=&amp;... ; GET actions ;
    /// GET assets ; GET reasons.
    /// </summary>
    public static class BanToolApi
    {
        /// <summary>
        /// Looked up once by name and shared by every request this class builds.
        /// </summary>
        static readonly OnlineService Service = OnlineService.FromName("bantool");
        const string Scope = "bantool";

        /// <summary>
        /// Funnels all five requests through one place, so the credential and password parameters
        /// are always set the same way.
        /// </summary>
        static FedRequestMessage Request(Session session, HttpMethod method, string path, string credential, string password)
        {
            var request = new FedRequestMessage(session, method, Service, path, Scope);
            request.Parameters["bantool_credential"] = credential;
            request.Parameters["bantool_password"] = password;
            return request;
        }

        public static FedRequestMessage CreateCampaign(Session session, string credential, string password, List<SuspiciousUser> users,
            List<BanToolCampaign.SanctionType> actions, string comment)
        {
            var request = Request(session, HttpMethod.Post, "campaigns", credential, password);
            // A null list is replaced by an empty one, so "users" is always a JSON array. Each
            // entry carries "credential" and "reason", and the credential is written as its
            // "type:username" text by CredentialConverter.
            request.Parameters["users"] = JsonConvert.SerializeObject(users ?? new List<SuspiciousUser>());
            // Sanctions are sent as their lower-cased enum names joined by commas: [Warn,
            // ResetProfile] gives "warn,resetprofile". A null or empty list gives "".
            request.Parameters["actions"] = string.Join(",", (actions ?? new List<BanToolCampaign.SanctionType>()).Select(a => a.ToString().ToLowerInvariant()));
            request.Parameters["comment"] = comment;
            return request;
        }

        public static FedRequestMessage RetrieveCampaigns(Session session, string credential, string password, int page, string id, string creatorEmailAddress,
            string action, DateTime? startDate, DateTime? endDate, int? pageLimit, List<string> campaignAccountsType)
        {
            var request = Request(session, HttpMethod.Get, "campaigns", credential, password);
            request.Parameters["page"] = page;
            request.Parameters["id"] = id;
            request.Parameters["creator"] = creatorEmailAddress;
            request.Parameters["action"] = action;
            request.Parameters["start_date"] = startDate;
            request.Parameters["end_date"] = endDate;
            request.Parameters["page_limit"] = pageLimit;
            // A null list stays null, an empty list becomes "", and ["a","b"] becomes "a,b".
            request.Parameters["accounts_type"] = campaignAccountsType != null ? string.Join(",", campaignAccountsType) : null;
            return request;
        }

        public static FedRequestMessage RetrieveActions(Session session, string credential, string password)
            => Request(session, HttpMethod.Get, "actions", credential, password);

        public static FedRequestMessage RetrieveAssets(Session session, string credential, string password)
            => Request(session, HttpMethod.Get, "assets", credential, password);

        public static FedRequestMessage RetrieveReasons(Session session, string credential, string password)
            => Request(session, HttpMethod.Get, "reasons", credential, password);
    }

    /// <summary>
    /// A player brought to the ban tool, with why.
    /// </summary>
    public class SuspiciousUser
    {
        [JsonProperty("credential")] public Credential Credential { get; set; }
        [JsonProperty("reason")] public string Reason { get; set; }
    }

    /// <summary>
    /// One ban tool campaign: the same sanctions applied to a list of players.
    /// </summary>
    public class BanToolCampaign
    {
        public enum SanctionType
        {
            Warn,
            Mute,
            Ban,
            ResetProfile,
        }

        public BanToolCampaign(Session session)
        {
            Session = session;
        }

        public Session Session { get; }

        /// <summary>The campaign's id once created.</summary>
        public string Id { get; private set; }

        /// <summary>
        /// Disposes the request once the answer is read. Id is overwritten on every call, even when
        /// the answer yields no id.
        /// </summary>
        public async Task CreateCampaign(CancellationToken ct, string credential, string password, List<SuspiciousUser> users, List<SanctionType> actions, string comment)
        {
            using (var request = BanToolApi.CreateCampaign(Session, credential, password, users, actions, comment))
            {
                var response = await Session.JsonRequest(request, ct);
                // Id becomes null when the answer is not a JSON object or has no "id" member.
                Id = (string)(response.Token as JObject)?["id"];
            }
        }
    }
}

/*
 * Wraps the clan endpoints: each method builds a request through ClanApi from the current Session,
 * sends it, and turns the JSON reply into a Clan, a ClanMember or a list of clans. Clans returned
 * from create, show and search get Session and Caller assigned here after deserialization, which
 * ties each one to this service's session and its current credential. Cancellation is handled in
 * two ways: LeaveClan and GetClan throw once the reply is in, while the membership and search
 * methods return null instead.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Http;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    public class ClanService : Service
    {
        /// <summary>
        /// All optional arguments go to ClanApi.CreateClan unchanged; clanCategory defaults to
        /// "Clan" and the rest default to null, and this method does not interpret any of them.
        /// </summary>
        public async Task<Clan> CreateClan(
            CancellationToken ct,
            string clanName,
            string clanCategory = "Clan",
            string clanDescription = null,
            int? clanMaxSize = null,
            ClanMembership clanMembership = null,
            ClanType clanType = null,
            ClanVisibility clanVisibility = null,
            string clanAvatarUrl = null,
            int? score = null,
            int? matchmakingScore = null,
            int? recommendationScore = null,
            string recommendationFilter = null,
            CustomProperties customParams = null,
            string clanID = null)
        {
            Clan clan = null;
            using (var request = ClanApi.CreateClan(Session, clanName, clanCategory, clanDescription, clanMaxSize, clanMembership, clanType, clanVisibility, clanAvatarUrl, score, matchmakingScore, recommendationScore, recommendationFilter, customParams, clanID))
            {
                // ObjectRequest deserializes the reply straight into a Clan; its Value is then
                // bound to this session, with the session's credential as the caller.
                clan = (await Session.ObjectRequest<Clan>(request, ct)).Value;
                clan.Session = Session;
                clan.Caller = Session.Credential;
            }
            return clan;
        }

        /// <summary>
        /// Unlike create, show and search, this returns the Clan as deserialized, without setting
        /// Session or Caller on it.
        /// </summary>
        public async Task<Clan> LeaveClan(string clanId, CancellationToken ct)
        {
            Log.Debug($"ClanService.LeaveClan(clanId:{clanId})", "ClanService");

            using (var request = ClanApi.LeaveClan(Session, clanId))
            {
                var response = await Session.ObjectRequest<Clan>(request, ct);
                // A cancellation that comes after the reply is already in hand still discards it
                // by throwing OperationCanceledException.
                ct.ThrowIfCancellationRequested();
                return response.Value;
            }
        }

        /// <summary>
        /// Display detail of a clan   
        /// </summary>
        /// <param name="clanId">ID attribute of the target clan, same as ClanId attribute value in the response of create clan. Provided by clans owner.</param>
        /// <param name="isMyClan">Provided by user. true - Is my clan, false - Is my target to join clan</param>
        public async Task<Clan> GetClan(CancellationToken ct, string clanId, bool isMyClan)
        {
            Clan clan;
            using (var request = ClanApi.ShowClan(Session, clanId))
            {
                var response = await Session.JsonRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                var token = response.Token as JObject;

                clan = token.ToObject<Clan>();
                clan.Session = Session;
                clan.Caller = Session?.Credential ?? default(Credential);

                // The member list is fetched through the Clan itself before it is returned, so
                // GetClan makes a further request after the show call, and a cancellation during
                // that step throws.
                await clan.GetAllMembers(ct);
                ct.ThrowIfCancellationRequested();
            }

            return clan;
        }

        /// <summary>
        /// Returns the raw HttpResponseMessage from the federation rather than parsed JSON, so the
        /// caller owns the response and must check its status and read its body; the fixed true
        /// goes to ClanApi.JoinClan unchanged.
        /// </summary>
        public async Task<HttpResponseMessage> JoinClan(CancellationToken ct, string clanId)
        {
            using (var request = ClanApi.JoinClan(Session, clanId, true))
            {
                return await Session.Federation.SendRequest(request, ct);
            }
        }

        public async Task<ClanMember> GetMemberOfClan(string clanId, Credential credential, CancellationToken ct)
        {
            ClanMember clanMember = null;
            using (var request = ClanApi.CheckMembership(Session, clanId, credential))
            {
                var response = await Session.JsonRequest(request, ct);

                var token = response.Token as JObject;
                // A token cancelled after the reply arrives yields null rather than an exception,
                // so callers must treat null as no answer.
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                clanMember = token.ToObject<ClanMember>();
            }

            return clanMember;
        }

        /// <summary>
        /// limit, offset and random are passed to ClanApi.SearchClans unchanged; this method only
        /// parses and binds the result.
        /// </summary>
        public async Task<List<Clan>> SearchClan(string category, int limit = 100, int offset = 0, bool random = false, CancellationToken ct = default(CancellationToken))
        {
            List<Clan> clans = new List<Clan>();
            using (var request = ClanApi.SearchClans(Session, category, limit, offset, random))
            {
                var response = await Session.JsonRequest(request, ct);
                var token = response.Token as JArray;
                // After cancellation this returns null, not the empty list it started with, so
                // callers must check for null as well as for an empty list.
                if (ct.IsCancellationRequested)
                {
                    return null;
                }


                clans = token.ToObject<List<Clan>>();
                // Each deserialized clan is bound to this session and to its credential as caller,
                // the same as a clan from CreateClan.
                clans?.ForEach(c => { c.Session = Session; c.Caller = Session.Credential; });
            }
            return clans;
        }

        public async Task<List<Clan>> SearchClanByKeywords(string category, string keywords = null, int limit = 100, int offset = 0, CancellationToken ct = default(CancellationToken))
        {
            // Null, empty or whitespace-only keywords fall back to a plain category search with
            // random off, so "  " behaves the same as passing no keywords.
            if (string.IsNullOrWhiteSpace(keywords))
            {
                return await SearchClan(category, limit, offset, false, ct);
            }

            List<Clan> clans = new List<Clan>();
            using (var request = ClanApi.SearchClansByKeywords(Session, category, keywords, limit, offset))
            {
                var response = await Session.JsonRequest(request, ct);
                var token = response.Token as JArray;
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                clans = token.ToObject<List<Clan>>();
                clans?.ForEach(c => { c.Session = Session; c.Caller = Session.Credential; });
            }
            return clans;
        }

        /// <summary>
        /// A null score is forwarded as given, and ClanApi.SearchClansByMatchmakingScore decides
        /// what it means; cancellation and binding follow the same steps as SearchClan.
        /// </summary>
        public async Task<List<Clan>> SearchClansByMatchmakingScore(string category, int limit = 100, int? score = null, CancellationToken ct = default(CancellationToken))
        {
            List<Clan> clans = new List<Clan>();
            using (var request = ClanApi.SearchClansByMatchmakingScore(Session, category, limit, score))
            {
                var response = await Session.JsonRequest(request, ct);
                var token = response.Token as JArray;
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                clans = token.ToObject<List<Clan>>();
                clans?.ForEach(c => { c.Session = Session; c.Caller = Session.Credential; });
            }
            return clans;
        }

        /// <summary>
        /// Unlike the other searches, the token comes first, so ct cannot be left out; filter and
        /// score go to ClanApi unchanged, and the result handling matches SearchClan.
        /// </summary>
        public async Task<List<Clan>> SearchClansByRecommendationScore(CancellationToken ct, string category, string filter, int limit = 100, int? score = null)
        {
            List<Clan> clans = new List<Clan>();
            using (var request = ClanApi.SearchClansByRecommendationScore(Session, category, filter, limit, score))
            {
                var response = await Session.JsonRequest(request, ct);
                var token = response.Token as JArray;
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                clans = token.ToObject<List<Clan>>();
                clans?.ForEach(c => { c.Session = Session; c.Caller = Session.Credential; });
            }
            return clans;
        }
    }
}

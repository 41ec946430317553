/*
 * Forwards moderation requests to a Ban Tool API, passing the credential and password held on the
 * service with every call. ApplyActions hands users and sanctions to a BanToolCampaign built from
 * the Session. The Retrieve methods build a request through BanToolApi, run it as a JSON request
 * on the Session and return the reply re-serialized as indented JSON text. Failures are handled in
 * two ways: ApplyActions and RetrieveCampaigns log and rethrow, while RetrieveActions,
 * RetrieveAssets and RetrieveReasons log and return null. Callers of those three therefore cannot
 * tell a failure from a reply of the wrong shape.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    public class BanToolService : Service
    {
        /// <summary>
        /// Passed unchanged into every Ban Tool request and campaign; nothing here checks them for
        /// null.
        /// </summary>
        public string BanToolCredential { get; set; }
        public string BanToolPassword { get; set; }

        /// <summary>
        /// Creates a campaign applying the actions to the users through Ban Tool API
        /// </summary>
        public async Task ApplyActions(CancellationToken ct, List<SuspiciousUser> users, List<BanToolCampaign.SanctionType> actions, string comment)
        {
            Log.Debug($"{nameof(BanToolService)}.{nameof(ApplyActions)}(users:{users})", nameof(BanToolService), null);
            try
            {
                BanToolCampaign campaign = new BanToolCampaign(Session);
                // The credential and password are read when the call is made, so a change to
                // either property affects the next campaign.
                await campaign.CreateCampaign(ct, this.BanToolCredential, this.BanToolPassword, users, actions, comment);
            }
            catch (Exception e)
            {
                Log.ErrorWhen(true, $"{nameof(BanToolService)}.{nameof(ApplyActions)}(users:{users})", nameof(BanToolService), null, e);
                // A bare throw keeps the original stack trace after the error has been logged.
                throw;
            }
        }

        /// <summary>
        /// Request RetrieveCampaigns to Ban Tool API
        /// </summary>
        public async Task<string> RetrieveCampaigns(CancellationToken ct, int page,
                                            string id = null,
                                            string creatorEmailAddress = null,
                                            string action = null,
                                            DateTime? startDate = null,
                                            DateTime? endDate = null,
                                            int? pageLimit = null,
                                            List<string> campaignAccountsType = null)
        {
            Log.Debug($"{nameof(BanToolService)}.{nameof(RetrieveCampaigns)}(page:{page}, id:{id}, creatorEmailAddress:{creatorEmailAddress}, action:{action}, startDate:{startDate}, endDate:{endDate}, pageLimit:{pageLimit}, campaignAccountsType:{campaignAccountsType})", nameof(BanToolService), null);

            using (var request = BanToolApi.RetrieveCampaigns(Session, this.BanToolCredential, this.BanToolPassword, page, id, creatorEmailAddress, action, startDate, endDate, pageLimit, campaignAccountsType))
            {
                try
                {
                    // A reply that is not a JSON object makes the cast yield null, and the method
                    // then returns null. An object is returned as indented text, so {"a":1}
                    // becomes a multi-line string.
                    return ((await Session.JsonRequest(request, ct))
                        .Token as JObject)
                        ?.ToString(Newtonsoft.Json.Formatting.Indented);
                }
                catch (Exception e)
                {
                    Log.ErrorWhen(true, $"{nameof(BanToolService)}.{nameof(RetrieveCampaigns)}(page:{page}, id:{id}, creatorEmailAddress:{creatorEmailAddress}, action:{action}, startDate:{startDate}, endDate:{endDate}, pageLimit:{pageLimit}, campaignAccountsType:{campaignAccountsType})", nameof(BanToolService), null, e);
                    // Unlike the other Retrieve methods, campaign failures reach the caller after
                    // being logged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Request RetrieveActions to Ban Tool API
        /// </summary>
        public async Task<string> RetrieveActions(CancellationToken ct)
        {
            Log.Debug($"{nameof(BanToolService)}.{nameof(RetrieveActions)}()", nameof(BanToolService), null);

            using (var request = BanToolApi.RetrieveActions(Session, this.BanToolCredential, this.BanToolPassword))
            {
                try
                {
                    // Only an array reply produces text; any other token shape returns null, the
                    // same result as a failure below.
                    return ((await Session.JsonRequest(request, ct))
                        .Token as JArray)
                        ?.ToString(Newtonsoft.Json.Formatting.Indented);
                }
                catch (Exception e)
                {
                    Log.Error($"{nameof(BanToolService)}.{nameof(RetrieveActions)}()", nameof(BanToolService), null, e);
                    // Every exception, cancellation included, is logged and turned into null
                    // rather than rethrown.
                    return null;
                }
            }
        }

        /// <summary>
        /// Request RetrieveAssets to Ban Tool API
        /// </summary>
        public async Task<string> RetrieveAssets(CancellationToken ct)
        {
            Log.Debug($"{nameof(BanToolService)}.{nameof(RetrieveAssets)}()", nameof(BanToolService), null);

            using (var request = BanToolApi.RetrieveAssets(Session, this.BanToolCredential, this.BanToolPassword))
            {
                try
                {
                    // Same shape as RetrieveActions: an array becomes indented text, and anything
                    // else becomes null.
                    return ((await Session.JsonRequest(request, ct))
                        .Token as JArray)
                        ?.ToString(Newtonsoft.Json.Formatting.Indented);
                }
                catch (Exception e)
                {
                    Log.Error($"{nameof(BanToolService)}.{nameof(RetrieveAssets)}()", nameof(BanToolService), null, e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Request RetrieveReasons to Ban Tool API
        /// </summary>
        public async Task<string> RetrieveReasons(CancellationToken ct)
        {
            Log.Debug($"{nameof(BanToolService)}.{nameof(RetrieveReasons)}()", nameof(BanToolService), null);

            using (var request = BanToolApi.RetrieveReasons(Session, this.BanToolCredential, this.BanToolPassword))
            {
                try
                {
                    // Reasons are also expected as an array, so an object reply yields null.
                    return ((await Session.JsonRequest(request, ct))
                        .Token as JArray)
                        ?.ToString(Newtonsoft.Json.Formatting.Indented);
                }
                catch (Exception e)
                {
                    // Logged with Log.Error rather than ErrorWhen before null is returned.
                    Log.Error($"{nameof(BanToolService)}.{nameof(RetrieveReasons)}()", nameof(BanToolService), null, e);
                    return null;
                }
            }
        }
    }
}

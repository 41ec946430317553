/*
 * Exposes social endpoints, namely events and their rewards, connection requests, connection lists
 * and pending requests, by building each request with SocialApi and sending it through the
 * Session. Reading calls use JsonRequest and map the returned token into SocialEvent,
 * SocialConnection or SocialRequestObject values. The cancel and remove calls send through
 * Session.Federation and ignore the body. Connection and request lists fall back to an empty list
 * when the token is missing. Only MakeChoiceOnPendingRequest catches exceptions; the other calls
 * let them reach the caller.
 */
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    public class SocialService : Service
    {
        public async Task<SocialEvent> GetEvent(string eventId, string lang, CancellationToken ct)
        {
            using (var request = SocialApi.GetEventRequest(Session, eventId, lang))
            {
                JsonResponse response = await JsonRequest(request, ct);
                return new SocialEvent(response.Token);
            }
        }

        public async Task<List<SocialEvent>> GetEvents(IEnumerable<String> eventIDs, string lang, CancellationToken ct)
        {
            using (var request = SocialApi.GetEventsRequest(Session, eventIDs, lang))
            {
                JsonResponse response = await JsonRequest(request, ct);

                var token = response.Token;

                var returnList = new List<SocialEvent>();

                // Every child of the token becomes one SocialEvent; a token with no children gives
                // an empty list.
                if (token.HasValues)
                {
                    foreach (var temp in token.Children())
                        returnList.Add(new SocialEvent(temp));
                }

                return returnList;
            }
        }

        /// <summary>
        /// Returns the response token as is, leaving its shape to the caller.
        /// </summary>
        public async Task<JToken> GetEventRewards(string eventId, CancellationToken ct, string credential = "me")
        {
            using (var request = SocialApi.GetAwardParticipantsRequest(Session, eventId, credential))
            {
                JsonResponse response = await JsonRequest(request, ct);
                return response.Token;
            }
        }

        public async Task<List<SocialRequestObject>> GetAddConnectionRequest(Credential targetCredential, string connectionType = "friend", Credential? requesterCredential = null,
                                                                             bool requiredApproval = true, bool alertKairos = false, CancellationToken ct = default(CancellationToken))
        {
            List<SocialRequestObject> result = null;

            using (var request = SocialApi.GetAddConnectionRequest(Session, targetCredential, connectionType, requesterCredential, requiredApproval, alertKairos))
            {
                var response = await JsonRequest(request, ct);
                // Handles both response shapes: an object is wrapped in a one-item list, an array
                // is read as a list, and a null token leaves result null so the fallback below
                // returns an empty list.
                if (response.Token?.Type == JTokenType.Object)
                {
                    result = new List<SocialRequestObject>(1);
                    result.Add(response.Token?.ToObject<SocialRequestObject>());
                }
                else
                {
                    result = response.Token?.ToObject<List<SocialRequestObject>>();
                }
            }
            return result ?? new List<SocialRequestObject>();
        }

        /// <summary>
        /// Builds the same delete request as GetDeleteConnectionRequest, but sends it via
        /// JsonRequest instead of Session.Federation.SendRequest and discards the result.
        /// </summary>
        public async Task DeleteConnectionRequest(Credential targetCredential, string connectionType = "friend", CancellationToken ct = default(CancellationToken))
        {
            using (var request = SocialApi.GetDeleteConnectionRequest(Session, targetCredential, connectionType))
            {
                await JsonRequest(request, ct);
            }
        }

        public async Task<List<SocialConnection>> ListConnections(string connectionType = "friend",
                                                                    TimeSpan? timeSinceLastLogin = null, uint? limit = null,
                                                                    bool? online = null, CancellationToken ct = default(CancellationToken))
        {
            List<SocialConnection> connectionList = new List<SocialConnection>();

            using (var request = SocialApi.GetConnectionListRequest(Session, connectionType, timeSinceLastLogin, limit, online))
            {
                var response = await JsonRequest(request, ct);

                var tmp = response.Token;
                // Only a JSON array is read; any other token, null included, yields an empty list,
                // and array items that are not objects are skipped.
                if (tmp is JArray)
                {
                    foreach (var item in (JArray)tmp)
                    {
                        if (item is JObject)
                        {
                            var con = item.ToObject<SocialConnection>();
                            connectionList.Add(con);
                        }
                    }
                }
            }
            return connectionList;
        }

        public async Task<List<SocialRequestObject>> GetPendingRequests(string requestType = null, uint? limit = null, uint? offset = null, CancellationToken ct = default(CancellationToken), string status = null)
        {
            List<SocialRequestObject> result = null;

            using (var request = SocialApi.GetPendingRequests(Session, requestType, limit, offset, status))
            {
                var response = await JsonRequest(request, ct);
                // The token is read as a list; a null token ends in an empty list below.
                result = response.Token?.ToObject<List<SocialRequestObject>>();
            }
            return result ?? new List<SocialRequestObject>();
        }

        public async Task<List<SocialRequestObject>> GetSentPendingRequests(string requestType = null, uint? limit = null, uint? offset = null, CancellationToken ct = default(CancellationToken))
        {
            List<SocialRequestObject> result = null;

            // Same mapping as GetPendingRequests, without the status argument.
            using (var request = SocialApi.GetSentPendingRequests(Session, requestType, limit, offset))
            {
                var response = await JsonRequest(request, ct);
                result = response.Token?.ToObject<List<SocialRequestObject>>();
            }
            return result ?? new List<SocialRequestObject>();
        }

        public async Task CancelSentPendingRequest(string requestId, CancellationToken ct)
        {
            using (var request = SocialApi.CancelSentPendingRequest(Session, requestId))
            {
                // The response is neither read nor checked here.
                await Session.Federation.SendRequest(request, ct);
            }
        }

        // Cancel connection to anyone who is connected with me: aka. remove friend
        public async Task GetDeleteConnectionRequest(Credential targetCredential, string connectionType = "friend", CancellationToken ct = default(CancellationToken))
        {
            using (var request = SocialApi.GetDeleteConnectionRequest(Session, targetCredential, connectionType))
            {
                await Session.Federation.SendRequest(request, ct);
            }
        }

        public async Task<SocialRequestObject> MakeChoiceOnPendingRequest(SocialApi.RequestOperation op, string requestId, CancellationToken ct)
        {
            SocialRequestObject pendingAnswer = null;

            using (var request = SocialApi.MakeChoiceOnPendingRequest(Session, op, requestId))
            {

                try
                {
                    // Exceptions, cancellation included, are logged and the method returns null,
                    // as it also does for a null token.
                    pendingAnswer = (await JsonRequest(request, ct)).Token?.ToObject<SocialRequestObject>();
                }
                catch (Exception ex)
                {
                    Log.Error(String.Format("{0}.MakeChoiceOnPendingRequest", nameof(SocialService)), nameof(SocialService), null, ex);
                }
            }
            return pendingAnswer;
        }
    }
}

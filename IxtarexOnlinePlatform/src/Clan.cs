using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    public partial class Clan : ICustomProperties
    {
        #region Public

        [SerializeIgnore] public Session Session { get; internal set; }

        #region GroupInfo

        // Special Clan Properties
        [SerializeIgnore, JsonProperty(PropertyName = "edit_permissions")] public string EditPermission { get; protected set; }
        /// <summary>
        /// The Special Clan Properties are filled only from JSON; SerializeIgnore keeps them out of
        /// the other serializer.
        /// </summary>
        [SerializeIgnore, JsonProperty(PropertyName = "recommendation_score")] public float RecommendationScore { get; protected set; }
        [SerializeIgnore, JsonProperty(PropertyName = "matchmaking_score")] public int MatchmakingScore { get; protected set; }
        [SerializeIgnore, JsonProperty(PropertyName = "days_offline_before_demotion")] public int DaysOfflineBeforeDemotion { get; protected set; }
        [SerializeIgnore, JsonProperty(PropertyName = "recommendation_filter")] public string RecommendationFilter { get; protected set; }
        [JsonProperty(PropertyName = "participations"), SerializeIgnore] public List<string> Participations { get; protected set; }

        /// <summary>Clan visibility</summary>
        [JsonProperty(PropertyName = "visibility"), SerializeIgnore] public ClanVisibility Visibility { get; protected set; }
        /// <summary>Clan Type</summary>
        [SerializeIgnore, JsonProperty(PropertyName = "type")] public ClanType Type { get; protected set; }

        /// <summary>Prefix + FedId</summary>
        [JsonProperty(PropertyName = "id")] public string Id { get; protected set; }
        /// <summary>Clan name</summary>
        [JsonProperty(PropertyName = "name")] public string Name { get; protected set; }
        /// <summary>Clan description</summary>
        [JsonProperty(PropertyName = "description")] public string Description { get; set; }
        /// <summary>Clan Category</summary>
        [JsonProperty(PropertyName = "category")] public string Category { get; protected set; }
        /// <summary>Currency</summary>
        [JsonProperty(PropertyName = "currency")] public int Currency { get; set; }
        /// <summary>Score</summary>
        [JsonProperty(PropertyName = "score")] public long Score { get; set; }
        /// <summary>Inventory</summary>
        [JsonProperty(PropertyName = "inventory")] public Dictionary<string, object> Inventory { get; set; }
        /// <summary>URL to clan avatar</summary>
        [JsonProperty(PropertyName = "avatar")] public string AvatarUrl { get; set; }
        /// <summary>Member count</summary>
        [JsonProperty(PropertyName = "member_count")] public int MemberCount { get; protected set; }
        /// <summary>Maximum number of members this group can contain</summary>
        [JsonProperty(PropertyName = "member_limit", NullValueHandling = NullValueHandling.Ignore)] public int MemberLimit { get; protected set; }
        /// <summary>The owner</summary>
        [JsonProperty(PropertyName = "owner")] public ClanMember Owner { get; protected set; }
        /// <summary>The list of owners</summary>
        [JsonProperty(PropertyName = "owners")] public List<ClanMember> Owners { get; protected set; }
        /// <summary>The list of members.</summary>
        [JsonProperty(PropertyName = "members")] public List<ClanMember> Members { get; protected set; }

        /// <summary>Defines the players interaction with their clan.</summary>
        [JsonProperty(PropertyName = "membership")] public ClanMembership Membership { get; set; }

        /// <summary>Custom parameters</summary>
        public CustomProperties CustomProperties { get; protected set; } = new CustomProperties();
        /// <summary>Caller</summary>
        public Credential Caller { get; internal set; }
        #endregion


        /// <summary>The member of this group that represents the current session.Credential</summary>
        public ClanMember Me => Members.FirstOrDefault(x => x.Credential == Caller || x.FedId == Caller);

        /// <summary>Change delegate used in Changed event.</summary>
        /// <param name="sender">Object that will broadcast the Changed event.</param>
        public delegate void ChangedHandler(Clan sender);
        /// <summary>Changed event.</summary>
        public event ChangedHandler Changed;

        /// <summary>Check if the given credentials or FedId are in the owner list.</summary>
        /// <param name="credential">The credentials to check.</param>
        /// <returns>True if the owner list contains the given credentials or FedId.</returns>
        public bool IsOwner(Credential credential) => Owners.Any(x => x.FedId == credential || x.Credential == credential);

        #endregion

        /// <summary>
        /// The lists start empty, so Me, IsOwner and GetAllMembers can read them before the first
        /// server response.
        /// </summary>
        internal Clan()
        {
            CustomProperties = new CustomProperties();
            Owners = new List<ClanMember>();
            Members = new List<ClanMember>();
        }

        #region Methods

        /// <summary>
        /// Edit clan information (name, category, description, ...)
        /// For a list of modifiable properties please refer to the OnlinePlatform documentation
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="name">The name of the group.</param>
        /// <param name="category">The category of the group.</param>
        /// <param name="description">(OnlinePlatform) The description of the group.</param>
        /// <param name="clanMaxSize">The maximum allowed size of the group.</param>
        /// <param name="membership">The membership settings for the group.</param>
        /// <param name="avatarUrl">The URL of the avatar for the group.</param>
        /// <param name="score">The score for the group.</param>
        /// <param name="matchmakingScore">The matchmaking score for the group.</param>
        /// <param name="recommendationScore">The recomendation score for the group.</param>
        /// <param name="recommendationFilter">The recomendation filter for the group.</param>
        /// <param name="customParams">(Optional) The custom params for the group information.</param>
        /// <returns>The resulting task with no result.</returns>
        public async Task UpdateClan(
            CancellationToken ct,
            string name = null,
            string category = "Clan",
            string description = null,
            int? clanMaxSize = null,
            ClanMembership membership = null,
            string avatarUrl = null,
            long? score = null,
            int? matchmakingScore = null,
            int? recommendationScore = null,
            string recommendationFilter = null,
            CustomProperties customParams = null)
        {
            using (var request = ClanApi.UpdateClan(Session,
                Id,
                name,
                category: category,
                description: description,
                clanMaxSize: clanMaxSize,
                membership: membership,
                avatarUrl: avatarUrl,
                score: score,
                matchmakingScore: matchmakingScore,
                recommendationScore: recommendationScore,
                recommendationFilter: recommendationFilter,
                customParams: customParams))
            {
                // The response body holds the group fields at its top level and is merged into
                // this instance.
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                // The member list is reloaded only when its count no longer matches MemberCount;
                // see GetAllMembers.
                await GetAllMembers(ct);

                // Changed fires only after both the fields and the members are refreshed, so
                // handlers see a consistent clan.
                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Disband the current group.
        /// You cannot call this method if IsOwner(authHandler.CurrentSession.Credetial) returns false.
        /// </summary>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>The resulting task with no result.</returns>
        public async Task DeleteClan(CancellationToken ct)
        {
            using (var request = ClanApi.DeleteClan(Session, Id))
            {
                await Session.JsonRequest(request, ct);
            }
        }

        /// <summary>
        /// Join the current clan with given a memberID
        /// </summary>
        /// <param name="ct">Cancellation Token.</param>
        /// <param name="memberToAdd">The id of the member to add.</param>
        /// <returns>The resulting task with no result.</returns>
        public async Task InviteMember(CancellationToken ct, Credential memberToAdd)
        {
            using (var request = ClanApi.AddMember(Session, Id, memberToAdd))
            {
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                // Here the group sits under a "group" key; a response without it makes
                // PopulateClan fail on null.
                PopulateClan(jOb.Value<JObject>("group"));

                await GetAllMembers(ct);

                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Approve a pending request and give the player a membership.
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="ownerSession">Session of the clan moderator</param>
        /// <param name="requestId">Request id</param>
        public async Task<SocialRequestObject> AcceptPendingRequest(CancellationToken ct, Session ownerSession, string requestId)
        {
            // The request is built with this clan's Session but sent through the moderator's
            // session, which must have the right to approve.
            using (var request = SocialApi.MakeChoiceOnPendingRequest(Session, SocialApi.RequestOperation.accept, requestId))
            {
                var response = await ownerSession.JsonRequest(request, ct);
                var jOb = response?.Token;

                // A null response or body yields null with no refresh and no Changed event.
                if (jOb != null)
                {
                    // The approval body carries the updated group under "group".
                    PopulateClan(jOb.Value<JObject>("group"));

                    await GetAllMembers(ct);

                    Changed?.Invoke(this);

                    return jOb.ToObject<SocialRequestObject>();
                }
            }

            return null;
        }

        /// <summary>
        /// Declines a pending request from a player that would join the clan.
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="ownerSession">Session of the clan moderator</param>
        /// <param name="requestId">Request id</param>
        public async Task<SocialRequestObject> DeclinePendingRequest(CancellationToken ct, Session ownerSession, string requestId)
        {
            using (var request = SocialApi.MakeChoiceOnPendingRequest(Session, SocialApi.RequestOperation.reject, requestId))
            {
                var response = await ownerSession.JsonRequest(request, ct);

                // A decline changes no local state and raises no Changed event.
                return response?.Token?.ToObject<SocialRequestObject>();
            }
        }

        /// <summary>
        /// Remove the specified member from the current clan.
        /// </summary>
        /// <param name="memberToDelete">The member to remove/kick.</param>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>The resulting task with no result.</returns>
        public async Task DeleteMember(Credential memberToDelete, CancellationToken ct)
        {
            using (var request = ClanApi.DeleteMember(Session, Id, memberToDelete))
            {
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                await GetAllMembers(ct);

                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Allows the session's owner to leave the clan
        /// </summary>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>The resulting task with no result.</returns>
        public async Task LeaveClan(CancellationToken ct)
        {
            using (var request = ClanApi.LeaveClan(Session, Id))
            {
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                await GetAllMembers(ct);

                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Add a member to the local cache of members of the clan
        /// if member is null or already in clan, no operation will occur
        /// </summary>
        /// <param name="member">The member to add</param>
        public void AddCachedMember(ClanMember member)
        {
            // Duplicates are matched by FedId only; MemberCount is kept in step so GetAllMembers
            // does not refetch the list on its own.
            if (member != null && !IsInClan(member.FedId))
            {
                Members.Add(member);
                MemberCount += 1;
                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Remove a member to the local cache of members of the clan
        /// if member is null or not in clan, no operation will occur
        /// </summary>
        /// <param name="member">The member to remove</param>
        public void RemoveCachedMember(ClanMember member)
        {
            // A null member looks up a null id and finds nothing, unless a cached member has a
            // null Credential or FedId.
            var cached = GetMember(member?.FedId);

            if (cached != null)
            {
                Members.Remove(cached);
                // MemberCount follows the list so both stay equal.
                MemberCount -= 1;
                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Promote a member In the clan to a owner.
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="member">Member to promote</param>
        /// <param name="ownerSession">Session of the clan's current owner</param>
        public async Task PromoteMemberToOwner(CancellationToken ct, ClanMember member, Session ownerSession)
        {
            // A null member throws here before any request is sent.
            await PromoteMemberToOwner(ct, member.Credential, ownerSession);
        }

        /// <summary>
        /// Promote a member In the clan to a owner.
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="member">Credential of the new owner.</param>
        /// <param name="ownerSession">Session of the current owner</param>
        public async Task PromoteMemberToOwner(CancellationToken ct, Credential member, Session ownerSession)
        {
            // The request is built with the owner's session but sent through this clan's Session.
            using (var request = ClanApi.UpdateClan(ownerSession, Id, addOwners: new List<string> { member }))
            {
                // The response is read as group data and merged like UpdateClan.
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                await GetAllMembers(ct);

                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Demote an owner to a regular member but still in the clan.
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="member">Owner to demote</param>
        /// <param name="ownerSession">Session of the current owner</param>
        public async Task DemoteOwnerToMember(CancellationToken ct, ClanMember member, Session ownerSession)
        {
            await DemoteOwnerToMember(ct, member.Credential, ownerSession);
        }

        /// <summary>
        /// Demote an owner to a regular member but still in the clan.
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="owner">Credential of the old owner</param>
        /// <param name="ownerSession">Session of the current owner</param>
        public async Task DemoteOwnerToMember(CancellationToken ct, Credential owner, Session ownerSession)
        {
            // Same session split as promotion: built with ownerSession, sent with Session.
            using (var request = ClanApi.UpdateClan(ownerSession, Id, removeOwners: new List<string> { owner }))
            {
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                await GetAllMembers(ct);

                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Get all pending requests received to join this clan.
        /// </summary>
        /// <param name="ownerSession">Session of the current owner.</param>
        /// <param name="ct">Cancellation Token</param>
        public async Task<List<SocialRequestObject>> GetPendingRequests(Session ownerSession, CancellationToken ct)
        {
            // The service returns requests for every clan the owner moderates, so only those whose
            // clan Id matches this one are kept; a missing service or null result gives an empty
            // list.
            return (await ownerSession.GetService<SocialService>()?.GetPendingRequests(RequestObjectType.MembershipApproval, ct: ct))?.Where(request => request.Clan?.Id == Id).ToList() ?? new List<SocialRequestObject>();
        }

        /// <summary>
        /// Get all pending requests sent to join a clan
        /// </summary>
        /// <param name="ct">Cancellation Token</param>
        public async Task<List<SocialRequestObject>> GetSentPendingRequests(CancellationToken ct)
        {
            // Only the requests this user sent to this clan are kept; a missing service or null
            // result gives an empty list.
            return (await Session.GetService<SocialService>()?.GetSentPendingRequests(RequestObjectType.MembershipApproval, ct: ct))?.Where(request => request.Clan?.Id == Id).ToList() ?? new List<SocialRequestObject>();
        }

        /// <summary>
        /// Prepare or refresh the cache of the members in this group.
        /// </summary>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>The resulting task with no result.</returns>
        public async Task GetAllMembers(CancellationToken ct)
        {
            // The count from the server is the only staleness check; if the count matches but the
            // members differ, nothing is fetched.
            if (Members.Count != MemberCount)
            {
                // The page size is at least 100 and otherwise one over the member limit, so the
                // whole clan fits in one request; e.g. a limit of 150 asks for 151.
                using (var request = ClanApi.ListMembers(Session, Id, Math.Max(MemberLimit + 1, 100)))
                {
                    var response = await Session.JsonRequest(request, ct);
                    var jArr = response.Token as JArray;

                    var ms = jArr.ToObject<List<ClanMember>>();
                    Members = ms;
                    // MemberCount is reset from the fetched list so the next call skips the
                    // request.
                    MemberCount = ms.Count;
                }
            }
        }

        /// <summary>
        /// Prepare or refresh the list of owners of this group.
        /// </summary>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>The resulting task with no result.</returns>
        public async Task GetOwners(CancellationToken ct)
        {
            // This always fetches, with the same page size rule as GetAllMembers, limited to
            // owners.
            using (var request = ClanApi.ListMembers(Session, Id, Math.Max(MemberLimit + 1, 100), onlyOwners: true))
            {
                var response = await Session.JsonRequest(request, ct);
                var jArr = response.Token as JArray;

                var ms = jArr.ToObject<List<ClanMember>>();
                Owners = ms;
            }
        }
        #endregion

        #region clan configuration
        /// <summary>
        /// Get clan configuration, you can edit it and then Update it to your clan.
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        public async Task<JObject> GetConfiguration(CancellationToken ct)
        {
            using (var request = ClanApi.GetClanConfiguration(Session))
            {
                var response = await Session.JsonRequest(request, ct);
                // Returns null when the body is not a JSON object.
                return response.Token as JObject;
            }
        }

        /// <summary>
        /// Change clan configuration, please use JObject Get Configuration to get the JObject, modify it and then call this function.
        /// </summary>
        /// <param name="ct">Cancellation token</param>
        /// <param name="config">Configuration you have modified.</param>
        public async Task UpdateConfiguration(CancellationToken ct, JObject config)
        {
            using (var request = ClanApi.UpdateClanConfiguration(Session, config))
            {
                await Session.JsonRequest(request, ct);
            }
        }
        #endregion

        /// <summary>Check if credentials or FedId are in the member list.</summary>
        /// <param name="credentialOrFedId">(Optional) The credentials or FedId to check.</param>
        /// <returns>True if and only if credentials and members list are not null and the member list contains the given credentials or FedId.</returns>
        public bool IsInClan(Credential? credentialOrFedId) => Members?.Any(x => x.Credential == credentialOrFedId || x.FedId == credentialOrFedId) ?? false;

        /// <summary>
        /// Get the member corresponding to the given fed id or credential and nickname from the member list.
        /// </summary>
        /// <param name="credentialOrFedId">(Optional) The fed id or credential of the member to search.</param>
        /// <returns>The corresponding member description or null if the credentials or the FedId are null.</returns>
        public ClanMember GetMember(Credential? credentialOrFedId) => Members?.FirstOrDefault(x => x.Credential == credentialOrFedId || x.FedId == credentialOrFedId);

        /// <summary>Fetch a custom field on this Clan</summary>
        /// <param name="ct">ct</param>
        /// <param name="fieldName">fieldName</param>
        /// <param name="defaultValue">Returned if the field is not found</param>
        /// <returns>Returned value with updated system fields</returns>
        public async Task<ObjectResponse<T>> GetField<T>(CancellationToken ct, string fieldName, T defaultValue)
        {
            ObjectResponse<T> response = null;
            using (var request = ClanApi.GetClanField(Session, Id, fieldName))
                try
                {
                    response = await Session.ObjectRequest<T>(request, ct);
                    // The fetched value is merged as if it were a top-level clan field, so
                    // underscore names also land in CustomProperties.
                    UpdateField(fieldName, response.Value);
                    Changed?.Invoke(this);
                }
                catch (OnlineRequestFailedException e) when (e.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    Log.Warning($"Clan field \"{fieldName}\" does not exists");
                    return new ObjectResponse<T>(defaultValue);
                }
                catch (OnlineRequestFailedException e)
                {
                    // Other request failures are logged and the method returns null instead of
                    // throwing.
                    Log.Error($"GetField Error", "Clan", e: e);
                }
            return response;
        }

        /// <summary>Set a custom field on the current Clan's game values</summary>
        /// <param name="fieldName">fieldName</param>
        /// <param name="fieldValue">fieldValue</param>
        /// <param name="ct">ct</param>
        /// <returns>Task</returns>
        public async Task SetField(string fieldName, object fieldValue, CancellationToken ct, EntityTagHeaderValue etag = null, bool loadMembers = true)
        {
            // The value is sent as JSON text, so strings arrive quoted.
            using (var request = ClanApi.SetClanField(Session, Id, fieldName, JsonConvert.SerializeObject(fieldValue)))
            {
                // With an etag the write is conditional through If-Match and the server can reject
                // it when the clan changed since that etag was read.
                if (etag != null)
                    request.Headers.IfMatch.Add(etag);

                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                // Skipping the reload sets MemberCount from the member list the server returned,
                // so a later GetAllMembers will not refetch.
                if (loadMembers)
                    await GetAllMembers(ct);
                else
                    // Still server returns the member list on setField
                    MemberCount = Members.Count;

                Changed?.Invoke(this);
            }
        }
        /// <summary>Increments the value of a field with the given value.</summary>
        /// <param name="fieldName">Name of the field you want to increment</param>
        /// <param name="incrementBy">Value by which the field will be incremented</param>
        /// <param name="ct">ct</param>
        /// <returns>Task</returns>
        public async Task IncrementField(string fieldName, int incrementBy, CancellationToken ct, bool loadMembers = true)
        {
            // Same refresh rules as SetField; the server does the arithmetic, so concurrent
            // increments are not lost on the client.
            using (var request = ClanApi.IncrementClanField(Session, Id, fieldName, incrementBy))
            {
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                if (loadMembers)
                    await GetAllMembers(ct);
                else
                    // Still server returns the member list on setField
                    MemberCount = Members.Count;

                Changed?.Invoke(this);
            }
        }
        /// <summary>Decrements the value of a field with the given value.</summary>
        /// <param name="fieldName">Name of the field you want to decrement</param>
        /// <param name="decrementBy">Value by which the field will be decremented</param>
        /// <param name="ct">ct</param>
        public async Task DecrementField(string fieldName, int decrementBy, CancellationToken ct, bool loadMembers = true)
        {
            // Same refresh rules as IncrementField.
            using (var request = ClanApi.DecrementClanField(Session, Id, fieldName, decrementBy))
            {
                var response = await Session.JsonRequest(request, ct);
                var jOb = response.Token as JObject;

                PopulateClan(jOb);

                if (loadMembers)
                    await GetAllMembers(ct);
                else
                    // Still server returns the member list on setField
                    MemberCount = Members.Count;

                Changed?.Invoke(this);
            }
        }

        /// <summary>Update custom fields for a member, only new and changed fields will be updated.<br/>Custom member fields are used for user-set custom variables, game states etc.</summary>
        /// <param name="member">The member</param>
        /// <param name="newCustomProperties">(Optional) Set/Replace these fields </param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Task</returns>
        public async Task UpdateMemberCustomFields(ClanMember member, CustomProperties newCustomProperties, CancellationToken ct)
        {
            // This is the member's own object, so the merge below changes it in place even before
            // the request succeeds.
            var newProperties = member.CustomProperties;

            // Only keys present in the new set are added or replaced; keys the member already had
            // stay as they are.
            newCustomProperties.ForEach(x => newProperties.AddOrReplace(x.Key, x.Value));

            using (var request = ClanApi.MemberUpdateCustomFields(Session, Id, member.Credential, newProperties))
            {
                // This goes through Federation.SendRequest, and the response is not read.
                await this.Session.Federation.SendRequest(request, ct);

                member.CustomProperties = newProperties;

                Changed?.Invoke(this);
            }
        }

        private void PopulateClan(JObject data)
        {
            // Populate overwrites only the fields present in data and leaves the others as they
            // were.
            data.Populate(this);

            // All Custom Properties start with _
            foreach (var x in data.Properties().Where(x => x.Name.StartsWith("_")))
                CustomProperties.AddOrReplace(x.Name, x.Value.ToObject<object>());
        }

        private void UpdateField(string fieldName, object fieldValue)
        {
            // Wrapping one field as an object lets it reuse the same merge path as a full server
            // response.
            var data = new JObject(new JProperty(fieldName, fieldValue));

            PopulateClan(data);
        }

        public override int GetHashCode()
        {
            // Throws when Id is null, as with a clan that was never populated.
            return Id.GetHashCode();
        }
    }
}

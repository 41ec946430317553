/*
 * Manages the current user's clan on top of the online clan service: creating, updating, joining,
 * leaving, handling join requests and members, and fetching or searching clans. Each public
 * operation either forwards through RemoteRequest or runs a protected Server method that calls the
 * services, saves the standard profile and logs failures. The profile's Clan and PendingClan
 * fields hold the stored membership. SetClanInProfile followed by ResetClanServer keeps them in
 * step with the Clan property. On the server, alert handlers apply wall posts to cached members
 * and drop cached join requests.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.OnlinePlatform;
    using Ixtarex.Templates;
    using Ixtarex.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Clan online service wrapper
    /// </summary>
    [Component("Online Platform/Social/Clan")]
    public class ClanComponent : ClanBaseComponent
    {
        /// <summary>
        /// Handler shape shared by the clan events below: the component itself is passed as sender
        /// along with the payload, such as the reloaded Clan or a received wall post.
        /// </summary>
        public delegate void ClanEventHandler<TEventArgs>(ClanComponent sender, TEventArgs data);

        /// <summary>
        /// This event is called once anything has been changed in the current Clan.
        /// </summary>
        public event ClanEventHandler<Clan> ClanReloaded;
        /// <summary>
        /// This event is called once user is kicked from clan
        /// </summary>
        public event ClanEventHandler<Clan> KickedFromClan;
        /// <summary>
        /// This event is called when the server receives & validates a ClanWallPost
        /// </summary>
        public event ClanEventHandler<ClanWallPost> ClanWallPostReceived;
        /// <summary>
        /// Raised from ReloadClanServer when the profile still holds a pending request but the
        /// fetched clan now lists the user, after the profile has been switched to that clan.
        /// </summary>
        public event ClanEventHandler<Clan> ClanJoinRequestAccepted;
        /// <summary>
        /// Raised from ReloadClanServer when a pending request is found declined, expired or no
        /// longer among the clan's sent requests; the profile reference is already cleared when it
        /// fires.
        /// </summary>
        public event ClanEventHandler<Clan> ClanJoinRequestDeclined;
        /// <summary>
        /// Raised on the server when a group request alert arrives, right after the pending request
        /// cache is dropped so the next GetPendingRequests call fetches fresh data.
        /// </summary>
        public event EventHandler ClanJoinRequestReceived;

        /// <summary>
        /// Time between pending request fetch
        /// </summary>
        public int PendingJoinRequestCacheExpiration { get; set; } = 300;
        public int SearchCacheExpiration { get; set; } = 300;
        /// <summary>
        /// Seconds used in three ways: the throttle window of ReloadClan and ReloadClanServer, and
        /// the lifetime passed to both caches in Init. With the default 60, an unforced reload 30
        /// seconds after the last stamp returns TooManyReload.
        /// </summary>
        public int ClanCacheExpiration { get; set; } = 60;
        /// <summary>
        /// Age in days after which ReloadClanServer drops a pending join request from the profile.
        /// With 7, a request created eight days ago counts as expired and is cleared as declined.
        /// </summary>
        public int DaysBeforeAutomaticallyCancelingJoinRequests { get; set; } = 7;
        /// <summary>
        /// Checked only when attaching the NewAlert handler in InitAlertsAsync and OnStart; OnStop
        /// detaches the handler regardless of it.
        /// </summary>
        protected bool ListenToAlerts { get; set; } = true;

        /// <summary>
        /// UTC time of the last clan load, create or join that stamped it. It starts at
        /// DateTime.MinValue, so the first throttle check passes.
        /// </summary>
        public DateTime LastReloadClan
        {
            get => _lastReloadClan;
            // Goes through NotifySet like Clan, so a change passes through the same notification
            // path.
            protected set => NotifySet(ref _lastReloadClan, value);
        }
        /// <summary>
        /// Create and update calls each hand their task method to RunTask on these holders instead
        /// of awaiting the task method directly.
        /// </summary>
        SharedTask<ClanOperationResult> createClanSharedTask = new SharedTask<ClanOperationResult>();
        SharedTask<ClanOperationResult> updateClanSharedTask = new SharedTask<ClanOperationResult>();

        /// <summary>
        /// Determine if user has or is owner of/a Clan
        /// </summary>
        public bool HasClan => Clan != null;

        /// <summary>
        /// The clan that user belongs to, if has one.
        /// </summary>
        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.StreamCompare)]
        public Clan Clan
        {
            get => _clan;
            // ResetClanServer is where this is assigned, which keeps the Changed subscription
            // attached to the current clan only.
            protected set => NotifySet(ref _clan, value);
        }

        /// <summary>
        /// Holds individually fetched clans; GetClan answers from it before any remote call, and
        /// most server paths add the clans they load.
        /// </summary>
        protected ClanCache Cache { get; set; }
        /// <summary>
        /// Holds search results; SearchClans can return a random sample from it for unconstrained
        /// searches.
        /// </summary>
        protected SearchClanCache SearchCache { get; set; }

        Clan _clan;
        DateTime _lastReloadClan = DateTime.MinValue;

        /// <summary>
        /// Cached join requests for the owned clan, paired with the UTC time the entry expires.
        /// Null means nothing is cached, and a group request alert resets it to null.
        /// </summary>
        Tuple<DateTime, List<SocialRequestObject>> cachedPendingRequests = null;
        FastRandom random = new FastRandom();
        /// <summary>
        /// Read by ReloadClanServer to treat a pending request as declined; it is reset to false
        /// there once used.
        /// </summary>
        bool pendingRequestWasDeclined = false;

        /// <summary>
        /// Creation time of the newest wall post already processed by OnWallPostReceived. It starts
        /// at the default DateTime, so the first batch handles every post that has extra fields.
        /// </summary>
        DateTime lastHandledAlert;

        /// <summary>
        /// Synchronized property naming the clan the user was found removed from; GetClanServer
        /// sets it. OnStop clears it, so assigning the same clan again later counts as a change.
        /// </summary>
        [SyncReliable(false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        [TemplateIgnore]
        protected Clan NotifyKickedFrom
        {
            get => _notifyKickedFrom;
            set
            {
                // KickedFromClan fires only when NotifySet reports a change and the new value is
                // not null, so clearing to null never raises it.
                if (NotifySet(ref _notifyKickedFrom, value))
                {
                    if (value != null)
                    {
                        KickedFromClan?.Invoke(this, _notifyKickedFrom);
                    }
                }
            }
        }
        Clan _notifyKickedFrom = null;

        protected override void Init()
        {
            base.Init();
            // Both caches receive the value of ClanCacheExpiration at the moment Init runs. That
            // property must therefore be set before Init to affect them.
            Cache = new ClanCache(ClanCacheExpiration);
            SearchCache = new SearchClanCache(ClanCacheExpiration);
        }
        protected override async Task InitAsync(CancellationToken ct)
        {
            // Startup loading and alert wiring happen only on the server side.
            if (World.IsServer == true)
            {
                try
                {
                    // force skips the TooManyReload check so the clan is always looked up at
                    // startup.
                    await ReloadClanServer(ct, true);
                    ct.ThrowIfCancellationRequested();
                    // Alert subscription runs in the background on the component's own token, so
                    // InitAsync does not wait for the messaging lookup.
                    InitAlertsAsync(CancellationToken).FireAndForgetTask();
                }
                catch (OperationCanceledException)
                {
                    // Not an error at this point
                }
                catch (Exception)
                {
                    // Errors are already handled
                }
            }
            // Runs on every path, including after a cancelled or failed reload, because both
            // exceptions are swallowed above.
            await base.InitAsync(ct);
        }
        public override void OnStart()
        {
            base.OnStart();
            if (World.IsServer == true && IsInitialized)
            {
                // Uses the synchronous lookup, while InitAlertsAsync uses the async one; both
                // attach the same handler.
                var alerts = World.GetMessaging()?.GetUserComponent<AlertsComponent>(Session.FedId);
                if (alerts != null && ListenToAlerts)
                {
                    // Removing before adding keeps a single subscription even when InitAlertsAsync
                    // has already attached the handler.
                    alerts.NewAlert -= Alerts_NewAlertServer;
                    alerts.NewAlert += Alerts_NewAlertServer;
                }
            }
        }
        public override void OnStop()
        {
            base.OnStop();
            if (World.IsServer == true && IsInitialized)
            {
                var alerts = World.GetMessaging()?.GetUserComponent<AlertsComponent>(Session.FedId);
                if (alerts != null)
                {
                    alerts.NewAlert -= Alerts_NewAlertServer;
                }
            }
            // Clearing the kicked-from clan lets a later kick from the same clan raise
            // KickedFromClan again after a restart.
            NotifyKickedFrom = null;
        }
        private void Clan_ChangedServer(Clan sender)
        {
            // A change inside the current clan object only asks for a synchronization pass;
            // ResetClanServer attaches and detaches this handler.
            World.GetSynchronization().RequestSynchronization();
        }
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Nothing happens while inactive; otherwise every property change ends with a
            // synchronization request.
            if (Active)
            {
                if (propertyName == nameof(Clan))
                {
                    if (World.IsServer == true)
                    {
                        // On the server a new clan can change the alert targets, so they are
                        // recomputed in the background and alerts reload when they differ.
                        ReloadAlerts().FireAndForgetTask();
                    }
                    else if (Cache != null && Clan != null)
                    {
                        // Elsewhere the received clan goes into the local cache, so GetClan can
                        // answer for it without a remote call.
                        Cache.AddOrReplace(Clan);
                    }
                    // Raised whenever Clan changes while active, including when it becomes null.
                    ClanReloaded?.Invoke(this, Clan);
                }
                World.GetSynchronization().RequestSynchronization();
            }
        }

        /// <summary>
        /// Verify if all conditions for manupulating clans are all by user
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="description"></param>
        /// <param name="nameRequired"></param>
        /// <returns></returns>
        protected async Task<PreConditionsResult> CheckPreConditions(CancellationToken ct, string name, string category, string description = null, bool nameRequired = true)
        {
            // Inputs are trimmed first, and the trimmed values travel in every result, so callers
            // should use the result fields rather than their own arguments. A null name becomes an
            // empty string, so the length checks never see null.
            name = name?.Trim() ?? "";
            category = category?.Trim();
            description = description?.Trim();
            var success = new PreConditionsResult() { Result = ClanOperationResult.Success, Name = name, Category = category, Description = description };

            if (nameRequired && string.IsNullOrEmpty(name))
            {
                return new PreConditionsResult() { Result = ClanOperationResult.BlankName, Name = name, Category = category, Description = description };
            }
            // With a required name, fewer than two characters fails. For updates an empty name
            // means no rename and passes, but a single character fails. For example, " A " trims
            // to "A" and gives NameTooShort in both modes.
            if (nameRequired && name.Length < 2 || (!nameRequired && name.Length == 1))
            {
                return new PreConditionsResult() { Result = ClanOperationResult.NameTooShort, Name = name, Category = category, Description = description };
            }
            // Category is checked after the name, so a blank name is reported before a missing
            // category.
            if (string.IsNullOrEmpty(category))
            {
                return new PreConditionsResult() { Result = ClanOperationResult.InvalidCategory, Name = name, Category = category, Description = description };
            }

            // The session is checked only after the input checks, so bad input is reported even
            // without a session.
            if (Session == null)
            {
                return new PreConditionsResult() { Result = ClanOperationResult.SessionIsNull, Name = name, Category = category, Description = description };
            }
            // The profanity and duplicate-name checks run only when this side is not a server
            // slave.
            if (!World.GetSynchronization().IsServerSlave)
            {
                // The name joins the profanity text only when it is non-empty and differs from the
                // current clan's name. Updating "Wolves" with name "Wolves" and description
                // "Hunters" filters just "Hunters"; a new name "Wolf" gives "Wolf Hunters".
                var nameChanged = Clan?.Name != name && !string.IsNullOrEmpty(name);
                var tempName = nameChanged ? name : "";
                tempName = $"{tempName} {description}".Trim();// Profanity check on both name and description combined

                // With nothing to filter, the storage and profanity services are not looked up at
                // all.
                if (tempName != "")
                {
                    var storageService = Session.GetService<StorageService>();
                    var profanity = Session.GetService<ProfanityService>();
                    if (storageService == null || profanity == null)
                    {
                        return new PreConditionsResult() { Result = ClanOperationResult.ServiceOrComponentIsNull, Name = name, Category = category, Description = description };
                    }
                    var standardProfile = await storageService.GetProfile().GetStandardProfile(ct);
                    ct.ThrowIfCancellationRequested();
                    // The profile's language selects the filter language; when no profile is
                    // loaded, an empty language value is passed.
                    var result = await profanity.FilterMessage(standardProfile?.Language ?? "", tempName, ct);
                    ct.ThrowIfCancellationRequested();
                    if (result.HasBadWords)
                    {
                        return new PreConditionsResult() { Result = ClanOperationResult.ProfanityCheckFailed, Name = name, Category = category, Description = description };
                    }
                }
                var nameLower = name.ToLower();
                // Searches the same category with the name as keywords and a limit of 1, so only
                // the first hit is compared; the search also refills SearchCache. With an empty
                // name, the search falls back to the unconstrained category listing.
                var clans = await SearchClansServer(ct, category, name, int.MinValue, null, int.MinValue, 1);
                ct.ThrowIfCancellationRequested();

                // Case is ignored and the user's own clan is skipped. Renaming "Wolves" to
                // "wolves" passes when the search returns the user's own clan, while creating
                // "wolves" beside another clan named "Wolves" fails.
                if (clans.Any((x) => x.Name.ToLower() == nameLower && x.Id != Clan?.Id))
                {
                    return new PreConditionsResult() { Result = ClanOperationResult.ClanWithSameNameExists, Name = name, Category = category, Description = description };
                }
            }
            // Otherwise we want the logged in user to handle failing conditions (like ClanWithSameNameExists)
            return success;
        }

        /// <summary>
        /// Obtain clan of current user.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<ClanOperationResult> ReloadClan(CancellationToken ct)
        {
            // Same throttle as ReloadClanServer, checked before any forwarding, so a throttled
            // call never leaves this side.
            if (DateTime.UtcNow < LastReloadClan.AddSeconds(ClanCacheExpiration))
            {
                return ClanOperationResult.TooManyReload;
            }
            // Pattern shared by the public operations: when ShouldInvoke is set, the arguments go
            // through InvokeAsync and the returned object is cast back. Otherwise the server
            // implementation runs here, and any exception is logged and reported as Failed.
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct);
            }
            var result = ClanOperationResult.Failed;
            try
            {
                // Not forced, so the server implementation repeats the throttle check against its
                // own LastReloadClan.
                result = await ReloadClanServer(ct);
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Create a new clan owned by current user
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="description"></param>
        /// <param name="clanMaxSize"></param>
        /// <param name="membership"></param>
        /// <param name="avatarUrl"></param>
        /// <param name="matchmakingScore"></param>
        /// <param name="recommendationScore"></param>
        /// <param name="recommendationFilter"></param>
        /// <param name="customParams"></param>
        /// <returns></returns>
        public async Task<ClanOperationResult> CreateClan(CancellationToken ct, string name, string category = "Clan", string description = null, int clanMaxSize = 15, ClanMembership membership = null, string avatarUrl = null, int matchmakingScore = int.MinValue, int recommendationScore = int.MinValue, string recommendationFilter = "", CustomProperties customParams = null)
        {
            // The task method is passed as a lambda to RunTask rather than started here; the
            // arguments, including ct, are captured from this call.
            return await createClanSharedTask.RunTask(() => CreateClanTask(ct, name, category, description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams));
        }
        /// <summary>
        /// Create a new clan owned by current user
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="description"></param>
        /// <param name="clanMaxSize"></param>
        /// <param name="membership"></param>
        /// <param name="avatarUrl"></param>
        /// <param name="matchmakingScore"></param>
        /// <param name="recommendationScore"></param>
        /// <param name="recommendationFilter"></param>
        /// <param name="customParams"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        async Task<ClanOperationResult> CreateClanTask(CancellationToken ct, string name, string category, string description, int clanMaxSize, ClanMembership membership, string avatarUrl, int matchmakingScore, int recommendationScore, string recommendationFilter, CustomProperties customParams = null)
        {
            var result = ClanOperationResult.Failed;
            // Preconditions run before deciding whether to forward, so invalid input is rejected
            // without a remote call.
            var preResult = await CheckPreConditions(ct, name, category, description);
            ct.ThrowIfCancellationRequested();
            if (preResult.Result != ClanOperationResult.Success)
            {
                return preResult.Result;
            }
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct, name, category, description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams);
            }
            try
            {
                // Uses the trimmed values from the precondition result. The score argument is
                // null, and int.MinValue scores are turned into null inside CreateClanServer.
                result = await CreateClanServer(ct, preResult.Name, preResult.Category, preResult.Description, clanMaxSize, membership, avatarUrl, null, matchmakingScore, recommendationScore, recommendationFilter, customParams);
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Update clan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="clanMaxSize"></param>
        /// <param name="membership"></param>
        /// <param name="avatarUrl"></param>
        /// <param name="matchmakingScore"></param>
        /// <param name="recommendationScore"></param>
        /// <param name="recommendationFilter"></param>
        /// <param name="customParams"></param>
        /// <returns></returns>
        public async Task<ClanOperationResult> UpdateClan(CancellationToken ct, string name = null, string description = null, int clanMaxSize = -1, ClanMembership membership = null, string avatarUrl = null, int matchmakingScore = int.MinValue, int recommendationScore = int.MinValue, string recommendationFilter = "", CustomProperties customParams = null)
        {
            // Same RunTask routing as CreateClan, on its own holder.
            return await updateClanSharedTask.RunTask(() => UpdateClanTask(ct, name, description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams));
        }
        [Remote(RemoteAttribute.Permission.Client)]
        async Task<ClanOperationResult> UpdateClanTask(CancellationToken ct, string name, string description, int clanMaxSize, ClanMembership membership, string avatarUrl, int matchmakingScore, int recommendationScore, string recommendationFilter, CustomProperties customParams = null)
        {
            var result = ClanOperationResult.Failed;
            // Without a clan there is nothing to update, and Failed is returned before any check.
            if (Clan == null)
            {
                return result;
            }
            // Passes the current clan's category and nameRequired false, so an empty name keeps
            // the existing name and the duplicate search runs in that category.
            var preResult = await CheckPreConditions(ct, name, Clan.Category, description, false);
            if (CancellationToken.IsCancellationRequested)
            {
                return result;
            }
            if (preResult.Result != ClanOperationResult.Success)
            {
                return preResult.Result;
            }
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                // Forwarded with the trimmed name and description from the precondition result.
                return (ClanOperationResult)await request.InvokeAsync(ct, preResult.Name, preResult.Description, clanMaxSize, membership, avatarUrl, matchmakingScore, recommendationScore, recommendationFilter, customParams);
            }
            try
            {
                // Category is passed as null, and a clanMaxSize of -1, or any value below 1,
                // becomes null inside UpdateClanServer.
                result = await UpdateClanServer(ct, preResult.Name, null, preResult.Description, clanMaxSize, membership, avatarUrl, null, matchmakingScore, recommendationScore, recommendationFilter, customParams);
                if (CancellationToken.IsCancellationRequested)
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Remove current user from clan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="leaveAllGroups">Also leave all possible social groups</param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<ClanOperationResult> LeaveClan(CancellationToken ct, bool leaveAllGroups)
        {
            var result = ClanOperationResult.Failed;
            // Returns Failed without forwarding when no clan is known on this side, even if
            // leaveAllGroups is true.
            if (Clan == null)
            {
                return result;
            }
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct, leaveAllGroups);
            }
            try
            {
                result = await LeaveClanServer(ct, leaveAllGroups);
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Join an existing Clan.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="clanId"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<ClanOperationResult> JoinClan(CancellationToken ct, string clanId)
        {
            // No local check runs before forwarding; all handling happens in JoinClanServer.
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct, clanId);
            }
            var result = ClanOperationResult.Failed;
            try
            {
                result = await JoinClanServer(ct, clanId);
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Prefetch join requests for current clan
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<List<SocialRequestObject>> GetPendingRequests(CancellationToken ct)
        {
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (List<SocialRequestObject>)await request.InvokeAsync(ct);
            }
            try
            {
                // Only the owner of a clan whose membership is not Open gets requests; everyone
                // else receives an empty list, as does any failure.
                if (Clan?.IsOwner(Clan.Caller) == true && Clan.Membership != ClanMembership.Open)
                {
                    // Refetches when nothing is cached or the expiry time has passed. With the
                    // default 300 seconds, calls within five minutes of a fetch get the cached
                    // list.
                    if (cachedPendingRequests == null || cachedPendingRequests.Item1 < DateTime.UtcNow)
                    {
                        var requests = await Clan.GetPendingRequests(Session, ct);
                        ct.ThrowIfCancellationRequested();
                        // The cached copy keeps one entry per Id, while this call returns the list
                        // as the clan gave it.
                        cachedPendingRequests = Tuple.Create(DateTime.UtcNow.AddSeconds(PendingJoinRequestCacheExpiration), requests.DistinctBy(x => x.Id).ToList());
                        return requests;
                    }
                    else
                    {
                        return cachedPendingRequests.Item2;
                    }
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return new List<SocialRequestObject>();
        }

        /// <summary>
        /// Decline a specific pending request for join clan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<ClanOperationResult> DeclinePendingRequest(CancellationToken ct, string requestId)
        {
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct, requestId);
            }
            try
            {
                var result = await DeclinePendingRequestServer(ct, requestId);
                // The handled request is dropped from the cached list so later calls within the
                // cache window do not show it again; this happens whatever result the server call
                // gave.
                cachedPendingRequests?.Item2.RemoveAll(x => x.Id == requestId);
                return result.Result;
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return ClanOperationResult.Failed;
        }
        /// <summary>
        /// Accept a specific pending request for join clan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<ClanOperationResult> AcceptPendingRequest(CancellationToken ct, string requestId)
        {
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct, requestId);
            }
            try
            {
                var result = await AcceptPendingRequestServer(ct, requestId);
                // Same cache trimming as for declines.
                cachedPendingRequests?.Item2.RemoveAll(x => x.Id == requestId);
                return result.Result;
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return ClanOperationResult.Failed;
        }

        /// <summary>
        /// Invite another player to Clan.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="memberCredential"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<ClanOperationResult> InviteMember(CancellationToken ct, Credential memberCredential)
        {
            var result = ClanOperationResult.Failed;
            // Without a local clan, Failed is returned before forwarding.
            if (Clan == null)
            {
                return result;
            }
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct, memberCredential);
            }
            try
            {
                // Ownership is checked only on the side that runs the server call; a non-owner
                // gets Failed without an error.
                if (Clan?.IsOwner(Clan.Caller) == true)
                {
                    result = await InviteMemberServer(ct, memberCredential);
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Kick or remove a member from clan.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="memberCredential"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<ClanOperationResult> KickMember(CancellationToken ct, Credential memberCredential)
        {
            var result = ClanOperationResult.Failed;
            if (Clan == null)
            {
                return result;
            }
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (ClanOperationResult)await request.InvokeAsync(ct, memberCredential);
            }
            try
            {
                // Only the clan owner can kick; for anyone else the result stays Failed.
                if (Clan?.IsOwner(Clan.Caller) == true)
                {
                    result = await KickMemberServer(ct, memberCredential);
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Retrieve an existing Clan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="clanId"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<GetClanResult> GetClan(CancellationToken ct, string clanId)
        {
            // An empty id returns the default result without touching the cache or the remote
            // side.
            if (string.IsNullOrEmpty(clanId))
            {
                return GetClanResult.Default;
            }
            // The cache is consulted first, so a cached clan is returned as Success for as long as
            // the cache holds it.
            var clan = Cache.GetClan(clanId);
            if (clan != null)
            {
                return new GetClanResult() { Clan = clan, Result = ClanOperationResult.Success };
            }
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                var result = (GetClanResult)await request.InvokeAsync(ct, clanId) ?? GetClanResult.Default;
                if (result.Clan != null)
                {
                    // The calling side caches clans fetched remotely, so repeated lookups stay
                    // local.
                    Cache.AddOrReplace(result.Clan);
                }
                return result;
            }
            var clanResult = GetClanResult.Default;
            try
            {
                // isMyClan is false; GetClanServer still treats the id as the user's clan when it
                // matches the current Clan.
                clanResult = await GetClanServer(ct, Session, clanId, false);
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return clanResult;
        }

        /// <summary>
        /// Search clans
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="category"></param>
        /// <param name="keywords"></param>
        /// <param name="recommendationScore"></param>
        /// <param name="recommendationFilter"></param>
        /// <param name="matchmakingScore"></param>
        /// <returns></returns>
        [Remote(RemoteAttribute.Permission.Client)]
        public async Task<List<Clan>> SearchClans(CancellationToken ct, string category, string keywords = null, int recommendationScore = int.MinValue, string recommendationFilter = null, int matchmakingScore = int.MinValue)
        {
            // Category is required; without it an empty list is returned.
            if (string.IsNullOrEmpty(category))
            {
                return new List<Clan>();
            }
            // An unconstrained search has no keywords, no complete recommendation pair and no
            // matchmaking score. It may be answered with up to 100 random clans from SearchCache.
            // A recommendation score with a null filter still counts as unconstrained.
            if ((string.IsNullOrWhiteSpace(keywords) && !(recommendationScore != int.MinValue && recommendationFilter != null) && matchmakingScore == int.MinValue))
            {
                var cachedResult = SearchCache.TakeRandom(100, !SceneExtentions.IsServer(World));
                if (cachedResult != null)
                {
                    return cachedResult;
                }
            }
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                var result = (List<Clan>)await request.InvokeAsync(ct, category, keywords, recommendationScore, recommendationFilter, matchmakingScore);
                if (result != null)
                {
                    // Forwarded results are stored on this side, so later unconstrained searches
                    // can sample them.
                    SearchCache.AddOrReplace(result);
                }
                // A null forwarded result is returned as null, while the other failure paths
                // return empty lists.
                return result;
            }
            try
            {
                return await SearchClansServer(ct, category, keywords, recommendationScore, recommendationFilter, matchmakingScore);
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return new List<Clan>();
        }
        #region // Server implementation
        /// <summary>
        /// Exactly what ReloadClan did before, this implementation cares about behind-the-scene actions.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> ReloadClanServer(CancellationToken ct, bool force = false)
        {
            if (!IsConnected)
            {
                return ClanOperationResult.NotConnected;
            }
            // force skips the throttle. Internal callers pass it at startup, after alerts, after
            // not-found errors and while cancelling pending requests.
            if (!force)
            {
                if (DateTime.UtcNow < LastReloadClan.AddSeconds(ClanCacheExpiration))
                {
                    return ClanOperationResult.TooManyReload;
                }
            }
            var result = ClanOperationResult.Failed;
            try
            {
                var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();
                var clanId = profile?.Clan;
                // A pending join request takes precedence over the stored clan id, so the
                // requested clan is loaded to see what happened to the request.
                var pendingClan = profile?.PendingClan;
                if (pendingClan != null)
                {
                    clanId = pendingClan.Id;
                }
                if (!string.IsNullOrEmpty(clanId))
                {
                    // The clan counts as the user's own only when no request is pending.
                    // GetClanServer itself sets Clan when the fetched clan lists the user.
                    var clanResult = await GetClanServer(ct, Session, clanId, pendingClan == null);
                    ct.ThrowIfCancellationRequested();
                    if (clanResult.Clan == null)
                    {
                        return ClanOperationResult.Failed;
                    }
                    if (clanResult.Result != ClanOperationResult.Success)
                    {
                        return clanResult.Result;
                    }
                    result = ClanOperationResult.Success;

                    // Reached only for pending requests. HasClan is true here when GetClanServer
                    // found the user among the members, meaning the request was accepted.
                    if (clanResult.Result == ClanOperationResult.Success && pendingClan != null)
                    {
                        result = ClanOperationResult.Success;
                        if (HasClan)
                        {
                            await SetClanInProfile(ct, profile, clanResult.Clan);
                            ClanJoinRequestAccepted?.Invoke(this, clanResult.Clan);
                        }
                        else
                        {
                            //Join request was declined or canceled, so remove reference to requested clan in user profile.
                            var expire = pendingClan.Created.AddDays(DaysBeforeAutomaticallyCancelingJoinRequests);
                            // Example: with the default 7 days, a request created eight days ago
                            // is expired and is cleared like a declined one.
                            var isExpired = expire < DateTime.UtcNow;
                            if (pendingRequestWasDeclined || isExpired)
                            {
                                pendingRequestWasDeclined = false;
                                await SetClanInProfile(ct, profile, null);
                                ClanJoinRequestDeclined?.Invoke(this, clanResult.Clan);
                            }
                            else if ((await clanResult.Clan.GetSentPendingRequests(CancellationToken)).Any(x => x.Id == pendingClan.RequestId))
                            {
                                // The request is still among the clan's sent pending requests, so
                                // the profile keeps it and alert targets are refreshed to follow
                                // the requested clan.
                                result = ClanOperationResult.WaitingRequestApproval;
                                ReloadAlerts().FireAndForgetTask();
                            }
                            else
                            {
                                //User can still be considered declined on client, so call the event.
                                await SetClanInProfile(ct, profile, null);
                                ClanJoinRequestDeclined?.Invoke(this, clanResult.Clan);
                            }
                        }
                    }
                    // Only the clan id path stamps the reload time; a profile without any clan
                    // leaves it unchanged.
                    LastReloadClan = DateTime.UtcNow;
                }
                else
                {
                    // With no clan and no request, the current clan is dropped and the result
                    // stays Failed.
                    ResetClanServer(null);
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Creates a new clan owned by current user.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="description"></param>
        /// <param name="clanMaxSize"></param>
        /// <param name="membership"></param>
        /// <param name="avatarUrl"></param>
        /// <param name="score"></param>
        /// <param name="matchmakingScore"></param>
        /// <param name="recommendationScore"></param>
        /// <param name="recommendationFilter"></param>
        /// <param name="customParams"></param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> CreateClanServer(CancellationToken ct, string name, string category, string description, int clanMaxSize, ClanMembership membership, string avatarUrl = null, int? score = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null)
        {
            var result = ClanOperationResult.Failed;
            try
            {
                var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();
                // Any pending join request is cancelled first; false means cancelling revealed
                // that the user is already in a clan.
                if (await CancelSentPendingJoinRequestServer(ct, profile))
                {
                    // A profile that still references a clan blocks creation.
                    if (!string.IsNullOrEmpty(profile.Clan))
                    {
                        return ClanOperationResult.MaximumNumberOfClansAttained;
                    }
                    // int.MinValue scores mean not set and are sent as null; score stays null
                    // because CreateClanTask passes null.
                    var clan = await Session.GetService<ClanService>().CreateClan(
                        ct,
                        name,
                        category,
                        description,
                        clanMaxSize,
                        membership,
                        null,
                        null,
                        avatarUrl,
                        score == int.MinValue ? null : score,
                        matchmakingScore == int.MinValue ? null : matchmakingScore,
                        recommendationScore == int.MinValue ? null : recommendationScore,
                        recommendationFilter,
                        customParams);
                    ct.ThrowIfCancellationRequested();
                    if (clan != null)
                    {
                        // The profile is saved with the new id and any pending request cleared
                        // before Clan switches to the new clan.
                        await SetClanInProfile(ct, profile, clan);
                        LastReloadClan = DateTime.UtcNow;
                        result = ClanOperationResult.Success;
                    }
                }
                else if (HasClan)
                {
                    result = ClanOperationResult.MaximumNumberOfClansAttained;
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Join an existing clan. same as ClanComponent.JoinClan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="clanId"></param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> JoinClanServer(CancellationToken ct, string clanId)
        {
            var result = ClanOperationResult.Failed;
            try
            {
                var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();

                // Same pending-request guard as CreateClanServer.
                if (await CancelSentPendingJoinRequestServer(ct, profile))
                {
                    var joinResult = await Session.GetService<ClanService>().JoinClan(ct, clanId);
                    if (joinResult == null)
                    {
                        return result;
                    }
                    // Status 200 means the user joined directly. The clan is fetched as the user's
                    // own and saved in the profile, and a Joined wall post is sent in the
                    // background.
                    if (joinResult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        try
                        {
                            var clan = await Session.GetService<ClanService>().GetClan(ct, clanId, true);
                            if (clan != null)
                            {
                                await SetClanInProfile(ct, profile, clan);
                                LastReloadClan = DateTime.UtcNow;
                                SendWallNotificationServer(ct, clan, ClanNotifictionType.Joined).FireAndForgetTask();
                                result = ClanOperationResult.Success;
                            }
                        }
                        catch (Exception e)
                        {
                            // If the follow-up fetch or save throws, the local clan is cleared and
                            // the result stays Failed.
                            ResetClanServer(null);
                            LogGeneric(e);
                        }
                    }
                    else if (joinResult.StatusCode == System.Net.HttpStatusCode.Accepted)
                    {
                        // in this scenario the clan is marked as private, I have to wait for a response on user request, aka accept
                        var requestId = Json.Load(await joinResult.GetMessage()).Value<string>("id");
                        // Status 202 means approval is needed. The request id read from the
                        // response body is stored as the profile's pending clan with no clan id,
                        // and alert targets are reset to the requested clan. A missing id leaves
                        // the result Failed.
                        if (!string.IsNullOrEmpty(requestId))
                        {
                            await SetClanInProfile(ct, profile, null, new StandardProfile.RequestedClan(clanId, requestId));
                            ReloadAlerts().FireAndForgetTask();
                            result = ClanOperationResult.WaitingRequestApproval;
                        }
                    }
                }
                else if (HasClan)
                {
                    // Currently already in a clan
                    if (Clan.Id != clanId)
                    {
                        // Already a member: joining the same clan reports Success, and any other
                        // clan reports MaximumNumberOfClansAttained.
                        result = ClanOperationResult.MaximumNumberOfClansAttained;
                    }
                    else
                    {
                        result = ClanOperationResult.Success;
                    }
                }
            }
            catch (OnlineRequestFailedException e)
            {
                if (e.Response?.StatusCode == HttpStatusCode.Conflict)
                { // This response comes from the Clan/Membership API when the clan is full
                    // A conflict status makes the user leave the clan and all social groups before
                    // the member limit is reported.
                    await LeaveClanServer(ct, true);
                    result = ClanOperationResult.MaximumNumberOfMembersAttained;
                }
            }
            catch (Exception)
            {
                // We are fine.
            }
            // Any other exception ends as Failed without logging.
            return result;
        }

        /// <summary>
        /// Update anything related to current user's clan.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="description"></param>
        /// <param name="clanMaxSize"></param>
        /// <param name="membership"></param>
        /// <param name="avatarUrl"></param>
        /// <param name="score"></param>
        /// <param name="matchmakingScore"></param>
        /// <param name="recommendationScore"></param>
        /// <param name="recommendationFilter"></param>
        /// <param name="customParams"></param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> UpdateClanServer(CancellationToken ct, string name = null, string category = "Clan", string description = null, int clanMaxSize = -1, ClanMembership membership = null, string avatarUrl = null, long? score = null, int? matchmakingScore = null, int? recommendationScore = null, string recommendationFilter = null, CustomProperties customParams = null)
        {
            // Without a clan nothing is sent and Failed is returned.
            if (HasClan)
            {
                try
                {
                    // A clanMaxSize of 0 or less becomes null, and int.MinValue scores become
                    // null. For example, -1, the UpdateClan default, is sent as null.
                    await Clan.UpdateClan(
                        ct,
                        name,
                        category,
                        description,
                        clanMaxSize > 0 ? (int?)clanMaxSize : null,
                        membership,
                        avatarUrl,
                        score,
                        matchmakingScore == int.MinValue ? null : matchmakingScore,
                        recommendationScore == int.MinValue ? null : recommendationScore,
                        recommendationFilter,
                        customParams);
                    ct.ThrowIfCancellationRequested();
                    return ClanOperationResult.Success;
                }
                catch (Exception e)
                {
                    LogGeneric(e);
                }
            }
            return ClanOperationResult.Failed;
        }

        /// <summary>
        /// Current user leaves his clan, same as ClanComponent.LeaveClan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="leaveAllGroups">Also leave all possible social groups</param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> LeaveClanServer(CancellationToken ct, bool leaveAllGroups)
        {
            try
            {
                var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();
                if (HasClan)
                {
                    // The member reference is captured before leaving, so the Quit post can name
                    // who left.
                    var oldMemberReference = Clan.Me;
                    await Clan.LeaveClan(ct);
                    // MemberCount is read after leaving, so a last member leaving sends no wall
                    // post.
                    if(Clan.MemberCount > 0) 
                    {
                        SendWallNotificationServer(ct, Clan, ClanNotifictionType.Quit, null, oldMemberReference).FireAndForgetTask();
                    }
                    // The profile is cleared and Clan set to null after the notification has been
                    // started.
                    await SetClanInProfile(ct, profile, null);
                }

                // Runs even when no clan was known, so such a call can still leave all groups and
                // report Success.
                if (leaveAllGroups)
                {
                    await Session.GetService<SocialProfileService>().LeaveAllGroups(ct, Session.FedId);
                    ct.ThrowIfCancellationRequested();
                }
                return ClanOperationResult.Success;
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return ClanOperationResult.Failed;
        }

        /// <summary>
        /// Accept a join request
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        protected virtual async Task<ClanRequestResult> AcceptPendingRequestServer(CancellationToken ct, string requestId)
        {
            try
            {
                // Only the owner of a clan whose membership is not Open can accept.
                if (Clan?.IsOwner(Clan.Caller) == true && Clan.Membership != ClanMembership.Open)
                {
                    var result = await Clan.AcceptPendingRequest(ct, Session, requestId);
                    if (result != null)
                    {
                        if (!string.IsNullOrEmpty(result.Requester?.FedId))
                        {
                            // The Joined post names the new member as receiver, looked up by the
                            // requester's FedId. A result without a requester FedId falls through
                            // to Failed.
                            SendWallNotificationServer(ct, Clan, ClanNotifictionType.Joined, Clan.GetMember(result.Requester.FedId)).FireAndForgetTask();
                            return new ClanRequestResult() { Result = ClanOperationResult.Success, Request = result };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return new ClanRequestResult() { Result = ClanOperationResult.Failed };
        }
        /// <summary>
        /// Decline a join request
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        protected virtual async Task<ClanRequestResult> DeclinePendingRequestServer(CancellationToken ct, string requestId)
        {
            try
            {
                // Unlike accepting, the membership type is not checked here.
                if (Clan?.IsOwner(Clan.Caller) == true)
                {
                    var result = await Clan.DeclinePendingRequest(ct, Session, requestId);
                    if (result != null)
                    {
                        if (!string.IsNullOrEmpty(result.Requester?.FedId))
                        {
                            // The Decline post is sent without a receiver or sender.
                            SendWallNotificationServer(ct, Clan, ClanNotifictionType.Decline).FireAndForgetTask();
                            return new ClanRequestResult() { Result = ClanOperationResult.Success, Request = result };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return new ClanRequestResult() { Result = ClanOperationResult.Failed };
        }

        /// <summary>
        /// Invite a player to join clan.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="memberCredential"></param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> InviteMemberServer(CancellationToken ct, Credential memberCredential)
        {
            var result = ClanOperationResult.Failed;
            try
            {
                // Clan is expected non-null here, because InviteMember checks it before calling.
                // Any exception gives Failed.
                await Clan.InviteMember(ct, memberCredential);
                ct.ThrowIfCancellationRequested();
                result = ClanOperationResult.Success;
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        /// <summary>
        /// Kick a player from clan.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="memberCredential"></param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> KickMemberServer(CancellationToken ct, Credential memberCredential)
        {
            var result = ClanOperationResult.Failed;
            try
            {
                // The member is looked up before deletion, so the Kick post still has its details.
                // A credential that matches no member returns Failed without a service call.
                var kickedMember = Clan.GetMember(memberCredential);
                if (kickedMember != null)
                {
                    await Clan.DeleteMember(memberCredential, ct);
                    ct.ThrowIfCancellationRequested();
                    SendWallNotificationServer(ct, Clan, ClanNotifictionType.Kick, kickedMember).FireAndForgetTask();
                    result = ClanOperationResult.Success;
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            return result;
        }

        #region // Members
        /// <summary>
        /// Update custom fields for a member of the clan
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="member"></param>
        /// <param name="NewProperties"></param>
        /// <param name="notification"></param>
        /// <returns></returns>
        protected virtual async Task<ClanOperationResult> UpdateMemberCustomFieldsServer(CancellationToken ct, ClanMember member, CustomProperties NewProperties, ClanNotifictionType? notification = ClanNotifictionType.Promoted)
        {
            if (HasClan && member != null)
            {
                try
                {
                    await Clan.UpdateMemberCustomFields(member, NewProperties, ct);
                    ct.ThrowIfCancellationRequested();
                    // Passing null as notification skips the wall post; the default posts
                    // Promoted.
                    if (notification != null)
                    {
                        SendWallNotificationServer(ct, Clan, notification.Value, member).FireAndForgetTask();
                    }
                    return ClanOperationResult.Success;
                }
                catch (Exception e)
                {
                    if (e is OnlineRequestFailedException ore && ore.Response?.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        //This bit of code is here because there are (legacy) cases when when you're removed from a clan, but still think you are in
                        //You don't receive an alert that you've been removed/kicked because the clan is destroyed/cleaned up as soon as the last member leaves (server side)
                        //We make the client think again because at this point it doesn't really know exactly what happened to it's clan (he's either kicked/removed/left)
                        if (member.FedId == FedId)
                        {
                            // For the user's own record, a forced reload settles the real
                            // membership; the result is still Failed.
                            await ReloadClanServer(ct, true);
                        }
                        else
                        {
                            // For another member, the stale entry is dropped from the cached list
                            // and NotFound is reported.
                            Clan?.RemoveCachedMember(member);
                            return ClanOperationResult.NotFound;
                        }
                    }
                    else
                    {
                        LogGeneric(e);
                    }
                }
            }
            return ClanOperationResult.Failed;
        }
        #endregion
        #region // Searching
        /// <summary>
        /// Prefetch clans
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="category"></param>
        /// <param name="keywords"></param>
        /// <param name="recommendationScore"></param>
        /// <param name="recommendationFilter"></param>
        /// <param name="matchmakingScore"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public virtual async Task<List<Clan>> SearchClansServer(CancellationToken ct, string category, string keywords = null, int recommendationScore = int.MinValue, string recommendationFilter = null, int matchmakingScore = int.MinValue, int limit = 100)
        {
            var clans = new List<Clan>();
            // A null separator splits on whitespace and drops empty parts, so "  red   wolves "
            // becomes two words and is sent as "red wolves".
            var keywordsArray = keywords?.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // && binds tighter than ||, so the recommendation pair counts only when both the score
            // and the filter are set. Whitespace-only keywords count as no keywords.
            var hasConstraints = (!string.IsNullOrWhiteSpace(keywords) || recommendationScore != int.MinValue && recommendationFilter != null || matchmakingScore != int.MinValue);
            try
            {
                if (hasConstraints)
                {
                    // Constraints are tried in order: keywords, then the recommendation pair, then
                    // the matchmaking score; only one search runs.
                    if (keywordsArray?.Length > 0)
                    {
                        keywords = string.Join(" ", keywordsArray);
                        var result = await Session.GetService<ClanService>().SearchClanByKeywords(category: category, keywords: keywords, limit: limit, ct: ct);
                        ct.ThrowIfCancellationRequested();
                        clans.AddRange(result);
                        // Only keyword results are sorted by name.
                        clans.Sort((x, y) => x.Name.CompareTo(y.Name));
                    }
                    else if (recommendationScore != int.MinValue && recommendationFilter != null)
                    {
                        var result = await Session.GetService<ClanService>().SearchClansByRecommendationScore(ct: ct, category, recommendationFilter, limit, recommendationScore);
                        ct.ThrowIfCancellationRequested();
                        clans.AddRange(result);
                    }
                    else if (matchmakingScore != int.MinValue)
                    {
                        var result = await Session.GetService<ClanService>().SearchClansByMatchmakingScore(category, limit, matchmakingScore, ct);
                        ct.ThrowIfCancellationRequested();
                        clans.AddRange(result);
                    }
                }
                else
                {
                    // With no constraints, a plain category listing is requested from offset 0.
                    clans = await Session.GetService<ClanService>().SearchClan(category, limit, 0, true, ct);
                    ct.ThrowIfCancellationRequested();
                }
                // Every completed search feeds SearchCache, including the one-result
                // duplicate-name checks from CheckPreConditions.
                SearchCache.AddOrReplace(clans);
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
            // On failure, whatever list was built so far, often empty, is returned.
            return clans;
        }

        #endregion

        #region // Utils
        /// <summary>
        /// This method does not respect cancellation token. (Fire and forget)
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="clan"></param>
        /// <param name="type"></param>
        /// <param name="receiver"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        protected async Task SendWallNotificationServer(CancellationToken ct, Clan clan, ClanNotifictionType type, ClanMember receiver = null, ClanMember sender = null)
        {
            try
            {
                // All failures are swallowed, so callers can start this with FireAndForgetTask
                // without observing errors.
                await clan.SendNotification(ct, type, receiver, sender);
            }
            catch (OperationCanceledException)
            {
                // NOOP
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Obtain a single clan info/details, that doesn't start client logic.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="session"></param>
        /// <param name="clanId"></param>
        /// <param name="isMyClan"></param>
        /// <returns></returns>
        protected virtual async Task<GetClanResult> GetClanServer(CancellationToken ct, Session session, string clanId, bool isMyClan)
        {
            var clanResult = GetClanResult.Default;
            // The clan counts as the user's own when its id matches the current Clan or the caller
            // says so; that flag is also passed to the service fetch.
            var isCurrentClan = clanId == Clan?.Id || isMyClan;
            try
            {
                var clan = await session.GetService<ClanService>().GetClan(ct, clanId, isCurrentClan);
                if (clan != null)
                {
                    var isInClan = clan.IsInClan(Session.FedId);
                    // The user's own clan no longer lists them, so it is cached, the profile
                    // reference is cleared and NotifyKickedFrom is set, which raises
                    // KickedFromClan.
                    if (!isInClan && isCurrentClan)
                    {
                        Cache.AddOrReplace(clan);
                        var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                        await SetClanInProfile(ct, profile, null);
                        NotifyKickedFrom = clan;
                    }
                    else if (isInClan)
                    {
                        // Any fetched clan that lists the user becomes the current Clan, even when
                        // it was not expected to be theirs.
                        ResetClanServer(clan);
                    }
                    else
                    {
                        // A foreign clan is only cached.
                        Cache.AddOrReplace(clan);
                    }
                    clanResult.Result = ClanOperationResult.Success;
                    clanResult.Clan = clan;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged and the default result is returned.
                LogGeneric($"GetClanServer was canceled when loading {clanId}");
            }
            catch (OnlineRequestFailedException e)
            {
                if (e.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    // A missing own clan clears the profile reference, and SetClanInProfile resets
                    // Clan to null.
                    if (isCurrentClan)
                    {
                        var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                        await SetClanInProfile(ct, profile, null);
                    }
                    clanResult.Result = ClanOperationResult.NotFound;
                }
            }
            catch (Exception)
            {
                // Errors are handled
            }
            return clanResult;
        }

        /// <summary>
        /// Cancel any sent join request for a player looking to create/join a clan, returns false if a user is in a clan.
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        protected async Task<bool> CancelSentPendingJoinRequestServer(CancellationToken ct, StandardProfile profile)
        {
            if (profile != null)
            {
                var pendingClan = profile.PendingClan;
                // Without a pending request there is nothing to cancel, and true is returned.
                if (pendingClan != null)
                {
                    try
                    {
                        var socialService = Session.GetService<SocialService>();
                        await socialService.CancelSentPendingRequest(pendingClan.RequestId, ct);
                    }
                    catch (OnlineRequestFailedException e)
                    {
                        if (e.Response?.StatusCode == HttpStatusCode.NotFound)
                        {
                            //Request not found we don't need to log it but return as a success
                            try
                            {
                                // A not-found request is treated as gone. A forced reload settles
                                // whether the user ended up in the clan, and the in-memory pending
                                // entry is dropped.
                                await ReloadClanServer(ct, true);
                                profile.PendingClan = null;
                            }
                            catch (Exception ex)
                            {
                                LogGeneric(ex);
                            }
                            // If the reload found a clan, false tells callers that the user is
                            // already a member.
                            if (HasClan)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Other service errors propagate to the caller's catch block.
                            throw;
                        }
                    }
                }
                return true;
            }
            // A null profile is rejected with an exception rather than treated as having no
            // request.
            throw new NullReferenceException("profile was null");
        }

        #region // Profile
        private async Task SetClanInProfile(CancellationToken ct, StandardProfile profile, Clan newClan, StandardProfile.RequestedClan requested = null)
        {
            // The clan id and the pending request are written together; calling without a
            // requested clan clears any pending request.
            profile.Clan = newClan?.Id;
            profile.PendingClan = requested;
            // Saved before the in-memory switch, so if saving throws, Clan keeps its old value.
            await profile.Save(ct);
            ct.ThrowIfCancellationRequested();
            ResetClanServer(newClan);
        }
        #endregion
        #region // Common
        private void ResetClanServer(Clan newClan)
        {
            // The Changed handler moves from the old clan to the new one, so only the current clan
            // requests synchronization.
            if (Clan != null)
            {
                Clan.Changed -= Clan_ChangedServer;
            }

            if (newClan != null)
            {
                newClan.Changed += Clan_ChangedServer;
                // The new clan also goes into Cache, so GetClan returns it without a fetch.
                Cache.AddOrReplace(newClan);
            }
            Clan = newClan;
        }
        #endregion
        #region // Alerts
        private void Alerts_NewAlertServer(object sender, Alert e)
        {
            if (e.Type == AlertType.WallPost)
            {
                // Wall posts are processed in the background with the component's token.
                OnWallPostReceived(CancellationToken, e.Type).FireAndForgetTask();
            }
            else if (e.Type == AlertType.GroupRequest)
            {
                // Any new join request makes the cached list stale, so it is dropped before
                // subscribers hear of it.
                cachedPendingRequests = null;
                ClanJoinRequestReceived?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task OnWallPostReceived(CancellationToken ct, AlertType type)
        {
            try
            {
                // Clan is read once, so the loop works on one clan object even if Clan is replaced
                // meanwhile.
                var clan = Clan;
                if (clan != null)
                {
                    var posts = await clan.GetLastAlerts(ct);
                    ct.ThrowIfCancellationRequested();

                    // Sort and remove unprocessed wall posts
                    posts = (from p in posts
                             where p?.ExtraFields != null && p.OriginalPost.CreationDate.UtcDateTime > lastHandledAlert
                             select p).Reverse().ToList();

                    // The list now holds only posts with extra fields that are newer than
                    // lastHandledAlert, in reverse of the order GetLastAlerts returned them.
                    foreach (var post in posts)
                    {
                        // The watermark advances before the self-check, so the user's own posts
                        // are also marked handled and are never revisited.
                        lastHandledAlert = post.OriginalPost.CreationDate.UtcDateTime;
                        var sender = post.ExtraFields.TriggeredBy;
                        var receiver = post.ExtraFields.Receiver;
                        ClanMember affectedMember = null;

                        //++ Local add members to client clan if they aren't in cached clan list.
                        if (Session.FedId == sender?.FedId)
                        {
                            continue; // Skip local operation
                        }
                        // Receiver and sender details from the post are merged into matching
                        // cached members before the type-specific step.
                        affectedMember = clan.GetMember(receiver?.FedId);
                        affectedMember?.MergeClanMember(receiver);

                        affectedMember = clan.GetMember(sender?.FedId);
                        affectedMember?.MergeClanMember(sender);
                        switch (post.ExtraFields.Type)
                        {
                            case ClanNotifictionType.Quit:
                                // Quit removes the poster from the cached member list.
                                clan.RemoveCachedMember(sender);
                                break;
                            case ClanNotifictionType.Kick:
                                // A kick aimed at this user forces a reload, where GetClanServer
                                // can find the clan without them and raise KickedFromClan; other
                                // kicks just drop the receiver.
                                if (receiver?.FedId == Session.FedId)
                                {
                                    await ReloadClanServer(ct, true);
                                }
                                else
                                {
                                    clan.RemoveCachedMember(receiver);
                                }
                                break;
                            case ClanNotifictionType.Joined:
                                // Joined posts add the receiver when it has a valid FedId, as
                                // accepted requests send, and the sender otherwise, as direct
                                // joins send.
                                if (receiver?.FedId.IsValid == true)
                                {
                                    clan.AddCachedMember(receiver);//Updates out of date local clans
                                }
                                else
                                {
                                    clan.AddCachedMember(sender);
                                }
                                break;
                        }
                        // The event fires for every post not sent by this user, including types
                        // the switch does not handle.
                        ClanWallPostReceived?.Invoke(this, post);
                    }
                }
                else
                {
                    // With no current clan, a forced reload picks up any clan now recorded for the
                    // user.
                    await ReloadClanServer(ct, true);
                }
            }
            catch (Exception e)
            {
                LogGeneric(e);
            }
        }
        private async Task InitAlertsAsync(CancellationToken ct)
        {
            if (World.GetMessaging() != null)
            {
                var alerts = await World.GetMessaging().GetUserComponentAsync<AlertsComponent>(Session.FedId, ct);
                ct.ThrowIfCancellationRequested();
                if (alerts != null)
                {
                    if (ListenToAlerts)
                    {
                        // Attached without removing first; OnStart removes and re-adds the handler
                        // to keep a single subscription.
                        alerts.NewAlert += Alerts_NewAlertServer;
                    }
                    // Targets are set once at startup, and the changed flag is ignored here.
                    await ResetAlertTargets(alerts);
                }
            }
        }

        private async Task ReloadAlerts()
        {
            var alerts = World.GetMessaging()?.GetUserComponent<AlertsComponent>(Session.FedId);
            // Alerts reload only when the target list actually changed and the alerts component is
            // initialized.
            if (alerts != null && await ResetAlertTargets(alerts))
            {
                if (alerts.IsInitialized)
                {
                    alerts.Reload();
                }
            }
        }

        private async Task<bool> ResetAlertTargets(AlertsComponent alerts)
        {
            // The old list is kept aside for comparison, and a fresh list replaces it on the
            // component.
            var previousTargets = alerts.Targets;
            alerts.Targets = new List<Credential>();
            if (Clan != null)
            {
                var targetPost = new Credential(CredentialType.UniqueClanId, Clan.Id);
                alerts.Targets.Add(targetPost);
            }
            else
            {
                // Without a clan, the clan named by a pending request becomes the target; with
                // neither, the list stays empty.
                var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(CancellationToken);
                if (profile.PendingClan != null)
                {
                    var targetPost = new Credential(CredentialType.UniqueClanId, profile.PendingClan.Id);
                    alerts.Targets.Add(targetPost);
                }
            }
            // Example: previous [A] and new [A] give false. Previous empty and new [A] differ in
            // count and give true. [A] to [B] fails the containment test and also gives true.
            return previousTargets.Count != alerts.Targets.Count || !alerts.Targets.All(previousTargets.Contains);
        }
        #endregion
        #endregion
        #endregion
    }
}
#pragma warning restore CS1591

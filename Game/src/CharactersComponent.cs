/*
 * Loads the dancer, stat-spec and dance-style tables when the component is created, and builds a
 * map from stat type to the range table that turns a dancer's per-level stat indices into stat
 * values. Selecting a character records its id and picks an opponent id from the bot-eligible
 * dancers other than the selected one. The async path does the pick through a remote request and
 * then builds the opponent Player from a fake user's name and avatar. GetBuiltDancer combines
 * table specs, an optional profile entry and cached base stats into a DancerInfo, which the list,
 * hit-window and opponent code all reuse.
 */
using Game.Analytics;
using Game.Components.Online;
using Game.Gameplay;
using Game.Models;
using Game.Player;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Game
{
    public class CharactersComponent :  TableComponent
    {
        public DancersDataCollection DancersData { get; set; }
        public DancerStylesDBCollection DanceStylesSpecs { get; set; }
        public DancerStatsSpecsDataCollection StatsSpecs { get; set; }
        public string DancersListTableName { get; set; } = "Dancers";
        public string DancersStatsSpecsTableName { get; set; } = "StatsSpecs";
        public string DanceStylesTableName { get; set; } = "DanceStyle";
        public string SelectedCharacterId { get; set; } = "Blue01";
        /// <summary>
        /// Filled only in OnCreate; a type gets an entry only when its spec names a range table and
        /// the switch loads one, so ANTICIPATION never has an entry and ComputeBaseStats leaves it
        /// untouched.
        /// </summary>
        public Dictionary<DancerStats.StatType, IDancerStatsRangeCollectionDB> StatsRanges { get; set; } = new Dictionary<DancerStats.StatType, IDancerStatsRangeCollectionDB>();
        
        public string NextOpponentId { get; set; }
        public FakeUser OpponentFakeUser { get; set; }
        public Game.Gameplay.Player Opponent { get; private set; }
        /// <summary>
        /// Largest Value in the STAMINA range table; stays 0 when no STAMINA spec names a range
        /// table.
        /// </summary>
        public float MaxStamina { get; private set; }
        

        protected override void OnCreate()
        {
            base.OnCreate();
            DancersData = GetTable<DancersDataCollection>(DancersListTableName);
            StatsSpecs = GetTable<DancerStatsSpecsDataCollection>(DancersStatsSpecsTableName);
            DanceStylesSpecs = GetTable<DancerStylesDBCollection>(DanceStylesTableName);

            // The indexer assignment below means that if two specs share a Type, the later spec's
            // table replaces the earlier one.
            foreach (var item in StatsSpecs)
            {
                if (!string.IsNullOrEmpty(item.RangeTableName))
                {
                    IDancerStatsRangeCollectionDB statRanges = null;
                    switch (item.Type)
                    {
                        case DancerStats.StatType.STAMINA:
                            statRanges = GetTable<DancerStatsRangeValuesDataCollection>(item.RangeTableName);
                            MaxStamina = (statRanges as DancerStatsRangeValuesDataCollection).Max(x => x.Value);
                            break;
                        case DancerStats.StatType.READINESS:
                            statRanges = GetTable<DancerStatsRangeValuesDataCollection>(item.RangeTableName);
                            break;
                        // statRanges stays null here, so nothing is stored for this type.
                        case DancerStats.StatType.ANTICIPATION:

                            break;
                        case DancerStats.StatType.SCORING_AREA:
                            statRanges = GetTable<DancerStatRangeAccuracyDataCollection>(item.RangeTableName);
                            break;
                    }

                    if (statRanges != null)
                    {
                        StatsRanges[item.Type] = statRanges;
                    }
                }
            }
        }

        /// <summary>
        /// Get a random dancer id excluding the selected one / not playerable bots
        /// </summary>
        public string GetRandomBotCharacterId(bool excludePlayer = true)
        {
            var avaliableDancers = DancersData.ToList();
            // With excludePlayer false, the whole table is a candidate, including the selected
            // dancer and dancers not marked UseAsBot.
            if (excludePlayer) avaliableDancers.RemoveAll(x => x.Id == SelectedCharacterId || !x.UseAsBot);

            int index = GameRandom.NonDeterministic.Next(0, avaliableDancers.Count);
            // ElementAt throws when no candidate remains, for example when the selected dancer is
            // the only bot-eligible one.
            return avaliableDancers.ElementAt(index).Id;
        }



        /// <summary>
        /// Purely local selection; unlike SelectCharacterAsync, it leaves Opponent and
        /// OpponentFakeUser unchanged.
        /// </summary>
        public void SelectCharacter(string selecterCharId) 
        {
            SelectedCharacterId = selecterCharId;
            NextOpponentId = GetRandomBotCharacterId(true);
        }

        public async Task SelectCharacterAsync(string selecterCharId, CancellationToken ct)
        {
            var namesComp = GetComponent<UINamesComponent>();
            // Awaited before any state changes, so a cancellation here leaves SelectedCharacterId
            // as it was.
            await namesComp.GetFakeUsersAsync(ct);
            
            SelectedCharacterId = selecterCharId;
            NextOpponentId = await SelectCharacterRequest(selecterCharId, ct);
            // Checked after the request returns but before the opponent is rebuilt, so a cancelled
            // call keeps the new ids alongside the Opponent from an earlier call.
            ct.ThrowIfCancellationRequested();
            //prepare next enemy for tournament
            OpponentFakeUser = namesComp.GetRandomUser();
            Opponent = new Game.Gameplay.Player("bot");
            Opponent.IsPlayer = false;
            Opponent.Profile = null;
            // Built without a profile, so the opponent always gets level-1 base stats.
            Opponent.DancerInfo = GetBuiltDancer(NextOpponentId);
            Opponent.DisplayedName = OpponentFakeUser.Name;
            Opponent.Avatar = OpponentFakeUser.Avatar;            
        }

        /// <summary>
        /// On the server select a random bot opponent for the selected character
        /// </summary>
        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
        async Task<string> SelectCharacterRequest(string selecterCharId, CancellationToken ct, RemoteSource source = null)
        {
            var request = this.RemoteRequest();

            // When the call is to be forwarded, the arguments are sent and the result is cast to
            // string; the local pick below is then skipped in this instance.
            if (request.ShouldInvoke)
            {
                return (string) await request.InvokeAsync(selecterCharId, ct);
            }

            // The side that serves the request repeats SelectCharacter's logic and returns the
            // chosen id.
            SelectedCharacterId = selecterCharId;
            NextOpponentId = GetRandomBotCharacterId(true);
            //send response
            return NextOpponentId;
        }

        /// <summary>
        /// Returns one DancerInfo per table row, in table order; passing the profile gives owned
        /// dancers their profile level and lock state.
        /// </summary>
        public List<DancerInfo> GetDancersList(Game.Player.PlayerProfileComponent profile)
        {
            var dancers = new List<DancerInfo>();
            foreach (var item in DancersData)
            {                
                var info = GetBuiltDancer(item.Id, profile);
                dancers.Add(info);
            }

            return dancers;
        }



        /// <summary>
        /// Keyed by id and level joined with an underscore, e.g. "Blue01_3"; values are stored as
        /// clones and returned through Clone, so a caller changing its stats does not change the
        /// cached entry.
        /// </summary>
        public Dictionary<string, DancerStats> baseStatsCache = new Dictionary<string, DancerStats>();
        public DancerInfo GetBuiltDancer(string dancerId, PlayerProfileComponent profile = null)
        {
            var specs = DancersData[dancerId];
            DancerInfo info = null;
            var collection = GetDancerStatsCollection(dancerId);
            var profileDancer = profile?.GetDancer(dancerId);
            if (profileDancer != null)
            {
                // Level and lock state come from the profile's entry for this dancer.
                info = new DancerInfo(profileDancer);
                info.Specs = specs;
                info.BaseStats = ComputeBaseStats(dancerId, info.Level);
            }
            else
            {
                info = new DancerInfo(dancerId);
                // Without a profile entry the dancer is treated as level 1.
                info.BaseStats = ComputeBaseStats(dancerId, 1);
            }            
            // Stats starts as a copy of BaseStats, so later changes to Stats keep the base values
            // intact.
            info.Stats = info.BaseStats.Clone();
            info.Specs = specs;

            // A dancer with a TrophiesUnlock of 0 is always reported unlocked, whatever its stored
            // state.
            if (info.Locked && specs.TrophiesUnlock == 0) info.Locked = false;

            return info;
        }
        public DancerStatsDataCollection GetDancerStatsCollection(string dancerId)
        {
            var dancer = DancersData[dancerId];
            return GetTable<DancerStatsDataCollection>(dancer.StatsTableName);
        }

        public DancerStats ComputeBaseStats(string dancerId, int level)
        {
            // On a cache hit, only the dictionary lookup runs; the tables are not read again.
            var cacheKey = dancerId + "_" + level;
            if (baseStatsCache.ContainsKey(cacheKey))
            {
                return baseStatsCache[cacheKey].Clone();
            }
            DancerStats stats = new DancerStats();
            var specs = DancersData[dancerId];
            // The dancer's stats table is indexed by level to get that level's row of stat range
            // indices.
            var statsSpecs = GetTable<DancerStatsDataCollection>(specs.StatsTableName)[level];

            foreach (var item in statsSpecs.Keys)
            {
                var lvl = statsSpecs.GetStatRangeIndex(item);
                var ranges = StatsRanges.ContainsKey(item) ? StatsRanges[item] : null;
                // Each range table writes the value for its own stat type at the given index into
                // stats.
                if(ranges != null) ranges.Apply(stats, item, lvl);
            }
            baseStatsCache[cacheKey] = stats.Clone();
            return stats;
        }

        public List<BeatActionResult> GetPossibleResultsForPlayer(string dancerId, PlayerProfileComponent profile)
        {
            // Starts from the default results and overwrites each matching result's time window
            // with the dancer's SCORING_AREA range.
            var feedback = BeatActionResult.DefaultResults;
            var info = GetBuiltDancer(dancerId, profile);
            if (info == null) return feedback;
            var accuryStats = info.Stats.GetStat(DancerStats.StatType.SCORING_AREA) as DancerStatAccuracy;
            foreach (var accRange in accuryStats.Ranges)
            {
                // First throws if an accuracy range key has no result of that type in the
                // defaults.
                var beatResult = feedback.First(x => x.Type == accRange.Key);
                beatResult.Range.TimeBegin = accRange.Value.Begin;
                beatResult.Range.TimeEnd = accRange.Value.End;
            }
            return feedback;
        }

        public void CheckDancersUnlocking(PlayerProfileComponent profile)
        {
            var points = profile.Trophies;
            foreach (var item in DancersData)
            {
                // A non-negative threshold at or below the profile's trophies unlocks the dancer;
                // e.g. a threshold of 100 unlocks at 120 trophies, while a negative threshold
                // never unlocks here.
                if (item.TrophiesUnlock >= 0 && item.TrophiesUnlock <= points)
                {                    
                    var profileDancer = profile.AddDancer(item.Id);//dancer will be added to the user profile if it doesn't exist
                    // The event is tracked only on the locked-to-unlocked change, so repeated
                    // checks do not send it again.
                    if (profileDancer.Locked)
                    {
                        profileDancer.Locked = false;
                        GameTrackingComponent.TrackEvent("characterUnlocked", new Dictionary<string, object>
                        {
                            {"characterID", item.Id }
                        });
                    }                    
                }

            }
        }

	}
}

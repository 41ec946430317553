/*
 * Keeps a player's persistent profile: per-stage and per-music scores, trophies and win/loss
 * counts, dancer records, tutorial flags, popup view counts and a matches-played counter, and it
 * also posts and fetches leaderboards. Methods marked Remote that use RemoteRequest forward their
 * arguments and return the forwarded result when ShouldInvoke is set, and otherwise apply the
 * change locally. SetScoreRequest is the main path: it updates StagesData, adds trophies, bumps
 * MatchesPlayed, runs the unlock checks, raises OnStageDataUpdated and then saves. Saving goes
 * through DoSaveProfile, which fills GameProfileSection from the game object before the base save.
 * Most public entry points start async work through MoreAsync.FireAndForgetTask, so callers
 * neither await nor see results.
 */
using Game.Gameplay;
using Game.Gameplay.Tracking;
using Game.Network;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Player
{
    [Component("Game/Network/PlayerProfile", true)]
    public class PlayerProfileComponent : MainProfileComponent
    {
        /// <summary>
        /// Carries the stage record passed to OnStageDataUpdated handlers; the value is set once in
        /// the constructor.
        /// </summary>
        public class StageChangedEventArgs : EventArgs
        {
            public StageData StageData { get; private set; }

            public StageChangedEventArgs(StageData stageData)
            {
                StageData = stageData;
            }
        }

        /// <summary>
        /// Per-stage totals plus one MusicData record per music id in List; AddTrophies and
        /// SetScoreIfBest update the stage totals and the matching music record together. Music
        /// records are found by a linear search on MusicId, and the first match wins.
        /// </summary>
        public class StageData
        {
            public class MusicData
            {
                public string MusicId { get; set; }
                public int BestScore { get; set; }
                public int PlayCount { get; set; }
                public int Trophies { get; set; }
                public int Wins { get; set; }
                public int Losses { get; set; }
            }

            public int BestScore { get; set; } = 0;
           
            public List<MusicData> List { get; set; } = new List<MusicData>();

            public int Trophies { get; set; } = 0;

            public int PlayCount { get; set; } = 0;

            public string NextMusicId { get; set; } = "0";

            /// <summary>
            /// Adds to both the stage total and the music record, creating the record if absent; a
            /// negative count subtracts, and neither total is clamped here.
            /// </summary>
            public void AddTrophies(string musicId, int trophies)
            {
                Trophies += trophies;
                MusicData player = GetOrCreateMusic(musicId);
                player.Trophies += trophies;
            }

            /// <summary>
            /// Play counts rise on every call, even when the score is not a new best. Example:
            /// music best 100, score 150 gives a music best of 150, and the stage best is raised to
            /// 150 only if it was lower; a score of 90 changes neither best but still counts one
            /// play.
            /// </summary>
            public void SetScoreIfBest(string musicId, int score)
            {
                MusicData player = GetOrCreateMusic(musicId);
                if (player.BestScore < score)
                {
                    player.BestScore = score;
                    if (BestScore < score)
                        BestScore = score;
                }
                player.PlayCount++;
                PlayCount++;
            }

            /// <summary>
            /// Returns 0 for an unknown music id without creating a record, unlike
            /// GetOrCreateMusic.
            /// </summary>
            public int GetBestScore(string musicId)
            {
                MusicData player = List.FirstOrDefault(x => x.MusicId == musicId);
                if (player != null) return player.BestScore;
                return 0;
            }

            /// <summary>
            /// Never returns null; a missing id gets a new record appended with all counters at
            /// zero.
            /// </summary>
            public MusicData GetOrCreateMusic(string musicId)
            {
                MusicData player = List.FirstOrDefault(x => x.MusicId == musicId);
                if (player == null)
                {
                    player = new MusicData();
                    player.MusicId = musicId;
                    List.Add(player);
                }
                return player;
            }

            /// <summary>
            /// Counts the result for this music, then returns a win/loss ratio. With no losses it
            /// returns the win count (3 wins gives 3). With no wins it returns 1 over the losses (2
            /// losses gives 0.5). Otherwise it returns wins divided by losses (3 wins and 2 losses
            /// gives 1.5).
            /// </summary>
            public float UpdateVictoryHistory(string musicId, GameplayEndedEventArgs e)
            {
                MusicData player = GetOrCreateMusic(musicId);
                if (player != null)
                {
                    // Winner is checked first, so a result flagging the player as both winner and
                    // loser counts only as a win; a result flagging the player as neither changes
                    // no counter.
                    if (e.Winner?.IsPlayer == true)
                    {
                        player.Wins += 1;    
                    } 
                    else if (e.Loser?.IsPlayer == true)
                    {
                        player.Losses += 1;
                    }

                    if (player.Losses == 0)
                    {
                        return player.Wins;
                    } 
                    else if (player.Wins == 0)
                    {
                        return (1f / player.Losses);
                    }
                    else
                    {
                        return ((float)player.Wins / player.Losses);
                    }
                }
                else
                {
                    throw new Exception("Music ID does not exist for this stage");
                }
            }

            /// <summary>
            /// Like GetBestScore, this returns 0 for an unknown id without adding a record.
            /// </summary>
            public int GetSongWins(string musicId)
            {
                MusicData player = List.FirstOrDefault(x => x.MusicId == musicId);
                if (player != null) return player.Wins;
                return 0;
            }

            public int GetSongLosses(string musicId)
            {
                MusicData player = List.FirstOrDefault(x => x.MusicId == musicId);
                if (player != null) return player.Losses;
                return 0;
            }
        }

        /// <summary>
        /// View counters that AddPopupSeenRequest raises by one per call; Type selects which
        /// counter.
        /// </summary>
        public class PopupsData
        { 
            public int RateUsPopupSeenCount { get; set; } = 0;
            public int SurveyPopupSeen { get; set; } = 0;
            public int LegalPopupSeen { get; set; } = 0;
            public enum Type
            {
                LEGAL,
                SURVEY,
                RATEUS
            }
        }

        /// <summary>
        /// Callback handed to LeaderboardsComponent by GetLeaderboardEntries. It writes a header
        /// row and then one "credential,score" row per entry to DataPath/&lt;LeaderboardId&gt;.csv;
        /// File.CreateText replaces any existing file. When there is no data or no entries, nothing
        /// is written and an earlier file stays as it was.
        /// </summary>
        private void OnGetLeaderboardHandler(LeaderboardsComponent.LeaderboardRequestResponse obj)
        {
            if (obj.Data != null && obj.Data.totalEntries > 0)
            {

                StringBuilder csv = new StringBuilder();
                string columns = "Credentials,Score";
                csv.AppendLine(columns);

                foreach (var entry in obj.Data.entries)
                {
                    var line = string.Format("{0},{1}", entry.Credential, entry.Score);
                    csv.AppendLine(line);
                }

                using (StreamWriter outputFile = File.CreateText(GameApplication.Instance.DataPath + "/" + obj.LeaderboardId + ".csv"))
                {
                    outputFile.Write(csv.ToString());
                }
            }
            else
            {
                // No data found
            }
        }

        /// <summary>
        /// Incremented once for each local run of SetScoreRequest that gets past the id checks.
        /// </summary>
        [SyncReliable]
        public int MatchesPlayed { get; set; }
        public DancerProfileData GetDancer(string id)
        {
            if (Dancers.ContainsKey(id))
                return Dancers[id];
            return null;
        }

        /// <summary>
        /// Returns the existing record or stores a new one, so the result is never null.
        /// </summary>
        public DancerProfileData AddDancer(string id)
        {
            if (Dancers.ContainsKey(id))
                return Dancers[id];
            var dancer = new DancerProfileData(id);
            Dancers[id] = dancer;

            return dancer;
        }

        /// <summary>
        /// Creates the dancer record if needed, then delegates the counting and the ratio to
        /// DancerProfileData.UpdateVictoryHistory.
        /// </summary>
        public float UpdateDancerVictoryHistory(string id, GameplayEndedEventArgs e)
        {
            var dancer = AddDancer(id);
            if (dancer != null)
            {
                return dancer.UpdateVictoryHistory(e);
            } 
            else
            {
                throw new Exception("No Dancer with supplied ID exists");
            }
        }

        /// <summary>
        /// Raised locally inside SetScoreRequest, and again by SetScoreAsync once the request
        /// reports success.
        /// </summary>
        public event EventHandler<StageChangedEventArgs> OnStageDataUpdated;

        /// <summary>
        /// Browsable(false) hides this property from property grids.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        public TemplateProfileSection GameProfileSection
        {
            get { return gameSection; }
            set { NotifySet(ref gameSection, value, nameof(GameProfileSection)); }
        }
        TemplateProfileSection gameSection;

        /// <summary>
        /// Order matters: the section copies the game object, saves, and is checked for
        /// cancellation before the base save, so a cancel during the section save skips the base
        /// save. With no section, only the base save runs.
        /// </summary>
        protected override async Task DoSaveProfile(CancellationToken ct)
        {
            if (GameProfileSection != null)
            {
                GameProfileSection.FromGameObject(GameObject);
                await GameProfileSection.Save(ct);
                ct.ThrowIfCancellationRequested();
            }
            await base.DoSaveProfile(ct);
        }

        /// <summary>
        /// Fire-and-forget using the world's token; the caller gets no completion or error.
        /// </summary>
        [Verb]
        public void SaveProfile()
        {
            MoreAsync.FireAndForgetTask(DoSaveProfile(World.CancellationToken));
        }

        /// <summary>
        /// Returns null for an unknown stage; AddStageData instead creates an empty record.
        /// </summary>
        public StageData GetStageData(string stageId)
        {
            if (!StagesData.ContainsKey(stageId)) return null;
            return StagesData[stageId];
        }

        public StageData AddStageData(string stageId)
        {
            if (!StagesData.ContainsKey(stageId))
            {
                StageData data = new StageData();
                StagesData[stageId] = data;
            }
            return StagesData[stageId];
        }

        public int GetBestScore(string stage)
        {
            if (!StagesData.ContainsKey(stage)) return 0;
            return StagesData[stage].BestScore;
        }

        /// <summary>
        /// Takes Game.StageData, a different type from the nested StageData, and looks it up by its
        /// Id; a null argument gives 0.
        /// </summary>
        public int GetBestScore(Game.StageData stageData)
        {
            if (stageData == null) return 0;
            return GetBestScore(stageData.Id);
        }

        /// <summary>
        /// A null stage id is ignored silently; otherwise the request runs in the background with
        /// the world's token.
        /// </summary>
        public void SetScore(string stageId, string musicId, int score, GameResult result)
        {
            if (stageId == null)
            {
                return;
            }

            MoreAsync.FireAndForgetTask(SetScoreAsync(World.CancellationToken, stageId, musicId, score, result));
        }

        /// <summary>
        /// On success it reads the stage record through World.GetProfileComponent rather than from
        /// this instance before raising OnStageDataUpdated.
        /// </summary>
        async Task SetScoreAsync(CancellationToken ct, string stageId, string musicId, int score, GameResult result)
        {
            var success = await SetScoreRequest(ct, stageId, musicId, score, result);
            ct.ThrowIfCancellationRequested();
            if ( success )
            {
                var profile = World.GetProfileComponent();
                var stageProfile = profile.GetStageData(stageId);
                OnStageDataUpdated?.Invoke(this, new StageChangedEventArgs(stageProfile));
            }
        }

        /// <summary>
        /// Leaderboard id shared by the PostLeaderboard verb and the debug entries below.
        /// </summary>
        const string TEMP_TEST_LEADERBOARD_ID = "TutoLeaderboard";

        [Verb("PostLeaderboard")]
        public void Verb_PostScore()
        {
            PostScore(TEMP_TEST_LEADERBOARD_ID);
        }

        #region DEBUG
        /// <summary>
        /// Debug hooks that reach the world's profile component and do nothing when there is none.
        /// </summary>
        [Debug("Leaderboard")]
        public static void Leaderboard_PostScore()
        {
            var profile = GameApplication.Instance.World.GetProfileComponent();
            if (profile == null) return;

            profile.PostScore(TEMP_TEST_LEADERBOARD_ID);
        }

        [Debug("Leaderboard")]
        public static void Leaderboard_GetTopEntries()
        {
            var profile = GameApplication.Instance.World.GetProfileComponent();
            if (profile == null) return;

            profile.GetLeaderboardTopEntries(TEMP_TEST_LEADERBOARD_ID);
        }
        #endregion

        /// <summary>
        /// Does nothing when the world has no LeaderboardsComponent; the post uses that component's
        /// own cancellation token.
        /// </summary>
        public void PostScore(string leaderboardId, int score)
        {
            var leaderboards = World.GetGlobalComponent<LeaderboardsComponent>();
            if (leaderboards != null)
            {
                MoreAsync.FireAndForgetTask(leaderboards.PostScore(leaderboards.CancellationToken, this, score, leaderboardId));
            }
        }

        /// <summary>
        /// Posts a random score; Random.Next has an exclusive upper bound, so the score lies
        /// between 1 and 14999.
        /// </summary>
        public void PostScore(string leaderboardId = "")
        {
            var leaderboards = World.GetGlobalComponent<LeaderboardsComponent>();
            if (leaderboards != null)
            {
                Random rnd = new Random();
                var score = rnd.Next(1, 15000);
                MoreAsync.FireAndForgetTask(leaderboards.PostScore(leaderboards.CancellationToken, this, score, leaderboardId));
            }
        }

        /// <summary>
        /// Top fetches the leading entries and AroundMe fetches entries near this player; both
        /// results go to OnGetLeaderboardHandler.
        /// </summary>
        public void GetLeaderboardTopEntries(string leaderboardId = "")
        {
            GetLeaderboardEntries(leaderboardId, LeaderboardsComponent.RequestMethod.Top);
        }

        public void GetLeaderboardAroundMe(string leaderboardId = "")
        {
            GetLeaderboardEntries(leaderboardId, LeaderboardsComponent.RequestMethod.AroundMe);

        }

        void GetLeaderboardEntries(string leaderboardStr, LeaderboardsComponent.RequestMethod method)
        {
            var leaderboards = World.GetGlobalComponent<LeaderboardsComponent>();
            if (leaderboards == null)
            {
                return;
            }

            leaderboards.GetLeaderboard(OnGetLeaderboardHandler, leaderboardStr, method);
        }

        /// <summary>
        /// Returns false for an empty stage or music id. Otherwise it records the score, adds
        /// trophies for the result, runs the stage and dancer unlock checks, raises
        /// OnStageDataUpdated, saves, and returns true.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated, RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated)]
        async Task<bool> SetScoreRequest(CancellationToken ct, string stageId, string musicId, int score, GameResult result, RemoteSource source = null)
        {
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (bool)await request.InvokeAsync(ct, stageId, musicId, score, result);
            }

            if (string.IsNullOrEmpty(stageId) || string.IsNullOrEmpty(musicId)) return false;
            var stageList = World.SceneComponents.GetComponent<StageListComponent>();
            var stageDBData = stageList.GetStageData(stageId);
            int bestScore = 0;
            if (StagesData.ContainsKey(stageId))
            {
                // The stored best is passed on when it is higher. Example: stored 200 and score
                // 150 gives 200, so SetScoreIfBest keeps the best as it was but still counts the
                // play.
                bestScore = Math.Max(score, StagesData[stageDBData.Id].GetBestScore(musicId));
            }
            else
            {
                // The stage record must exist before AddTrophies runs, because AddTrophies ignores
                // unknown stages.
                StagesData[stageDBData.Id] = new StageData();
                bestScore = score;
            }

            // A win gives the stage's WinTrophies, a draw gives 0, and any other result gives
            // LossTrophies.
            int trophies = result == GameResult.WIN ? stageDBData.WinTrophies : result == GameResult.DRAW ? 0 : stageDBData.LossTrophies;
            var stageProfile = StagesData[stageDBData.Id];
            stageProfile.SetScoreIfBest(musicId, bestScore);
            AddTrophies(stageId, musicId, trophies);
            // The stage unlock check runs after trophies change but before MatchesPlayed is
            // incremented, and the dancer check runs after the increment.
            World.SceneComponents.GetComponent<StageListComponent>()?.CheckStagesUnlocking(this);

            MatchesPlayed++;
            World.SceneComponents.GetComponent<CharactersComponent>().CheckDancersUnlocking(this);

            OnStageDataUpdated?.Invoke(this, new StageChangedEventArgs(stageProfile));

            // A cancellation after the save throws instead of returning true.
            await DoSaveProfile(ct);
            ct.ThrowIfCancellationRequested();
            return true;
        }

        /// <summary>
        /// Profile-wide trophy total, kept at 0 or above by AddTrophies.
        /// </summary>
        [SyncReliable]
        public int Trophies { get; set; } = 0;

        /// <summary>
        /// Does nothing for a stage with no record. Only the profile total is clamped: with
        /// Trophies at 3 and a count of -5 it becomes 0, while the stage and music totals drop by
        /// the full 5.
        /// </summary>
        public void AddTrophies(string stageId, string musicId, int count)
        {
            if (StagesData.ContainsKey(stageId))
            {
                StageData data = StagesData[stageId];
                data.AddTrophies(musicId, count);
                Trophies += count;

                if (Trophies < 0)
                    Trophies = 0;
            }
        }

        public int GetTrophiesForStage(string stageId)
        {
            if (StagesData.ContainsKey(stageId))
            {
                return StagesData[stageId].Trophies;
            }
            return 0;
        }

        #region DEBUG
        /// <summary>
        /// Debug hook that adds 5 trophies to the "cheat" stage under music id "0".
        /// </summary>
        [Debug("Profile")]
        public static void Add5Trophies()
        {
            PlayerProfileComponent profile = GameApplication.Instance.World.GetProfileComponent();
            profile.CallAddTrophiesCheat();
        }

        [Remote(RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated, RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated)]
        public void CallAddTrophiesCheat()
        {
            var context = RemoteCall();
            if (context.ShouldInvoke)
            {
                context.Invoke();
            }

            // Creates the stage record first, because AddTrophies ignores stages that are missing.
            StageData stageData = AddStageData("cheat");
            AddTrophies("cheat", "0", 5);
        }
        #endregion

        [SyncReliable]
        public Dictionary<string, StageData> StagesData { get; set; } = new Dictionary<string, StageData>();

        [SyncReliable]
        public BeatTrackingPlayerData TrackingGameplaySessions { get; set; } = new BeatTrackingPlayerData();

        /// <summary>
        /// The data goes to AddTrackingSessionCall with the world's cancellation token.
        /// </summary>
        public void AddTrackingSession(Dictionary<string, int> data)
        {
            AddTrackingSessionCall(data, World.CancellationToken);
        }

        /// <summary>
        /// The stage comes from StageListComponent.CurrentStageId when this runs, not from the
        /// caller, and the scores are added to that stage's tracking data.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Local, RemoteAttribute.Permission.Dedicated)]
        void AddTrackingSessionCall(Dictionary<string, int> data, CancellationToken ct)
        {
            var request = RemoteCall();
            if (request.ShouldInvoke)
            {
                request.Invoke(data, ct);
            }

            StageListComponent stageList = World.SceneComponents.GetComponent<StageListComponent>();
            string stageId = stageList.CurrentStageId;
            TrackingGameplaySessions.GetStage(stageId).AddScores(data);
        }

        /// <summary>
        /// Dancer records keyed by id; GetDancer and AddDancer are the accessors.
        /// </summary>
        [SyncReliable]
        public Dictionary<string, DancerProfileData> Dancers { get; set; } = new Dictionary<string, DancerProfileData>();

        /// <summary>
        /// Sends the whole current TutoActiveByBeat dictionary.
        /// </summary>
        public void SaveTuto()
        {
            MoreAsync.FireAndForgetTask(SetTutoAsync(World.CancellationToken, TutoActiveByBeat));
        }

        private async Task SetTutoAsync(CancellationToken ct, Dictionary<BeatAction.BeatType, bool> tutoActiveByBeat)
        {
            var success = await SetTuto(ct, tutoActiveByBeat);
            ct.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Replaces the dictionary reference as a whole instead of merging entries, and unlike the
        /// score and popup requests it does not save the profile.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated, RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated)]
        async Task<bool> SetTuto(CancellationToken ct, Dictionary<BeatAction.BeatType, bool> tutoActiveByBeat, RemoteSource source = null)
        {
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (bool)await request.InvokeAsync(ct, tutoActiveByBeat);
            }

            TutoActiveByBeat = tutoActiveByBeat;

            ct.ThrowIfCancellationRequested();
            return true;
        }

        /// <summary>
        /// Unlike the other stored collections, this property carries no SyncReliable attribute.
        /// </summary>
        public Dictionary<BeatAction.BeatType, bool> TutoActiveByBeat { get; set; } = new Dictionary<BeatAction.BeatType, bool>();

        [SyncReliable]
        public PopupsData Popups { get; set; } = new PopupsData();

        /// <summary>
        /// These three wrappers use the component's own CancellationToken, not the world's.
        /// </summary>
        public void AddLegalPopupSeen() => AddPopupSeen(CancellationToken, PopupsData.Type.LEGAL);
        public void AddSurveyPopupSeen() => AddPopupSeen(CancellationToken, PopupsData.Type.SURVEY);
        public void AddRateUsPopupSeen() => AddPopupSeen(CancellationToken, PopupsData.Type.RATEUS);
        /// <summary>
        /// async void, so only cancellation is caught here; any other exception from the request is
        /// not handled in this method.
        /// </summary>
        private async void AddPopupSeen(CancellationToken ct, PopupsData.Type popupName)
        {
            try
            {
                var success = await AddPopupSeenRequest(ct, popupName);
                ct.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Raises one counter and then saves. An enum value outside the three cases changes no
        /// counter but still saves and returns true.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated, RemoteAttribute.Permission.Local | RemoteAttribute.Permission.Dedicated)]
        async Task<bool> AddPopupSeenRequest(CancellationToken ct, PopupsData.Type popupName, RemoteSource source = null)
        {
            var request = RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (bool)await request.InvokeAsync(ct, popupName);
            }
            switch(popupName)
            {
                case PopupsData.Type.LEGAL:
                    Popups.LegalPopupSeen += 1;
                    break;
                case PopupsData.Type.SURVEY:
                    Popups.SurveyPopupSeen += 1;
                    break;
                case PopupsData.Type.RATEUS:
                    Popups.RateUsPopupSeenCount += 1;
                    break;
            }

            await DoSaveProfile(ct);
            ct.ThrowIfCancellationRequested();

            return true;
        }
    }
}

/*
 * Owns the stage table and tracks the current stage, current music and any pending load, which
 * many members read and write. LoadStage and LoadLevel skip work while a load is pending, then go
 * through Remote methods: when ShouldInvoke is true, these forward the same arguments to the other
 * side; otherwise they do the work locally and clear the pending flag.
 * GenerateMusicForStageRequest stores a weighted random music id in the player profile as
 * NextMusicId, and LoadStageCall later reads it back. OnStart computes stage max scores once and
 * raises OnLevelLoaded for a pending load before clearing it. CheckStagesUnlocking gives a profile
 * entries for the stages its trophies allow and logs a tracking event for each one it adds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Analytics;
using Game.Gameplay;
using Game.Player;
using Ixtarex.Engine.VSS;
using Ixtarex.DeltaDNA;
using Ixtarex.OnlinePlatform;

namespace Game
{
    public class StageListComponent : TableComponent
    {
        public class LoadingStageArgs : EventArgs
        {
            public LoadingStageArgs(StageData stage)
            {
                Stage = stage;
            }

            public StageData Stage { get; private set; }
        }

        public class StageMusicGeneratedArgs : EventArgs
        {
            public StageMusicGeneratedArgs(string stageId, string musicId)
            {
                StageId = stageId;
                MusicId = musicId;
            }

            public string StageId { get; private set; }
            public string MusicId { get; private set; }
        }

        public string StageListTableName { get; set; } = "StageList";
        private StageDataCollection stageDataCollection;
        public StageDataCollection StageDataCollection { get { return stageDataCollection; } }
        public string CurrentStageId { get; set; }
		/// <summary>
		/// A non-empty value marks a load in progress. On the forwarding side, nothing here clears
		/// it except OnStart, so LoadStage and LoadLevel are ignored until then.
		/// </summary>
		private string LoadingStageId { get; set; }        
        public bool IsLoadingStage { get { return !string.IsNullOrEmpty(LoadingStageId); } }
        /// <summary>
        /// Indexes the table directly, so any non-empty CurrentStageId must exist as a key.
        /// </summary>
        public StageData CurrentStageData { get { return string.IsNullOrEmpty(CurrentStageId) ? null : StageDataCollection[CurrentStageId]; } }

        public string MusicListTableName { get; set; } = "MusicList";
        public string CurrentMusicId { get; set; }
        public MusicData CurrentMusicData { get { return string.IsNullOrEmpty(CurrentMusicId) ? null : GetMusicData(CurrentMusicId); } }
        /// <summary>
        /// Returns 0 when there is no World or no profile for the credential.
        /// </summary>
        public int GetCurrentStageBestScore(Credential fedId)
        {
            PlayerProfileComponent profile = World?.GetProfileComponent(fedId);

            return profile?.GetBestScore(CurrentStageData) ?? 0;
        }

        /// <summary>
        /// Makes ComputeMaxScores run only once for each component instance.
        /// </summary>
        private bool maxScoresLoaded = false;

        public event EventHandler<LoadingStageArgs> OnLevelLoaded;
        public event EventHandler<StageMusicGeneratedArgs> OnMusicGenerated;


        protected override void OnCreate()
        {
            base.OnCreate();
            // The table is bound here, so members that read stageDataCollection depend on OnCreate
            // having run.
            stageDataCollection = GetTable<StageDataCollection>(StageListTableName);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Runs before OnLevelLoaded is raised, so handlers already see the computed MaxScore
            // values.
            ComputeMaxScores();

            if (!string.IsNullOrEmpty(LoadingStageId))
            {
                OnLevelLoaded?.Invoke(this, new LoadingStageArgs(GetStageData(LoadingStageId)));
                LoadingStageId = null;
            }
        }

        public StageData GetStageData(string stageId)
        {
            return StageDataCollection[stageId];
        }

        /// <summary>
        /// Returns -1 for an unknown id, where GetStageData indexes the table directly.
        /// </summary>
        public int GetStageMaxScore(string stageId)
        {
            if (stageDataCollection.Keys.Contains(stageId))
                return stageDataCollection[stageId].MaxScore;

            return -1;
        }

        public StageData GetStageDataByLevel(string levelPath)
        {
            // Returns the first stage whose Path equals levelPath exactly, or null if none does.
            return stageDataCollection.FirstOrDefault(s => s.Path == levelPath);
        }

        public void LoadStage(string stageId)
        {
            if (!IsLoadingStage)
            {
                LoadStageCall(stageId, World.CancellationToken);
            }
        }

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
        private void LoadStageCall(string stageId, CancellationToken ct, RemoteSource source = null)
        {
            // Both are set before the branch, so the forwarding side also records the stage as
            // current and pending.
            LoadingStageId = stageId;
            CurrentStageId = stageId;

            var call = this.RemoteCall();
            if (call.ShouldInvoke)
            {
                call.Invoke(stageId, ct);
            }
            else
            {
                var profile = World.GetProfileComponent(source);
                var stageData = profile.GetStageData(stageId);

                // Reads the id that GenerateMusicForStageRequest stored in this profile's stage
                // entry.
                CurrentMusicId = stageData.NextMusicId;

                StageData data = GetStageData(stageId);

                World?.LoadLevelFromFile(data.Path);
                LoadingStageId = null;
            }
        }

        public async Task<string> GenerateMusicForStageToServer(string stageId, CancellationToken ct)
        {
            string musicId = await GenerateMusicForStageRequest(stageId, ct);

            // The check comes after the reply arrives, so a cancelled request throws and leaves
            // CurrentMusicId unchanged.
            ct.ThrowIfCancellationRequested();

            CurrentMusicId = musicId;

            return musicId;
        }

        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
        private async Task<string> GenerateMusicForStageRequest(string stageId, CancellationToken ct, RemoteSource source = null)
        {
            var request = this.RemoteRequest();
            if (request.ShouldInvoke)
            {
                return (string)await request.InvokeAsync(stageId, ct);
            }
            else
            {
                var profile = World.GetProfileComponent(source);
                var stageData = GetStageData(stageId);
                // The picked id is written to this entry as NextMusicId, where LoadStageCall later
                // reads it.
                var stageProfileData = profile.AddStageData(stageId);

                string musicId = GenerateMusicForStage(stageData, profile);

                CurrentMusicId = musicId;

                stageProfileData.NextMusicId = musicId;

                return musicId;
            }
        }

        private void GenerateMusicForStages(PlayerProfileComponent profile)
        {
            foreach (var stage in stageDataCollection)
                GenerateMusicForStage(stage, profile);
        }

        /// <summary>
        /// Adds a profile entry for the stage if it has none, then returns the MusicId of a
        /// weighted random pick without storing it anywhere.
        /// </summary>
        private string GenerateMusicForStage(StageData stageData, PlayerProfileComponent profile)
        {
            var profileStageData = profile.GetStageData(stageData.Id);
            if (profileStageData == null)
                profileStageData = profile.AddStageData(stageData.Id);
            string musicId = GetRandomMusicForStage(stageData)?.MusicId;

            return musicId;
        }

        public void LoadLevel(string levelPath)
        {
            if (!IsLoadingStage)
            {
                LoadLevelCall(levelPath, World.CancellationToken);
            }
        }

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]

        private void LoadLevelCall(string levelPath, CancellationToken ct, RemoteSource source = null)
        {
            // The id stays null when the path matches no stage, so IsLoadingStage stays false for
            // plain levels.
            LoadingStageId = GetStageDataByLevel(levelPath)?.Id;

            var call = this.RemoteCall();
            if (call.ShouldInvoke)
            {
                call.Invoke(levelPath, ct);
            }
            else
            {
                World?.LoadLevelFromFile(levelPath);
                LoadingStageId = null;
            }
        }

        private void ComputeMaxScores()
        {
            if (maxScoresLoaded)
                return;

            // The flag is set before the component check, so a missing parser or manager is never
            // retried by a later OnStart.
            maxScoresLoaded = true;
            var midiParser = World.EnumerateActiveComponents<MidiParserComponent>().FirstOrDefault();
            var vssManager = World.LevelComponents.GetComponent<GameVssManagerComponent>();
            var sequencer = World.LevelComponents.GetComponent < SequencerComponent >();
            // Max scores are filled only when a MidiParserComponent and a GameVssManagerComponent
            // are both present.
            if (midiParser != null && vssManager != null)
            {
                foreach (var stage in stageDataCollection)
                {
                    var musicData = GetRandomMusicForStage(stage);

                    var music = GetMusicData(musicData.MusicId);
                    stage.MaxScore = music.MaxScore;
                }
            }
        }

        /// <summary>
        /// Weighted random pick over the table named by stage.MusicListTableName. For weights 3, 0,
        /// 5 the sum is 8; a draw of 4.2 fails 4.2 &lt; 3, skips the zero-weight row, and passes
        /// 4.2 &lt; 8, so the third row is returned. Zero-weight rows are never chosen, and the
        /// first row is returned when the weight sum is not positive or the loop finds no match.
        /// </summary>
        private StageMusicData GetRandomMusicForStage(StageData stage)
        {
            GameRandom random = new GameRandom();
            var musics = GetTable<StageMusicDataCollection>(stage.MusicListTableName);
            float weightSum = musics.Sum(x => x.Weight);
            if (weightSum > 0)
            {
                float weightToPass = random.NextFloatInRange(0, weightSum);

                float currentWeightSum = 0;
                for (int i = 0; i < musics.Count(); ++i)
                {
                    var musicData = musics.ElementAt(i);
                    int weight = musicData.Weight;
                    if (weight > 0)
                    {
                        if (weightToPass < currentWeightSum + weight)
                        {
                            return musicData;
                        }
                    }

                    // Zero weights add nothing, so the running total stays equal to the start of
                    // the next positive-weight row.
                    currentWeightSum += weight;
                }
            }

            return musics.First();
        }

        public MusicData GetMusicData(string musicId)
        {
            // Looks up the music table by name on every call.
            var musicDataTable = GetTable<MusicDataCollection>(MusicListTableName);
            return musicDataTable[musicId];
        }

        public List<MusicData> GetMusicsList()
        {
            var musicDataTable = GetTable<MusicDataCollection>(MusicListTableName);
            return musicDataTable.ToList();
        }

        public void CheckStagesUnlocking(PlayerProfileComponent profile)
        {
            int trophies = profile.Trophies;
            // For example, with 120 trophies a stage needing 100 is unlocked and one needing 150
            // is not.
            foreach (StageData stageData in this.StageDataCollection)
            {
                if (trophies >= stageData.TrophiesNeeded)
                {
                    PlayerProfileComponent.StageData profileStageData = profile.GetStageData(stageData.Id);
                    // Only stages with no profile entry yet are added and tracked, so each stage
                    // sends stageUnlocked at most once per profile.
                    if (profileStageData == null)
                    {
                        profileStageData = profile.AddStageData(stageData.Id);

                        int param_trophies = trophies;
                        string param_stageID = stageData.Id;
                        Dictionary<string, object> properties = new Dictionary<string, object>();
                        properties.Add("stageID", param_stageID);
                        properties.Add("trophies", param_trophies);
                        GameTrackingComponent.TrackEvent("stageUnlocked", properties);
                    }
                }
            }
        }
    }
}

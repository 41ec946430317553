/*
 * Decides for each beat type whether tutorial hints are shown for the player's notes. At gameplay
 * start, each type's on/off flag is loaded from the player profile. Every ended player beat action
 * updates success and miss counters that switch the flag. At gameplay end, all tracked flags are
 * written back and saved. ShouldShowHint answers from the same per-type entries.
 */
using Game.Player;
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Gameplay
{
    [Aspects.FastAccess]
    public class TutoComponent : Component
    {
        GameplayManagerComponent gameplayManager;

        protected override void OnCreate()
        {
            base.OnCreate();

            gameplayManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();
        }
        /// <summary>
        /// Only overwrites TutoActive: counters from earlier play are kept, and types absent from
        /// the profile keep their current flag.
        /// </summary>
        private void LoadProfileTuto(PlayerProfileComponent profile)
        {
            foreach (var beatType in profile.TutoActiveByBeat)
            {
                var beatCount = GetOrCreateCounts(beatType.Key);
                beatCount.TutoActive = beatType.Value;
            }
        }
        private class BeatCounts
        {
            /// <summary>
            /// Defaults to true, so a beat type never seen before shows hints.
            /// </summary>
            public bool TutoActive { get; set; } = true;
            public int Misses { get; set; }
            public int Successes { get; set; }
        }
        private Dictionary<BeatAction.BeatType, BeatCounts> CountsByBeat { get; set; } = new Dictionary<BeatAction.BeatType, BeatCounts>();
        
        public override void OnStart()
        {
            base.OnStart();
            gameplayManager.OnGameplayStarted += GameplayManager_OnGameplayStarted;
            gameplayManager.OnBeatActionEnded += GameplayManager_OnBeatActionEnded;
            gameplayManager.OnGameplayEnded += GameplayManager_OnGameplayEnded;
        }

        public override void OnStop()
        {
            base.OnStop();
            gameplayManager.OnGameplayStarted -= GameplayManager_OnGameplayStarted;
            gameplayManager.OnBeatActionEnded -= GameplayManager_OnBeatActionEnded;
            gameplayManager.OnGameplayEnded -= GameplayManager_OnGameplayEnded;
        }

        private void GameplayManager_OnGameplayStarted(object sender, System.EventArgs e)
        {
            LoadProfileTuto(World.GetProfileComponent());
        }

        private void GameplayManager_OnBeatActionEnded(object sender, BeatActionGameplayEventArgs e)
        {
            // We only care for player notes
            if (e.BeatActionEvent.Action.User != PlayerUserId.Player)
                return;
            var beatCount = GetOrCreateCounts(e.BeatActionEvent.Action.Type);

            // IsValid needs GOOD or better, so BAD counts as a miss. Successes are counted only
            // while hints are on, and misses only while they are off. Turning hints off zeroes
            // Misses, and turning them on zeroes Successes. Example: with a disable count of 3,
            // the third valid hit turns hints off; later misses then count toward
            // TutoMissCountsToEnable.
            if (e.BeatActionEvent.Result.IsValid && beatCount.TutoActive)
            {
                beatCount.Successes++;
                if (beatCount.Successes >= gameplayManager.GameplaySettings.TutoSuccessCountsToDisable)
                {
                    beatCount.TutoActive = false;
                    beatCount.Misses = 0;
                }
            }
            if (!e.BeatActionEvent.Result.IsValid && !beatCount.TutoActive)
            {
                beatCount.Misses++;
                if (beatCount.Misses >= gameplayManager.GameplaySettings.TutoMissCountsToEnable)
                {
                    beatCount.TutoActive = true;
                    beatCount.Successes = 0;
                }
            }
        }
        public bool ShouldShowHint(BeatAction action)
        {
            // We only care for player notes
            if (!Enabled || action.User != PlayerUserId.Player)
                return false;
            var player = World.GetProfileComponent();
            // Creates a default entry when one is missing, so an unknown type answers true.
            var beatCount = GetOrCreateCounts(action.Type);
            return beatCount.TutoActive;
        }

        private BeatCounts GetOrCreateCounts(BeatAction.BeatType beatType)
        {
            if (!CountsByBeat.ContainsKey(beatType))
            {
                CountsByBeat[beatType] = new BeatCounts();
            }
            return CountsByBeat[beatType];
        }

        private void GameplayManager_OnGameplayEnded(object sender, GameplayEndedEventArgs e)
        {
            var player = World.GetProfileComponent();
            foreach (var beatItem in CountsByBeat)
            {
                // The indexer adds or overwrites, so every type seen this session is stored,
                // including ones not loaded from the profile.
                player.TutoActiveByBeat[beatItem.Key] = beatItem.Value.TutoActive;
            }
            player.SaveTuto();
        }
    }
}

/*
 * Holds the sound and VSS action names used in gameplay and triggers crowd audio from gameplay
 * manager events. OnCreate looks up the gameplay manager and the first active VSS manager. OnStart
 * and OnStop, which subscribe and unsubscribe the handlers, depend on OnCreate having run. The
 * crowd cheer plays on start, and the ambient crowd plays when gameplay starts and stops when it
 * ends; each action name is built by adding play_ or stop_ in front of the stored name. The VSS
 * manager reads WinBattleAction and LoseBattleAction from here when battle music ends on a client.
 */
using Game.Player;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.Gameplay
{
    [Component("Audio/GameplaySettings")]
    [Aspects.FastAccess]
    public class GameplayAudioSettingsComponent : Component
    {
        GameplayManagerComponent gameplayManager;
        GameplayVssManagerComponent vssComponent = null;
        public string PerfectSound { get; set; }
        public string MissSound { get; set; }
        public string FailSound { get; set; }
        public string StopBeatSound { get; set; }
        public string SfxCrowdAmbient { get; set; }
        public string SfxBeginLevelCrowdCheer { get; set; }
        public string WinBattleAction { get; set; }
        public string LoseBattleAction { get; set; }
        public List<AudioComboSetting> ComboSettings { get; set; }

        protected override void OnCreate()
        {
            base.OnCreate();

            gameplayManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();
            // May be null; every call through it uses ?. so audio is skipped when no VSS manager
            // is active.
            vssComponent = World.EnumerateActiveComponents<GameplayVssManagerComponent>()?.FirstOrDefault();
        }

        public override void OnStart()
        {
            base.OnStart();
            gameplayManager.OnGameplayStarted += GameplayManager_OnGameplayStarted;
            gameplayManager.OnGameplayEnded += GameplayManager_OnGameplayEnded;
            gameplayManager.OnBeatActionEnded += GameplayManager_OnBeatActionEnded;

            vssComponent?.StartAction("play_" + SfxBeginLevelCrowdCheer);
        }

        public override void OnStop()
        {
            base.OnStop();
            gameplayManager.OnGameplayStarted -= GameplayManager_OnGameplayStarted;
            gameplayManager.OnGameplayEnded -= GameplayManager_OnGameplayEnded;
            gameplayManager.OnBeatActionEnded -= GameplayManager_OnBeatActionEnded;
        }

        private void GameplayManager_OnGameplayStarted(object sender, System.EventArgs e)
        {
            vssComponent?.StartAction("play_" + SfxCrowdAmbient);
        }

        private void GameplayManager_OnGameplayEnded(object sender, GameplayEndedEventArgs e)
        {
            vssComponent?.StartAction("stop_" + SfxCrowdAmbient);
        }

        private void GameplayManager_OnBeatActionEnded(object sender, BeatActionGameplayEventArgs e)
        {
            var action = e.BeatActionEvent.Result;
        }

        /// <summary>
        /// Returns the sound of the first setting whose inclusive Min..Max range holds the streak,
        /// so when ranges overlap, list order wins. ComboSettings must be set before calling.
        /// Example: a streak of 12 against the default 1..10 matches nothing and yields null.
        /// </summary>
        private string GetComboSound(int notesStreak)
        {
            foreach (var combo in ComboSettings)
            {
                if (combo.Max >= notesStreak && combo.Min <= notesStreak)
                {
                    return combo.Sound;
                }
            }
            return null;
        }

        public List<AudioBeatSetting> BeatSettings { get; set; } = new List<AudioBeatSetting>();

        public class AudioBeatSetting
        {
            public BeatAction.BeatType Type { get; set; }
            public string Sound { get; set; }
        }

        public class AudioComboSetting
        {
            public int Min { get; set; } = 1;
            public int Max { get; set; } = 10;
            public string Sound { get; set; }
        }
    }
}

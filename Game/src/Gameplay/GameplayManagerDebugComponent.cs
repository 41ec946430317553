using Game.Player;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Threading.Tasks;
namespace Game.Gameplay
{
    /// <summary>
    /// Offline bot duel with a fixed stage, song and both dancers taken from these overrides
    /// instead of the profile and the offline opponent.
    /// </summary>
    public class GameplayManagerDebugComponent : GameplayOfflineBotManagerComponent
    {
        /// <summary>
        /// Music ID to be loaded - which can be overriden from the inspector
        /// </summary>
        public string MusicIdOverride { get; set; } = "0";

        /// <summary>
        /// Stage ID to be loaded - which can be overriden from the inspector
        /// </summary>
        public string StageIdOverride { get; set; } = "1";

        /// <summary>
        /// Player character we want to load, just ignore the one from the Profile
        /// </summary>
        public string PlayerIdOverride { get; set; } = "Blue01";
        /// <summary>
        /// Opponenet we want to load, just ignore the one from the Offline Opponent
        /// </summary>
        public string OpponentIdOverride { get; set; } = "Yellow01";
        private bool profileLoaded = false;
        public override void OnStart()
        {
            base.OnStart();
            // Subscribed before anything loads, so the ready event can start the match once
            // loading finishes.
            OnGameplayReady += GameplayManagerDebugComponent_OnGameplayReady;
            // Overide our current stage and music selection
            World.SceneComponents.GetComponent<StageListComponent>().CurrentStageId = StageIdOverride;
            World.SceneComponents.GetComponent<StageListComponent>().CurrentMusicId = MusicIdOverride;
            // We need to await for the Profile to finish loading before the manager does.
            MoreAsync.FireAndForgetTask(WaitProfile()); // We need this for when we Run the game directly
        }
        private async Task WaitProfile()
        {
            await World.GetProfileManager().GetUserComponentAsync<PlayerProfileComponent>(CancellationToken); // We are guaranteeing that the profile is loaded before the game starts .            
            // Stops here if the component was torn down while waiting, so Load never runs on a
            // stopped manager.
            CancellationToken.ThrowIfCancellationRequested();
            profileLoaded = true;
            Load();
        }

        public override void Load()
        {
            if (!profileLoaded) return; // We skip this if the profile is not loaded yet
            // Together with the profile check this keeps one load, whichever path calls Load
            // first.
            if (loading) return; // We dont want to double load the game , Gameplay has already started to load.
            loading = true;
            ready = false;
            World.SceneComponents.GetComponent<CharactersComponent>().NextOpponentId = OpponentIdOverride;
            LoadCharacters();

            sequencerComponent.OnMidiLoaded += SequencerComponent_OnMidiLoaded;
            // The song id comes from the override, not from the stage list selection.
            sequencerComponent.Load(Players, MusicIdOverride);
        }        
        private void GameplayManagerDebugComponent_OnGameplayReady(object sender, System.EventArgs e)
        {
            // Start only once, after the profile is loaded
            if (!started && profileLoaded)
                Start();
        }

        protected override void StartSequencer()
        {
            // Removing before adding keeps a single handler if the sequencer is started again.
            sequencerComponent.OnBeatActionUpdated -= SequencerComponent_OnBeatActionUpdated;
            sequencerComponent.OnBeatActionUpdated += SequencerComponent_OnBeatActionUpdated;
            sequencerComponent.OnEndGame += SequencerComponent_OnEndGame;

            sequencerComponent.StartSequencer(MusicIdOverride);
            TriggerOnGameplayStarted();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public override void LoadCharacters()
        {
            // Active Player
            string playerId = "player";
            if (!World.IsServer())
            {
                if (World.GetProfileComponent() != null)
                {
                    playerId = World.GetProfileComponent().FedId.ToString();
                }
            }
            // Create the player
            Player player = CreatePlayer(playerId, PlayerIdOverride, 0);
            player.IsPlayer = true;
            // ONLY from client,server will always have a profile=null
            player.Profile = World.IsServer() ? null : World.GetProfileComponent();

            // The human is keyed by its FedId on clients and by "player" on the server or without
            // a profile.
            Players[playerId] = player;
            // Prepare the game Player                        
            ActivatePlayer(player);
            // Strips any AI from the human's character, so only input drives it unless
            // invincibility puts it into the idle NONE mode.
            player.CharacterComponent.RemoveAI();
            if (GameplaySettings.IsInvincible)
                player.CharacterComponent.SwitchAI(BOT_AI_TYPE.NONE); // Make the player idle

            // Bot
            string botPlayerId = "bot";
            Player botPlayer = CreatePlayer(botPlayerId, OpponentIdOverride, 1);
            botPlayer.IsPlayer = false;            
            // Null-conditional: with no fake opponent user the name falls back to the Id and the
            // avatar to the ghost image.
            botPlayer.DisplayedName = charactersComponent.OpponentFakeUser?.Name;
            botPlayer.Avatar = charactersComponent.OpponentFakeUser?.Avatar;

            SetBotAI(botPlayer);

            Players[botPlayerId] = botPlayer;
        }
    }
}

/*
 * Runs a dance duel on top of the shared gameplay manager. On start it builds a match id and sends
 * a startDuel tracking event. It then loads beat-to-bone templates for each player in turn and
 * calls Ready after the last one. During play it passes beat actions only to the active player,
 * and the AI takes them when needed. Switch and ending steps each wait on a flow component event:
 * every handler detaches itself before moving on, so switch-out, the swap and switch-in always run
 * in that order.
 */
using Game.Analytics;
using Game.Player;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Game.Gameplay
{
    public class GameplayDuelManagerComponent : GameplayManagerComponent
    {
        [Browsable(true)]
        public List<GameObject> SpawnPoints { get; set; }
        protected CharactersComponent charactersComponent;
        /// <summary>
        /// Cache of character templates keyed by dancer id, read by LoadCharacterTemplate.
        /// </summary>
        private Dictionary<string, GameObject> loadedCharacters = new Dictionary<string, GameObject>();
        /// <summary>
        /// Position in Players of the player whose templates are loading; starts at 0 and is
        /// advanced only by the load-ended handler.
        /// </summary>
        private int b2bLoadingPlayer = 0;
        protected Time lastSwitchTime;
        /// <summary>
        /// Static, so the id from the latest Start is shared by every instance of this manager.
        /// </summary>
        public static string MatchID { get; private set; }

        // Called on create
        protected override void OnCreate()
        {
            base.OnCreate();
            charactersComponent = World.SceneComponents.GetComponent<CharactersComponent>();
        }

        // Called when play
        public override void Start()
        {
            base.Start();            
            // Match id seed: the current UTC time as text followed by the local profile's FedId.
            var timeString = System.DateTime.UtcNow.ToString() + (string)Game.Player.PlayerProfileSceneExtension.GetProfileComponent(World).FedId;
            System.Random rand = new System.Random();
            // Next(2, 15) excludes 15, so 2 to 14 characters are appended, each copied from a
            // random position of the growing string; a 30-character seed with 5 picks gives 35
            // characters.
            var randomCount = rand.Next(2, 15);
            for (int _i = 0; _i < randomCount; _i++)
            {
                var char_index = rand.Next(0, timeString.Length);
                timeString += timeString[char_index];
            }
            MatchID = timeString;
            var properties = new Dictionary<string, object>();
            properties.Add("playerCharacterID", charactersComponent.SelectedCharacterId);
            properties.Add("opponentCharacterID", charactersComponent.NextOpponentId);
            properties.Add("venueID", stageListComponent.CurrentStageId);
            properties.Add("songID", stageListComponent.CurrentMusicId);
            properties.Add("matchID", MatchID);
            GameTrackingComponent.TrackEvent("startDuel", properties);
        }

        // Called when play
        public override void Load()
        {

            LoadCharacters();
            base.Load();
        }

        // Loads the characters
        public virtual void LoadCharacters() { }

        // Load
        protected override void LoadBeatToBone(List<BeatPattern> beatPatterns, List<BeatEvent> beatEvents)
        {
            // Find current player
            b2bLoaderComponent.OnLoadEnded += B2bLoaderComponent_OnLoadEnded;
            Player playerToLoad = Players.ElementAt(b2bLoadingPlayer).Value;
            List<BeatPattern> currentPatterns = beatPatterns.Where(x => x.DanceStyle == playerToLoad.DancerData.DanceStyle).ToList();
            // Completion is reported through OnLoadEnded, subscribed just above, which chains on
            // to the next player.
            b2bLoaderComponent.LoadTemplates(this.stageListComponent.CurrentMusicId, playerToLoad.DancerData.AnimationDico);
        }


        /// <summary>
        /// Chains the per-player loads. With two players, index 0 finishes, 0+1 &gt;= 2 is false,
        /// so the index becomes 1 and loading repeats; when index 1 finishes, 2 &gt;= 2 and Ready
        /// is called.
        /// </summary>
        protected override void B2bLoaderComponent_OnLoadEnded(object sender, EventArgs e)
        {
            // Detached before LoadBeatToBone subscribes again, so only one subscription is live
            // per load.
            b2bLoaderComponent.OnLoadEnded -= B2bLoaderComponent_OnLoadEnded;
            if (b2bLoadingPlayer + 1 >= Players.Count)
            {
                Ready();
            }
            else
            {
                b2bLoadingPlayer++;
                LoadBeatToBone(this.sequencerComponent.BeatPatterns, this.sequencerComponent.BeatEvents);
            }
        }

        // Loads character template
        protected GameObject LoadCharacterTemplate(string dancerId)
        {
            // A cached template is returned as is; otherwise the dancer's template file is
            // instantiated as a new game object.
            if (loadedCharacters.ContainsKey(dancerId))
                return loadedCharacters[dancerId];

            DancerData data = charactersComponent.DancersData[dancerId];
            GameObject go = GameObject.AddGameObjectFromFile(data.Template);

            return go;
        }

        // Called when an action has been loaded from the b2b resource
        protected override void SequencerComponent_OnBeatActionUpdated(object sender, BeatActionEventArgs e)
        {
            // Only the active player's actions are processed; an action for any other player is
            // deactivated and skips the base handler.
            if (CurrentPlayer != null && CurrentPlayer.Id == e.Action.PlayerId)
            {
                b2bLoaderComponent.SetAnimationBone(e.Action, CurrentPlayer.DancerData.AnimationDico);
                // Non-human players, and every player when invincibility is on, act as bots: input
                // is disabled and unfinished actions are queued on the character's AI.
                if (!CurrentPlayer.IsPlayer || sequencerComponent.GameplaySettings.IsInvincible)
                {
                    e.Action.User = UserType.BOT;
                    e.Action.IsInputDisabled = true;
                    if (!e.Action.IsFinished)
                    {
                        CurrentPlayer.CharacterComponent.AIComponent.RegisterActionToExecute(e.Action);
                    }
                }

                base.SequencerComponent_OnBeatActionUpdated(sender, e);
            }
            else
            {
                e.Action.Deactivate();
            }
        }

        #region Flows

        // Activate player to be played
        protected void ActivatePlayer(Player player)
        {
            sequencerComponent.CurrentGameplayAnimator = player.CharacterComponent.Animator;
        }

        // Deactivate player to be played
        protected void DeactivatePlayer(Player player)
        {
        }

        // Triggers the intro
        protected override void TriggerIntroFlow()
        {
            gameplayFlowComponent.OnIntroEnded += GameplayFlowComponent_OnIntroEnded;
            gameplayFlowComponent.DoIntro(CurrentPlayer);
            // The sequencer starts at once, not when the intro ends; the intro-ended handler only
            // detaches itself.
            StartSequencer();
        }

        // Call back on intro ended
        private void GameplayFlowComponent_OnIntroEnded(object sender, FlowEventArgs e)
        {
            gameplayFlowComponent.OnIntroEnded -= GameplayFlowComponent_OnIntroEnded;
        }

        // Triggers the switch
        protected override void TriggerSwitchFlow()
        {
            base.TriggerSwitchFlow();
            gameplayFlowComponent.OnSwitchEnded += GameplayFlowComponent_OnSwitchOutEnded;
            // First phase: the current player's switch-out animation; switchIn false skips the
            // camera move.
            gameplayFlowComponent.DoSwitch(CurrentPlayer, GetOpponent(CurrentPlayer.Id), false);
        }

        // Call back on switch out to switch in the player again
        private void GameplayFlowComponent_OnSwitchOutEnded(object sender, FlowEventArgs e)
        {
            // DoSwitch runs first so activatedPlayerIndex and the turn count are updated before
            // CurrentPlayer is read for switch-in. The out handler is swapped for the in handler
            // so the next OnSwitchEnded ends the sequence instead of swapping again.
            DoSwitch();
            gameplayFlowComponent.OnSwitchEnded -= GameplayFlowComponent_OnSwitchOutEnded;
            gameplayFlowComponent.OnSwitchEnded += GameplayFlowComponent_OnSwitchInEnded;
            gameplayFlowComponent.DoSwitch(CurrentPlayer, GetOpponent(CurrentPlayer.Id), true);
        }

        // Call Back when switching is done
        private void GameplayFlowComponent_OnSwitchInEnded(object sender, FlowEventArgs e)
        {
            gameplayFlowComponent.OnSwitchEnded -= GameplayFlowComponent_OnSwitchInEnded;
        }

        // Does the switching in game
        private void DoSwitch()
        {
            Player playerOut = CurrentPlayer;
            Player playerIn = GetOpponent(CurrentPlayer.Id);
            ActivatePlayer(playerIn);
            playerIn.CurrentTurn++;
            activatedPlayerIndex = Players.FindIndex(x => x.Key == playerIn.Id);
            lastSwitchTime = Time.FromMilliseconds(sequencerComponent.CurrentTime.Milliseconds);
            // Remaining switches are the maximum minus those done, e.g. a maximum of 6 with
            // SwitchCount 2 reports 4.
            OnCharacterSwitched?.Invoke(this, new CharacterSwitchEventArgs(playerIn, playerOut, SwitchCount, sequencerComponent.GetSwitchesMaxCount() - SwitchCount));
        }

        // Triggers the end of the game play
        protected override void TriggerEndFlow()
        {
            Player winner = ComputeCurrentWinner();
            Player localPlayer = GetLocalUserPlayer();
            Player other = GetOpponent(localPlayer.Id);
            // The outro plays for the local player, whose animator is made active first;
            // EndGameplay waits for the outro-ended event.
            ActivatePlayer(localPlayer);
            gameplayFlowComponent.OnOutroEnded += GameplayFlowComponent_OnOutroEnded;
            gameplayFlowComponent?.DoOutro(localPlayer);
        }

        // Called when outro is over
        private void GameplayFlowComponent_OnOutroEnded(object sender, FlowEventArgs e)
        {
            gameplayFlowComponent.OnOutroEnded -= GameplayFlowComponent_OnOutroEnded;
            EndGameplay();
        }

        // Gets th elocal user player
        public Player GetLocalUserPlayer()
        {
            // On the server there is no local profile, so this returns null.
            if (World.IsServer())
                return null;
            Game.Player.PlayerProfileComponent profile = Game.Player.PlayerProfileSceneExtension.GetProfileComponent(World);
            return Players.FirstOrDefault(x => x.Value.Id == (string)profile.FedId).Value;
        }
        #endregion
    }
}

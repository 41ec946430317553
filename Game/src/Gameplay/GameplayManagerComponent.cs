/*
 * Coordinates one gameplay match. Loading starts at post-start: the sequencer loads MIDI for the
 * player dictionary, and its load event either hands patterns to the beat-to-bone step or marks
 * the component ready. Start runs the intro flow, which subscribes to sequencer beat-action and
 * end-game events and starts the sequencer. Stop unsubscribes, stops the sequencer and runs the
 * end flow, which picks a winner by stamina and then score and raises the ended event. Misses
 * drain stamina until a player at zero stops the match, and the loading and started flags make
 * repeated Load and Start calls no-ops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Aspects;
using Ixtarex.Util;

using Game.Gameplay.Beat2Bone;
using Game.Gameplay.Stage;
using Game.Gameplay.UI;
using Game.Gameplay.UI.DynamicItemProvider;
using Game.Player;
using Game.Audio;

namespace Game.Gameplay
{
    [Component("Game/GameplayManager")]
    public class GameplayManagerComponent : Component, IFastAccess
    {
        public GameplaySettingsComponent GameplaySettings { get; set; }
        protected ScoringComponent ScoringComponent { get => GetComponent<ScoringComponent>(); }

        /// <summary>
        /// loading blocks a second Load until Ready clears it; started makes Start run once and is
        /// cleared at the end of Stop.
        /// </summary>
        protected bool loading = false;
        protected bool ready = false;
        protected bool started = false;

        /// <summary>
        /// Positional index into the Players dictionary's enumeration order, read by CurrentPlayer;
        /// at zero it selects the first entry.
        /// </summary>
        protected int activatedPlayerIndex = 0;
        private int switchCount = 0;

        protected SequencerComponent sequencerComponent;
        protected BeatToBoneLoaderComponent b2bLoaderComponent;
        protected StageListComponent stageListComponent;
        protected GameplayFlowComponent gameplayFlowComponent;
        protected TutoComponent tutoComponent;

        protected List<BeatPattern> beatPatterns;
        protected List<BeatEvent> beatEvents;

        public event EventHandler<EventArgs> OnGameplayReady;
        public event EventHandler<EventArgs> OnGameplayStarted;
        public event EventHandler<GameplayEndedEventArgs> OnGameplayEnded;
        public event EventHandler<BeatActionGameplayEventArgs> OnBeatActionUpdated;
        public event EventHandler<BeatActionGameplayEventArgs> OnBeatActionEnded;
        public event EventHandler<EventArgs> OnClearAllDisplayedBeat;
        /// <summary>
        /// Unlike the members above, these two are plain delegate fields rather than events, so
        /// outside code can assign or invoke them directly.
        /// </summary>
        public EventHandler<CharacterSwitchEventArgs> OnCharacterSwitched;
        public EventHandler<GameplayStaminaEventArgs> OnStaminaChanged;

        public GameModeType GameMode { get; set; } = GameModeType.HotSeat;
        public int SwitchCount { get => switchCount; }
        public bool IsReady { get => ready; }
        public bool IsSequencerStarted { get => sequencerComponent?.SequencerStarted ?? false; }
        protected Dictionary<string, Player> Players { get; set; } = new Dictionary<string, Player>();
        /// <summary>
        /// Returns null only when Players is empty; otherwise ElementAt throws if
        /// activatedPlayerIndex is past the last entry.
        /// </summary>
        public Player CurrentPlayer { get => Players.Count > 0 ? Players.ElementAt(activatedPlayerIndex).Value : null; }
        /// <summary>
        /// When nothing matches, FirstOrDefault yields a default KeyValuePair whose Value is null,
        /// so this returns null instead of throwing.
        /// </summary>
        public Player Player { get => Players.Where(p => p.Value.IsPlayer).FirstOrDefault().Value; }
        public Player Opponent { get => Players.Where(p => !p.Value.IsPlayer).FirstOrDefault().Value; }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Lookups are cached once; b2bLoaderComponent may be null, and that choice decides the
            // path taken after the MIDI loads.
            sequencerComponent = World.LevelComponents.GetComponent<SequencerComponent>();
            gameplayFlowComponent = World.LevelComponents.GetComponent<GameplayFlowComponent>();
            b2bLoaderComponent = World.EnumerateActiveComponents<BeatToBoneLoaderComponent>().FirstOrDefault();
            stageListComponent = World.SceneComponents.GetComponent<StageListComponent>();
            GameplaySettings = World.EnumerateActiveComponents<GameplaySettingsComponent>()?.FirstOrDefault();
            tutoComponent = World.LevelComponents.GetComponent<TutoComponent>();

            // Subscribed only when an application instance exists, and removed again in OnDestroy.
            if (GameApplication.Instance != null)
                GameApplication.Instance.AppFocusLost += OnAppFocusLost;

            // STATEGAME & LIMITER
            FPSLimiter.SetMaxFramerateLimit(this, null, StateGame.GAMEPLAY);
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            // A disabled component does not load at post-start; Load must then be called
            // explicitly.
            if (Enabled) Load();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameApplication.Instance != null)
                GameApplication.Instance.AppFocusLost -= OnAppFocusLost;

            // STATEGAME & LIMITER
            FPSLimiter.SetMaxFramerateLimit(this, null, StateGame.MENU);
        }

        protected virtual void OnAppFocusLost() { /* to override */ }

       [Debug("Gameplay")]
       public static void Cheat_Stop()
       {
           var geParent = GameApplication.Instance.World.LevelComponents.GetComponent<GameplayManagerComponent>();
           geParent.Stop();
       }
        
        [Debug("Gameplay")]
        public static void Cheat_Lose()
        {
            var geParent = GameApplication.Instance.World.LevelComponents.GetComponent<GameplayManagerComponent>();
            geParent.VerbLose();
        }
        
        [Debug("Gameplay")]
        public static void Cheat_Win()
        {
            var geParent = GameApplication.Instance.World.LevelComponents.GetComponent<GameplayManagerComponent>();
            geParent.VerbWin();
        }
        
        [Verb("Stop")]
        public void VerbStop()
        {
            Stop();
        }
        
        [Verb("Draw")]
        public void VerbDraw()
        {
            // Writing the same fixed score for every key makes ComputeCurrentWinner see equal
            // scores and return null, provided neither player's stamina is already zero.
            foreach (var key in Players.Keys.ToList())
            {
                // same score for every player so it is a draw
                ScoringComponent.ScoreByPlayer[key] = 19;
            }
            Stop();
        }
        
        [Verb("Win")]
        public void VerbWin()
        {
            // Zeroing the opponent's stamina makes ComputeCurrentWinner return the local player;
            // First throws if no non-player entry exists.
            var player = Players.First(x => x.Value.IsPlayer == false).Value;
            player.Stamina = 0;
            Stop();
        }
        
       [Verb("Lose")]
       public void VerbLose()
        {
            var player = Players.First(x => x.Value.IsPlayer).Value;
            player.Stamina = 0;
            Stop();
        }

        public virtual void Load()
        {
            if (loading) return;

            loading = true;
            ready = false;

            // The handler is attached before Load so that a load event raised during the call is
            // still caught.
            sequencerComponent.OnMidiLoaded += SequencerComponent_OnMidiLoaded;
            sequencerComponent.Load(Players);
        }
        protected void SequencerComponent_OnMidiLoaded(object sender, MidiLoadedEventArgs e)
        {
            // One-shot subscription: removing the handler here keeps repeated Load or Restart
            // calls from stacking handlers.
            sequencerComponent.OnMidiLoaded -= SequencerComponent_OnMidiLoaded;

            // With a beat-to-bone loader, readiness is deferred to B2bLoaderComponent_OnLoadEnded;
            // without one, the component is ready immediately.
            if (b2bLoaderComponent != null)
            {
                LoadBeatToBone(e.Patterns, e.Events);
            }
            else
            {
                Ready();
            }
        }

        protected virtual void LoadBeatToBone(List<BeatPattern> beatPatterns, List<BeatEvent> beatEvents)
        {
        }

        protected virtual void B2bLoaderComponent_OnLoadEnded(object sender, EventArgs e)
        {
            Ready();
        }

        protected void Ready()
        {
            loading = false;
            ready = true;
            // Subscribers receive null event args, not EventArgs.Empty.
            OnGameplayReady?.Invoke(this, null);
        }

        protected virtual void TriggerIntroFlow() 
        {
            StartSequencer();
        }

        public virtual void Start()
        {
            if (started) return;
            started = true;
            TriggerIntroFlow();
        }

        protected virtual void StartSequencer()
        {
            // Removing before adding ensures exactly one beat-action subscription even when the
            // sequencer is started more than once.
            sequencerComponent.OnBeatActionUpdated -= SequencerComponent_OnBeatActionUpdated;
            sequencerComponent.OnBeatActionUpdated += SequencerComponent_OnBeatActionUpdated;
            sequencerComponent.OnEndGame += SequencerComponent_OnEndGame;

            sequencerComponent.StartSequencer();

            OnGameplayStarted?.Invoke(this, null);
        }

        public virtual void Stop()
        {
            // Handlers are removed before the sequencer stops, so beat or end-game events raised
            // while stopping do not re-enter Stop.
            sequencerComponent.OnBeatActionUpdated -= SequencerComponent_OnBeatActionUpdated;
            sequencerComponent.OnEndGame -= SequencerComponent_OnEndGame;

            if (sequencerComponent.SequencerStarted)
            {
                sequencerComponent.StopSequencer();
            }

            OnClearAllDisplayedBeat?.Invoke(this, EventArgs.Empty);

            TriggerEndFlow();
            // started is cleared only after the end flow has run, so Start can begin a new match
            // afterwards.
            started = false;
        }

        public virtual void Restart()
        {
            // Restart only reloads; Start must still be called once OnGameplayReady fires.
            Load();
        }

        protected virtual void EndGameplay()
        {
            // On a draw the winner is null, no trophies are assigned, and both arguments of the
            // ended event are null.
            Player winner = ComputeCurrentWinner();
            Player loser = null;

            if (winner != null)
            {
                loser = GetOpponent(winner.Id);

                winner.Trophies = stageListComponent.CurrentStageData.WinTrophies;
                loser.Trophies = stageListComponent.CurrentStageData.LossTrophies;
            }

            OnGameplayEnded?.Invoke(this, new GameplayEndedEventArgs(winner, loser));
        }

        protected virtual void TriggerEndFlow()
        {
            EndGameplay();
        }

        protected virtual void SequencerComponent_OnBeatActionUpdated(object sender, BeatActionEventArgs e)
        {
            // If no player's Id matches the action's PlayerId, player is null.
            var player = Players.FirstOrDefault(x => x.Value.Id == e.Action.PlayerId).Value;
            var gameplayEvent = CreateBeatActionUpdateEvent(e, player);

            OnBeatActionUpdated?.Invoke(this, gameplayEvent);

            // A result is recorded on the player only once, when the action reports it has
            // finished.
            if (e.Result != null && e.Action.IsFinished)
            {
                OnBeatActionEnded?.Invoke(this, gameplayEvent);
                player.AddResult(e.Result, e.Action.Type);
            }

            // Every invalid result costs StaminaLossForMiss. For example, starting at 10 stamina
            // with a loss of 4 leaves 6, then 2, then -2, and the third miss stops the match.
            if(e.Result != null && e.Result.IsValid == false)
            {
                if (e.Result.IsValid == false)
                {
                    var staminaLoss = stageListComponent.CurrentStageData.StaminaLossForMiss;
                    player.Stamina -= staminaLoss;
                    OnStaminaChanged?.Invoke(this, new GameplayStaminaEventArgs(-staminaLoss, player));

                    if (player.Stamina <= 0f)
                    {
                        Stop();
                    }
                }
            }
        }

        private BeatActionGameplayEventArgs CreateBeatActionUpdateEvent(BeatActionEventArgs e, Player player)
        {
            var evt = new BeatActionGameplayEventArgs(e, player);
            evt.CurrentNoteStreak = ScoringComponent.NotesStreak;
            return evt;
        }

        public virtual void Switch()
        {
            TriggerSwitchFlow();
        }

        protected virtual void TriggerSwitchFlow()
        {
            // The base switch flow only counts switches, which SwitchCount exposes.
            switchCount++;
        }

        protected void SequencerComponent_OnEndGame(object sender, EndGameEventArgs e)
        {
            Stop();
        }

        public bool IsPatternValid(BeatPattern pattern)
        {
            // A pattern is playable only when its dance style matches the current player's dancer.
            return pattern.DanceStyle == CurrentPlayer.DancerData.DanceStyle;
        }

        public bool ShouldShowHint(BeatAction action)
        {
            return tutoComponent.ShouldShowHint(action);
        }

        public Player GetPlayer(string id)
        {
            return Players.Values.FirstOrDefault(x => x.Id == id);
        }
        public Player GetOpponent(string id)
        {
            return Players.Values.FirstOrDefault(x => x.Id != id);
        }

        protected Player ComputeCurrentWinner()
        {
            // The first dictionary entry is compared against the first player with a different Id.
            // Stamina is checked before score, and player1 first, so if both stamina values are
            // zero, player2 wins.
            Player player1 = Players.ElementAt(0).Value;
            Player player2 = GetOpponent(player1.Id);
            
            if (player1.Stamina <= 0) return player2;
            if (player2.Stamina <= 0) return player1;

            int score1 = ScoringComponent.GetScore(player1.Id);
            int score2 = ScoringComponent.GetScore(player2.Id);

            if (score1 == score2) return null; // draw

            // Example: scores 120 and 95 return player1; equal scores return null.
            return score1 > score2 ? player1 : player2;
        }

        public bool IsLocalPlayerWinner()
        {
            Player winner = ComputeCurrentWinner();
            // A draw counts as not winning.
            return winner != null ? winner.IsPlayer : false;
        }

        public int GetPlayerDeltaScore(string playerId)
        {
            int scorePlayer = ScoringComponent.GetScore(playerId);

            Player p = GetOpponent(playerId);
            // Example: 120 for this player and 95 for the opponent gives 25; a negative result
            // means the player is behind.
            int scoreOtherPlayer = ScoringComponent.GetScore(p.Id);

            return scorePlayer - scoreOtherPlayer;
        }

        /// <summary>
        /// Raises the started event without starting the sequencer, for derived flows that start it
        /// on their own.
        /// </summary>
        protected void TriggerOnGameplayStarted() {

            OnGameplayStarted?.Invoke(this, null);

        }
    }
}

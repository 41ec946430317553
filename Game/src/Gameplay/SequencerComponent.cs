/*
 * Runs one round of a rhythm game against the music clock. Load asks the MIDI parser for beat
 * patterns and for animation and switch events, sorted by time. StartSequencer resets the cursors,
 * scales character animation to the track's BPM and starts the music. Each OnUpdate then activates
 * patterns whose display time has come, feeds the time to active patterns, prunes finished ones
 * and dispatches due events. Touch handlers pass input to matching active patterns, and pattern
 * callbacks tally results, play animations and arm a delayed end of game. OnStart resolves the
 * collaborators the other methods rely on, so it must run first.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using System.Linq;
using Ixtarex.Engine;
using ComponentModel = System.ComponentModel;
using Net = System.Net;
using Task = System.Threading.Tasks.Task;

using Game.Gameplay.Beat2Bone;

namespace Game.Gameplay
{
    [Component("Game/Sequencer", /* AllowMultiple = */ false)]
    public class SequencerComponent : TableComponent, IFastAccess
    {
        public event EventHandler<MidiLoadedEventArgs> OnMidiLoaded;
        public event EventHandler<BeatActionEventArgs> OnBeatActionUpdated;
        public event EventHandler<BeatActionEventArgs> OnBeatActionFinished;
        /// <summary>
        /// Raised from OnUpdate each time the beat phase wraps round, so once per beat interval of
        /// the current action.
        /// </summary>
        public EventHandler<EventArgs> OnBeat;
        public event EventHandler<EventArgs> OnStartGame;
        public event EventHandler<EndGameEventArgs> OnEndGame;

        
        /// <summary>
        /// OnUpdate and BeatPattern_OnActionUpdated do nothing while this is false.
        /// </summary>
        [ComponentModel.Browsable(false)]
        public bool SequencerStarted
        {
            get { return started; }
            set { started = value; }
        }
        /// <summary>
        /// The music clock from the VSS manager; pattern timing, touch timing and the end buffer
        /// are all measured on it.
        /// </summary>
        public Time CurrentTime => vssManagerComponent.Time;
        /// <summary>
        /// True if any pattern in the active list is not finished; finished patterns can stay
        /// listed until the next OnUpdate prunes them.
        /// </summary>
        public bool IsAPatternActive => activePatterns.FirstOrDefault(x => !x.IsFinished) != null;
        public GameplayCharacterAnimatorComponent CurrentGameplayAnimator
        {
            get { return gameplayAnimator; }
            set { gameplayAnimator = value; }
        }

        public List<BeatPattern> BeatPatterns => beatPatterns;
        public List<BeatEvent> BeatEvents => beatEvents;

        /// <summary>
        /// Null when the world, its scene components or the stage list is missing; Load and
        /// StartMusic use it when no override is given.
        /// </summary>
        public string MusicId => World?.SceneComponents?.GetComponent<StageListComponent>()?.CurrentMusicId;

        public GameplaySettingsComponent GameplaySettings;

        /// <summary>
        /// Cursor into beatPatterns: every pattern before it has already been either activated or
        /// deactivated by OnUpdate.
        /// </summary>
        protected int nextPatternIndex = 0;
        /// <summary>
        /// Cursor into the time-sorted beatEvents; every event before it has already been launched.
        /// </summary>
        protected int nextEventIndex = 0;

        /// <summary>
        /// Fraction of the beat interval (0 to 1) reached on the previous frame; a drop from it
        /// marks a new beat.
        /// </summary>
        float previousBeatProgress = 0;
        int beatCount = 0;
        float beatInterval = 0;

        /// <summary>
        /// Result of the last midiParser.Load; GetSwitchesMaxCount reads it.
        /// </summary>
        MidiParserComponent.LoadedData parserLoadedData = null;
        /// <summary>
        /// The full pattern list from the parser; activePatterns holds only the patterns that are
        /// shown and receiving time.
        /// </summary>
        protected List<BeatPattern> beatPatterns = new List<BeatPattern>();
        protected List<BeatPattern> activePatterns = new List<BeatPattern>();

        protected List<BeatEvent> beatEvents = new List<BeatEvent>();
        protected List<BeatEvent> activeEvents = new List<BeatEvent>();

        /// <summary>
        /// Maps a touch id to the action id held by a USER pattern; a null value means that touch
        /// holds nothing.
        /// </summary>
        protected Dictionary<int, string> CurrentActionByTouch = new Dictionary<int, string>();

        /// <summary>
        /// Tally of finished actions per result type, filled by RegisterBeatResult; StartSequencer
        /// does not reset it.
        /// </summary>
        public Dictionary<BeatActionResult.ResultType, int> BeatsCountByResult = new Dictionary<BeatActionResult.ResultType, int>();

        protected bool started = false;
        /// <summary>
        /// Set once by EndGame and cleared by DoEndGame, so the end buffer is armed only once per
        /// ending.
        /// </summary>
        protected bool ending = false;
        protected GameplayManagerComponent gameplayManager;
        protected GameplayVssManagerComponent vssManagerComponent;
        protected StageListComponent stageListComponent;
        protected GameplayCharacterAnimatorComponent gameplayAnimator;
        private StageData stageData;

        /// <summary>
        /// Music time at which OnUpdate calls DoEndGame once ending is set.
        /// </summary>
        private Time midiEndBufferTime;

        private MidiParserComponent midiParser;

        #region Beat2Bone

        private BeatToBoneLoaderComponent beatToBoneLoader;

        #endregion        

        /// <summary>
        /// Keeps the loaded patterns and events but resets both cursors and the active list. With a
        /// default BPM of 120 and a track at 130, the scale is 130/120 = 1.0833, truncated to 1.08.
        /// OnStartGame fires before the music is started.
        /// </summary>
        public virtual void StartSequencer(string overrideMusicId = null)
        {
            activePatterns = new List<BeatPattern>();
            nextPatternIndex = 0;
            nextEventIndex = 0;
            ending = false;

            SequencerStarted = true;

            long bpm = this.midiParser.GetBPM();
            float animationFPS = this.GetAnimationScale(MidiParserComponent.DefaultBPM, bpm);
            // Truncates rather than rounds to two decimals, so 1.0899 becomes 1.08.
            animationFPS = (float)(Math.Truncate(animationFPS * 100d) / 100d);
            gameplayAnimator?.SetScale(animationFPS);

            OnStartGame?.Invoke(this, EventArgs.Empty);

            StartMusic(overrideMusicId);
        }

        /// <summary>
        /// The override wins over the stage's music id; with no VSS manager nothing is played.
        /// </summary>
        protected virtual void StartMusic(string overrideMusicId = null)
        {
            vssManagerComponent?.StartMusic(overrideMusicId ?? MusicId);
        }

        /// <summary>
        /// Stops per-frame processing and plays the end music, but leaves patterns, cursors and
        /// touch state as they are.
        /// </summary>
        public virtual void StopSequencer()
        {
            SequencerStarted = false;
            vssManagerComponent?.PlayEndBattleMusic();
        }
        /// <summary>
        /// Restarts without reloading and with no override, so the stage's own music id is used.
        /// </summary>
        public virtual void RestartSequencer()
        {
            StartSequencer();
        }

        /// <summary>
        /// Each lookup can yield null; the parser and loader are the first active instances found
        /// in the world.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            nextPatternIndex = 0;

            vssManagerComponent = World.LevelComponents.GetComponent<GameplayVssManagerComponent>();

            gameplayManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();

            stageListComponent = World.SceneComponents.GetComponent<StageListComponent>();
            midiParser = World.EnumerateActiveComponents<MidiParserComponent>().FirstOrDefault();
            beatToBoneLoader = World.EnumerateActiveComponents<BeatToBoneLoaderComponent>().FirstOrDefault();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // EndGame reads EndBufferTimeMs from these settings.
            GameplaySettings = World.EnumerateActiveComponents<GameplaySettingsComponent>()?.FirstOrDefault();
        }

        /// <summary>
        /// Arms the end only once: at music time 60000 ms with a 2000 ms buffer, the first OnUpdate
        /// at or after 62000 ms calls DoEndGame.
        /// </summary>
        public void EndGame()
        {
            if (!ending)
            {
                ending = true;
                midiEndBufferTime = Time.FromMilliseconds(CurrentTime.Milliseconds + GameplaySettings.EndBufferTimeMs);
            }
        }

        /// <summary>
        /// Clears ending before stopping, so a later EndGame can arm a new ending.
        /// </summary>
        protected void DoEndGame()
        {
            ending = false;
            StopSequencer();
            OnEndGame?.Invoke(this, new EndGameEventArgs(false));
        }
        /// <summary>
        /// Looks only at the last pattern in the list, and only while the sequencer is started.
        /// </summary>
        protected virtual void CheckEndGame()
        {
            if(started) 
            {
                if (beatPatterns.Count > 0 && beatPatterns.Last().IsFinished)
                {
                    EndGame();
                }
            }
        }

        /// <summary>
        /// Does nothing on the server, before Load has set patterns or while stopped; the order is
        /// beat tick, patterns, events, then end checks.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            if (beatPatterns == null || !started || (World.IsServer == true))
            {
                return;
            }

            Time time = CurrentTime;

            // Beat synchro stuff
            if (activePatterns != null && activePatterns.Count > 0)
            {
                // Current action BPM is used for the current beat. Assuming all actions are on the same BPM
                beatInterval = activePatterns.ElementAt(0)?.CurrentAction?.BeatLengthTimeMs ?? 0;
            }
            
            // beatInterval keeps its last value when no pattern is active, so beat ticks go on
            // between patterns.
            if (beatInterval != 0)
            {
                // With a 500 ms interval, time 1240 gives 240/500 = 0.48; at 1510 it gives 10/500
                // = 0.02, which is lower, so one beat is counted.
                float beatProgress = time.Milliseconds % beatInterval / beatInterval;
                if (previousBeatProgress > beatProgress)
                {
                    beatCount++;
                    OnBeat?.Invoke(this, EventArgs.Empty);
                }
                previousBeatProgress = beatProgress;
            }

            if (nextPatternIndex < beatPatterns.Count || activePatterns.Count > 0)
            {
                // Walks backwards so RemoveAt does not skip the element that slides into the freed
                // slot.
                for (int iActivePattern = activePatterns.Count - 1; iActivePattern >= 0; iActivePattern--)
                {
                    BeatPattern pattern = activePatterns[iActivePattern];
                    pattern.UpdateTime(time);
                    if (pattern.IsFinished)
                    {
                        activePatterns.RemoveAt(iActivePattern);
                    }
                }
                if (nextPatternIndex < beatPatterns.Count)
                {
                    BeatPattern nextPattern = beatPatterns.ElementAt(nextPatternIndex);
                    // Can activate several patterns in one frame, stopping at the first pattern
                    // whose display time is still ahead.
                    while (nextPattern != null && nextPattern.DisplayTime <= time && !nextPattern.IsFinished)
                    {
                        // Only patterns the gameplay manager accepts become active; the rest are
                        // deactivated and skipped without subscribing.
                        if (gameplayManager.IsPatternValid(nextPattern))
                        { 
                            activePatterns.Add(nextPattern);
                            // Subscribes before the first UpdateTime so that callbacks raised by
                            // it are already seen.
                            nextPattern.OnActionUpdated += this.BeatPattern_OnActionUpdated;
                            nextPattern.UpdateTime(time);
                        }
                        else
                        {
                            nextPattern.Deactivate();
                        }

                        nextPatternIndex++;

                        nextPattern = null;
                        if (nextPatternIndex < beatPatterns.Count)
                            nextPattern = beatPatterns.ElementAt(nextPatternIndex);
                    }
                }
            }
            
            // Events are launched in time order, each once, since the cursor only moves forward.
            if (nextEventIndex < beatEvents.Count || activeEvents.Count > 0)
            {
                BeatEvent nextEvent = beatEvents.ElementAt(nextEventIndex);
                while (nextEvent != null && nextEvent.Time <= time)
                {
                    LaunchEvent(nextEvent);
                    nextEventIndex++;

                    nextEvent = null;
                    if (nextEventIndex < beatEvents.Count)
                        nextEvent = beatEvents.ElementAt(nextEventIndex);
                }
            }

            // Fires when the music clock passes the time set by EndGame.
            if(SequencerStarted && ending && CurrentTime >= midiEndBufferTime)
            {
                DoEndGame();
            }

            // Skipped while an ending is armed, since EndGame would ignore it anyway.
            if (!ending)
                CheckEndGame();
        }

        /// <summary>
        /// Returns null for a null id. Over a snapshot of the active list, the first unfinished
        /// pattern whose current action matches and accepts the touch wins; its CurrentAction is
        /// read after the touch is handled.
        /// </summary>
        public BeatAction OnTouchBegin(string actionId, BeatActionControlEventArgs e)
        {
            Time time = this.CurrentTime;

            if (actionId == null)
            {
                return null;
            }

            foreach (var pattern in activePatterns.ToList())
            {
                if (!pattern.IsFinished && pattern.CurrentAction.Id == actionId)
                {
                    BeatActionResult result = pattern.OnTouchBegin(time, e);

                    if (result.IsValid)
                    {
                        // Only USER patterns record which action this touch holds.
                        if (pattern.User == UserType.USER)
                            this.SetCurrentlyTouchedActionId(e.TouchID, pattern.CurrentAction.Id);

                        return pattern.CurrentAction;
                    }
                }
            }

            return null;
        }

        public BeatAction OnTouchUpdate(string actionId, BeatActionControlEventArgs e)
        {
            Time time = this.CurrentTime;

            foreach (var pattern in activePatterns.ToList())
            {
                if (!pattern.IsFinished && pattern.CurrentAction.Id == actionId)
                {
                    string currActionId = this.GetCurrentlyTouchedActionId(e.TouchID);
                    // to allow from game logic to change the active pattern for a specific touch e.g. action available/unavailable
                    // otherwise, only allow the update of the active pattern
                    if (currActionId == null || currActionId == pattern.CurrentAction.Id)
                    {
                        BeatActionResult result = pattern.OnTouchUpdate(time, e);

                        if (result.IsValid)
                        {
                            if (pattern.User == UserType.USER)
                                this.SetCurrentlyTouchedActionId(e.TouchID, pattern.CurrentAction.Id);
                            return pattern.CurrentAction;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Matches like OnTouchBegin but neither checks nor records which action the touch holds.
        /// </summary>
        public BeatAction OnTouchOver(string actionId, BeatActionControlEventArgs e)
        {
            Time time = this.CurrentTime;

            foreach (var pattern in activePatterns.ToList())
            {
                if (!pattern.IsFinished && pattern.CurrentAction.Id == actionId)
                {
                    BeatActionResult result = pattern.OnTouchOver(time, e);

                    if (result.IsValid)
                    {
                        return pattern.CurrentAction;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same matching rule as OnTouchOver, passing the touch-out to the pattern.
        /// </summary>
        public BeatAction OnTouchOut(string actionId, BeatActionControlEventArgs e)
        {
            Time time = this.CurrentTime;

            foreach (var pattern in activePatterns.ToList())
            {
                if (!pattern.IsFinished && pattern.CurrentAction.Id == actionId)
                {
                    BeatActionResult result = pattern.OnTouchOut(time, e);

                    if (result.IsValid)
                    {
                        return pattern.CurrentAction;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The touch is released in the map whether or not any pattern accepted the end.
        /// </summary>
        public BeatAction OnTouchEnd(string actionId, BeatActionControlEventArgs e)
        {
            Time time = this.CurrentTime;

            foreach (var pattern in activePatterns.ToList())
            {
                if (!pattern.IsFinished && pattern.CurrentAction.Id == actionId)
                {
                    BeatActionResult result = pattern.OnTouchEnd(time, e);
                    if (result.IsValid)
                    {
                        SetCurrentlyTouchedActionId(e.TouchID, null);
                        return pattern.CurrentAction;
                    }
                }
            }
            SetCurrentlyTouchedActionId(e.TouchID, null);
            return null;
        }

        /// <summary>
        /// Storing null releases the touch but keeps its key in the map.
        /// </summary>
        private void SetCurrentlyTouchedActionId(int touchId, string actionId)
        {
            this.CurrentActionByTouch[touchId] = actionId;
        }

        /// <summary>
        /// Returns null both for a touch never seen and for a released one.
        /// </summary>
        private string GetCurrentlyTouchedActionId(int touchId)
        {
            if (!this.CurrentActionByTouch.ContainsKey(touchId) || this.CurrentActionByTouch[touchId] == null)
                return null;
            return this.CurrentActionByTouch[touchId];
        }
        /// <summary>
        /// False for unknown or released touches; otherwise compares the stored id with the
        /// action's id.
        /// </summary>
        private bool IsActionCurrentlyTouched(int touchId, BeatAction action)
        {
            if (!this.CurrentActionByTouch.ContainsKey(touchId) || this.CurrentActionByTouch[touchId] == null)
                return false;
            return this.CurrentActionByTouch[touchId] == action.Id;
        }

        /// <summary>
        /// Ignored while stopped. A finished action raises OnBeatActionFinished, is counted, then
        /// OnBeatActionUpdated fires for every callback. Once the cursor reaches the second-to-last
        /// index, nothing is active and the last pattern has finished, the end is armed; with 10
        /// patterns, that needs nextPatternIndex of at least 9.
        /// </summary>
        protected virtual void BeatPattern_OnActionUpdated(object sender, BeatPatternResultArgs e)
        {
            if (!started)
                return;

            BeatPattern beatPattern = sender as BeatPattern;

            // scoring
            if (e.IsActionEnd && e.Action.IsFinished)
            {
                OnBeatActionFinished?.Invoke(this, new BeatActionEventArgs(beatPattern, beatPattern.CurrentAction, e.Result, e.IsActionStarted));

                this.RegisterBeatResult(beatPattern.CurrentAction, e.Result);

                if (e.IsPatternFinished)
                {
                    // Unsubscribes once the pattern has finished, so no further callbacks arrive
                    // from it.
                    beatPattern.OnActionUpdated -= BeatPattern_OnActionUpdated;
                }
            }
            OnBeatActionUpdated?.Invoke(this, new BeatActionEventArgs(beatPattern, beatPattern.CurrentAction, e.Result, e.IsActionStarted));

            // Be2Bone
            if (e.Result != null)
            {
                // animations
                if (e.Result.IsValid)
                {
                    // Any non-null result plays an animation, whether or not the action has ended.
                    gameplayAnimator?.PlaySuccess();
                }
                else
                {
                    gameplayAnimator?.PlayFailure();
                }
            }

            // End 
            if (this.nextPatternIndex >= this.beatPatterns.Count - 1 && this.IsAPatternActive == false)
            {
                if (this.beatPatterns.Last().IsFinished)
                {
                    this.EndGame();
                }
            }
        }

        /// <summary>
        /// Does nothing when every active pattern is finished.
        /// </summary>
        protected virtual void FailFromMisclick() // Called when the player touch the screen but no actions are available
        {
            if (IsAPatternActive)
            {
                // Fails the earliest-displayed pattern that is still open.
                BeatPattern pattern = activePatterns.Where(x => !x.IsFinished).OrderBy(x => x.DisplayTime).First();
                pattern.Fail();                
            }
        }

        /// <summary>
        /// Removes finished patterns from the full list and returns how many went: 8 finished out
        /// of 10 returns 8.
        /// </summary>
        protected int ClearPatterns()
        {
            int prevCount = beatPatterns.Count;
            beatPatterns.RemoveAll(x => x.IsFinished);
            int nextCount = beatPatterns.Count;
            return prevCount - nextCount;
        }

        /// <summary>
        /// Creates the counter at zero on the first result of a type, then increments it.
        /// </summary>
        protected void RegisterBeatResult(BeatAction action, BeatActionResult result)
        {
            if (!BeatsCountByResult.ContainsKey(result.Type))
            {
                BeatsCountByResult[result.Type] = 0;
            }
            BeatsCountByResult[result.Type]++;
        }

        /// <summary>
        /// Animation scale = target BPM / default bpm
        /// </summary>
        private float GetAnimationScale(long defaultBPM, long targetBPM)
        {
            // Falls back to 1.0 when the default BPM is not positive, avoiding a division by zero.
            return defaultBPM > 0 ? ((float)targetBPM) / ((float)defaultBPM) : 1.0f;
        }

        #region Gameplay
        /// <summary>
        /// Clears the pattern list first and returns with it empty when neither id is available.
        /// The parse result is used only when the stage list finds music data for the id.
        /// </summary>
        public void Load(Dictionary<string, Player> players, string overrideMusicId = null)
        {
            beatPatterns = new List<BeatPattern>();
            if (MusicId != null || overrideMusicId != null)
            {
                // The override takes precedence over the stage's current music when both are
                // present, as in StartMusic.
                string musicId = overrideMusicId != null ? overrideMusicId : MusicId;
                MusicData musicData = stageListComponent?.GetMusicData(musicId);
                if (musicData != null)
                {
                    // The parser gets this sequencer and the players along with the MIDI path from
                    // the music data.
                    parserLoadedData = midiParser.Load(this, musicData.MidiPath, players);
                }
            }
            else
            {
                return;
            }

            if(parserLoadedData == null)
            {
                return;
            }

            beatPatterns = parserLoadedData.BeatPatterns;

            beatEvents.Clear();
            beatEvents.AddRange(parserLoadedData.Animations);
            beatEvents.AddRange(parserLoadedData.Switches);
            // OrderBy is stable, so animations and switches at the same time keep animations
            // first.
            beatEvents = beatEvents.OrderBy(x => x.Time).ToList();

            // Listeners receive the newly built pattern and event lists.
            OnMidiLoaded?.Invoke(this, new MidiLoadedEventArgs(beatPatterns, beatEvents));
        }

        /// <summary>
        /// Sums every action's maximum score across the given patterns, using the current settings;
        /// an empty list gives 0.
        /// </summary>
        public int ComputeMaxScore(List<BeatPattern> beatPatternsList)
        {
            int maxScore = 0;

            foreach (BeatPattern beatPattern in beatPatternsList)
            {
                foreach (BeatAction beatAction in beatPattern.Actions)
                {
                    maxScore += beatAction.GetMaxScore(GameplaySettings);
                }
            }

            return maxScore;
        }
        #endregion

        #region BeatEvents
        /// <summary>
        /// Event types other than animation and switch are ignored.
        /// </summary>
        protected void LaunchEvent(BeatEvent bEvent)
        {
            switch (bEvent.EventType)
            {
                case BeatEvent.Type.ANIMATION:
                    this.LaunchAnimation(bEvent);
                    break;
                case BeatEvent.Type.SWITCH:
                    this.LaunchSwitch(bEvent);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Nothing happens without an animator; the scale is computed and truncated as in
        /// StartSequencer, and the mirror state is set before the move plays.
        /// </summary>
        private void LaunchAnimation(BeatEvent beatEvent)
        {
            BeatAnimation animationEvent = beatEvent as BeatAnimation;
            if (this.gameplayAnimator != null)
            {
                long bpm = this.midiParser.GetBPM();
                float animationScale = this.GetAnimationScale(MidiParserComponent.DefaultBPM, bpm);
                animationScale = (float)(Math.Truncate(animationScale * 100d) / 100d);

                this.gameplayAnimator.SetScale(animationScale);

                this.gameplayAnimator.ToggleMirror(animationEvent.IsMirror);
                this.gameplayAnimator.PlayMove(animationEvent.AnimationId);
            }
        }

        /// <summary>
        /// Looks up the gameplay manager on every call and does nothing if it is missing.
        /// </summary>
        private void LaunchSwitch(BeatEvent beatEvent)
        {
            BeatSwitch switchEvent = beatEvent as BeatSwitch;

            GameplayManagerComponent gameManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();
            if (gameManager == null)
                return;

            gameManager.Switch();
        }

        /// <summary>
        /// Counts the switch events from the last parse, so it needs a successful Load first.
        /// </summary>
        public int GetSwitchesMaxCount()
        {
            return this.parserLoadedData.Switches.Count;
        }
        #endregion
    }
}

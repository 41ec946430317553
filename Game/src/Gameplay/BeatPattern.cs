/*
 * Groups beat actions into a sequence that is played one action at a time. UpdateTime, called with
 * the current time, moves on once the previous action is finished and the next one's display time
 * has come. It also fails the current action when its fail deadline passes. Touch calls go only to
 * the current action. Every non-NONE result, like each step forward, is announced through
 * OnActionUpdated.
 */
using Game.GameLogic;
using Ixtarex.Engine;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Gameplay
{
    public class BeatPatternResultArgs : EventArgs
    {
        readonly BeatAction action;

        /// <summary>
        /// Read live from the action, so it reflects the action's state when a handler checks it.
        /// </summary>
        public bool IsActionEnd => action.IsFinished;
        public BeatAction Action => action;
        public BeatActionResult Result { get; set; }

        public bool IsPatternFinished { get; set; }

        public bool IsActionStarted { get; set; } = false;

        public BeatPatternResultArgs(BeatAction action, bool isPatternFinished, BeatActionResult result, bool isActionStart = false)
        {
            this.action = action;
            IsPatternFinished = isPatternFinished;
            Result = result;
            IsActionStarted = isActionStart;
        }
    }

    public class BeatPattern
    {
        public List<BeatAction> Actions { get; set; } = new List<BeatAction>();
        protected Time displayTime;
        /// <summary>
        /// -1 means no action has started, so CurrentAction stays null until UpdateTime first
        /// advances.
        /// </summary>
        private int CurrentActionIndex = -1;

        public BeatPattern()
        {
        }
        public BeatPattern(string id)
        {
            Id = id;
        }

        public event EventHandler<BeatPatternResultArgs> OnActionUpdated;

        public string Id { get; protected set; }

        public Time DisplayTime => displayTime;

        /// <summary>
        /// Also true for an empty list.
        /// </summary>
        public bool IsFinished => Actions.FirstOrDefault(x => !x.IsFinished) == null;

        /// <summary>
        /// Deadline of the last action; the list must not be empty.
        /// </summary>
        public Time FailTime=> Actions.Last().FailTime;


        public BeatAction CurrentAction => CurrentActionIndex >= 0 && CurrentActionIndex < Actions.Count ? Actions[CurrentActionIndex] : null;
        /// <summary>
        /// Also true before the start of an empty list, since -1 &gt;= -1.
        /// </summary>
        public bool IsAtLastAction => CurrentActionIndex >= Actions.Count - 1;
        public SequencerComponent Sequencer { get; set; }

        public DanceStyle DanceStyle => Actions.First().DanceStyle;
        public UserType User => Actions.First().User;


        /// <summary>
        /// The pattern is assigned first because the action's DisplayTime reads settings through
        /// Pattern.Sequencer. Sequencer must therefore be set before the first action is added,
        /// whose display time becomes the pattern's.
        /// </summary>
        public void AddAction(BeatAction action)
        {
            action.Pattern = this;
            if (Actions.Count == 0)
            {
                displayTime = action.DisplayTime;
            }
            Actions.Add(action);
        }

        public void UpdateTime(Time time)
        {
            if(IsFinished)
                return;
            // At most one action is advanced per call, and only after the current one finished;
            // the start event carries a null result.
            if (CurrentAction == null || CurrentAction.IsFinished)
            {

                if (!IsAtLastAction)
                {
                    BeatAction nextAction = Actions[CurrentActionIndex + 1];
                    if (nextAction.DisplayTime <= time)
                    {
                        CurrentActionIndex++;
                        OnActionUpdated?.Invoke(this, new BeatPatternResultArgs(CurrentAction, IsAtLastAction, null, true));
                    }
                }
            }
            else
            {
                // Actions that cleared UseFailTime, such as a hold in progress, are never timed
                // out here.
                if (CurrentAction.UseFailTime && time > CurrentAction.FailTime)
                {
                    BeatActionResult result = CurrentAction.Fail();
                    OnActionResult(CurrentAction, result);
                }
            }
        }

        /// <summary>
        /// CurrentAction must be non-null, so touches should only be forwarded after UpdateTime has
        /// started an action.
        /// </summary>
        public BeatActionResult OnTouchBegin(Time time, BeatActionControlEventArgs e)
        {
            BeatActionResult result = CurrentAction.OnTouchBegin(time, e);
            if (result.Type != BeatActionResult.ResultType.NONE) OnActionResult(CurrentAction, result);
            return result;
        }

        public BeatActionResult OnTouchUpdate(Time time, BeatActionControlEventArgs e)
        {
            BeatActionResult result = CurrentAction.OnTouchUpdate(time, e);
            if (result.Type != BeatActionResult.ResultType.NONE) OnActionResult(CurrentAction, result);
            return result;
        }

        public BeatActionResult OnTouchOver(Time time, BeatActionControlEventArgs e)
        {
            BeatActionResult result = CurrentAction.OnTouchOver(time, e);
            if (result.Type !=  BeatActionResult.ResultType.NONE) OnActionResult(CurrentAction, result);
            return result;
        }

        public BeatActionResult OnTouchOut(Time time, BeatActionControlEventArgs e)
        {
            BeatActionResult result = CurrentAction.OnTouchOut(time, e);
            if (result.Type != BeatActionResult.ResultType.NONE) OnActionResult(CurrentAction, result);
            return result;
        }

        public BeatActionResult OnTouchEnd(Time time, BeatActionControlEventArgs e)
        {
            BeatActionResult result = CurrentAction.OnTouchEnd(time, e);
            if (result.Type != BeatActionResult.ResultType.NONE) OnActionResult(CurrentAction, result);
            return result;
        }

        /// <summary>
        /// Does nothing when no action is active or the current action has already finished.
        /// </summary>
        public void Fail()
        {
            if (!IsFinished && CurrentAction != null && !CurrentAction.IsFinished)
            {
                BeatActionResult result = CurrentAction.Fail();
                OnActionResult(CurrentAction, result);
            }
        }

        /// <summary>
        /// Ends all actions with None without raising events, which makes IsFinished true.
        /// </summary>
        public void Deactivate()
        {
            Actions.ForEach(a => a.Deactivate());
        }

        /// <summary>
        /// IsAtLastAction is passed as the pattern-finished flag, so a result from the last action
        /// is reported as ending the pattern.
        /// </summary>
        private void OnActionResult(BeatAction action, BeatActionResult result)
        {
            OnActionUpdated?.Invoke(this, new BeatPatternResultArgs(action, IsAtLastAction, result));
        }
    }
}

/*
 * A bot player that plays beat actions on its own by simulating input at scheduled times.
 * RegisterActionToExecute queues an action unless its Id is already pending or done, and stores it
 * with a target time that starts as the action's own time. OnUpdate compares each pending entry
 * with the VSS manager's clock and runs the ones that are due. Running an action simulates the
 * press, move or release input for its type, then moves it from the pending list to the done list.
 * Each AddAction overload adds the queued result's score to currentScore when the action is
 * queued, not when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Aspects;
namespace Game.Gameplay
{
    public class GameplayBotAIComponent : TableComponent
    {
        protected GameplayVssManagerComponent vssComponent;
        protected SequencerComponent sequencer;
        protected GameplayCharacterComponent characterComponent;
        protected ScoringComponent scoringComponent;
        protected GameplayManagerComponent gameplayManager;

        public BOT_AI_TYPE BotType { get { return currentBotType; } }
        /// <summary>
        /// Pending actions paired with the time they should fire; RemoveAction removes an entry
        /// after it has been executed.
        /// </summary>
        protected List<ActionTimeInfo> actionsToDo = new List<ActionTimeInfo>();
        /// <summary>
        /// Actions already executed; RegisterActionToExecute checks this list so an action that has
        /// fired is never queued again.
        /// </summary>
        protected List<BeatAction> beatActionsDone = new List<BeatAction>();
        public int ActionsPlayed { get; set; } = 0;
        private BeatAction currentAction;
        protected BOT_AI_TYPE currentBotType = BOT_AI_TYPE.NONE;
        /// <summary>
        /// Running total credited at queue time from the result each action is expected to earn.
        /// </summary>
        protected int currentScore = 0;
        /// <summary>
        /// Shared by all bots; it is taken off the upper bound of the random timing window so the
        /// simulated input lands before that bound.
        /// </summary>
        public static float InputDelayMs = 30;

        protected string playerId { get { return characterComponent.PlayerId; } }

        protected override void OnCreate()
        {
            base.OnCreate();

            if (string.IsNullOrEmpty(DatabasePath))
                DatabasePath = "Design/Gameplay.xlsx";

            vssComponent = World.LevelComponents.GetComponent<GameplayVssManagerComponent>();
            sequencer = World.LevelComponents.GetComponent<SequencerComponent>();

            characterComponent = GetComponent<GameplayCharacterComponent>();
            gameplayManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();
            scoringComponent = World.LevelComponents.GetComponent<ScoringComponent>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Iterates over a copy because DoAction calls RemoveAction, which changes actionsToDo
            // while the loop is still enumerating it.
            foreach (var action in actionsToDo.ToList())
            {
                // An entry fires on the first update where the VSS time has reached its scheduled
                // time; several entries can fire in the same update.
                if (action.Time <= vssComponent.Time)
                {
                    DoAction(action.Action);
                }
            }
        }

        public void RegisterActionToExecute(BeatAction action)
        {
            // Duplicates are detected only by Id, in both the pending and the done lists.
            var pendingAction = actionsToDo.FirstOrDefault(x => x.Action.Id == action.Id);
            var doneAction = beatActionsDone.FirstOrDefault(x => x.Id == action.Id);

            if (pendingAction == null && doneAction == null)
            {        
                AddAction(action);
            }
        }

        protected virtual void AddAction(BeatAction action)
        {
            var timeInfo = new ActionTimeInfo(action);

            actionsToDo.Add(timeInfo);

            // This overload always assumes a PERFECT result for scoring and keeps the action's own
            // time.
            var result = BeatActionResult.DefaultResults.FirstOrDefault(x => x.Type == BeatActionResult.ResultType.PERFECT);
            currentScore += result.Score;
        }

        protected virtual void AddAction(BeatAction action, BeatActionResult.ResultType result)
        {
            var timeInfo = new ActionTimeInfo(action);

            if (result == BeatActionResult.ResultType.MISS || result == BeatActionResult.ResultType.NONE)
            {
                // MISS and NONE are scheduled 0.01 ms after the action's fail time.
                timeInfo.Time = Time.FromMilliseconds(action.FailTime.Milliseconds + 0.01f);
            }
            else
            {
                Time newTime;
                Time maxTimeRange = action.GetResultRangeTimeEnd(result);
                Time minTimeRange = action.GetResultRangeTimeBegin(result);

                BeatActionResult.ResultType betterResult = BeatActionResult.GetBetterResult(result);


                if (betterResult == result)
                {
                    //it's perfect, wait for the perfect time
                    newTime = action.Time;
                }
                else
                {
                    // For a result below the top one, the upper bound becomes the start of the
                    // better result's range, so the drawn time stays inside the requested band.
                    // For example, with a GOOD range starting at 100 ms and the better range
                    // starting at 200 ms, the time is drawn from 100 to 170 ms using the default
                    // 30 ms delay.
                    maxTimeRange = action.GetResultRangeTimeBegin(betterResult);
                }

                // Uses the non-deterministic generator, so bot timing differs from run to run.
                float finalOffsetMs = GameRandom.NonDeterministic.NextFloatInRange(minTimeRange.Milliseconds, maxTimeRange.Milliseconds - InputDelayMs);
                newTime = Time.FromMilliseconds(finalOffsetMs);

                timeInfo.Time = newTime;
            }

            actionsToDo.Add(timeInfo);

            BeatActionResult newResult = BeatActionResult.DefaultResults.FirstOrDefault(x => x.Type == result);
            // Adds nothing when no default result matches the requested type.
            currentScore += newResult != null ? newResult.Score : 0;
        }

        void RemoveAction(BeatAction action)
        {
            // Removes every pending entry with this Id, then records the action as done.
            actionsToDo.RemoveAll(x => x.Action.Id == action.Id);

            beatActionsDone.Add(action);
        }

        void DoAction(BeatAction action)
        {
            switch (action.Type)
            {
                case BeatAction.BeatType.HIT:
                    // The `as` casts depend on Type matching the action's runtime subclass.
                    DoHit(action as BeatHit);
                    break;

                case BeatAction.BeatType.SWIPE:
                    DoSwipe(action as BeatSwipe);
                    break;
                case BeatAction.BeatType.HOLD:
                    DoHold(action as BeatHold);
                    break;
                default: break;
            }

            // Counts every call, including action types the switch does not handle.
            ActionsPlayed++;
        }

        void DoHit(BeatHit hit)
        {
            hit.SimulateInputPress(0, 0);

            RemoveAction(hit);
        }

        void DoSwipe(BeatSwipe swipe)
        {
            // Makes the swipe five times the minimum length, well past the required distance.
            var swipeLength = sequencer.GameplaySettings.SwipeMinLength * 5;
            // Converts degrees to radians; for example, 90 degrees gives the unit vector (0, 1),
            // which is then scaled by swipeLength.
            var angleRad = Math.PI / 180.0 * swipe.TargetAngle;
            var swipeVector = new Vector2((float)Math.Cos(angleRad), (float)Math.Sin(angleRad));

            swipeVector *= swipeLength;

            // Sends a press and a move at the origin, then a move and a release at the swipe's end
            // point.
            swipe.SimulateInputPress(0, 0);
            swipe.SimulateInputMove(0, 0);
            swipe.SimulateInputMove(swipeVector.X, swipeVector.Y);
            swipe.SimulateInputRelease(swipeVector.X, swipeVector.Y);

            RemoveAction(swipe);
        }

        void DoHold(BeatHold hold)
        {
            // A hold gets only a press here; no release is simulated.
            hold.SimulateInputPress(0, 0);

            RemoveAction(hold);
        }

        /// <summary>
        /// Pairs an action with the time it should fire; the constructor starts that time at the
        /// action's own Time.
        /// </summary>
        public class ActionTimeInfo
        {
            public BeatAction Action { get; set; }

            public Time Time { get; set; }

            public ActionTimeInfo(BeatAction action)
            {
                Action = action;
                Time = Action.Time;
            }
        }
    }
}

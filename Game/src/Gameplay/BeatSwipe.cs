/*
 * Implements a directional swipe beat. Touch begin is ignored; the swipe starts on the first touch
 * update that intersects the target, which grades timing and records start time and position.
 * Later updates and the touch end check the movement against the minimum length, maximum duration
 * and angle tolerance from the gameplay settings. A valid swipe finishes with the stored grade,
 * and any other outcome with Miss.
 */
using Game.GameLogic;
using Ixtarex.Engine;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;

namespace Game.Gameplay
{
    public class BeatSwipe : BeatAction
    {
        private static double radToDeg = 57.29577951308232;
        private static double degToRad = 0.017453292519943295;

        private float targetAngle;                      // The target angle, in degrees
        private BeatActionResult beginTouchResult = null;
        private Time beginTouchTime;
        private Vector2 beginTouchPosition;
        public Vector2 targetAngleVector;

        public float TargetAngle => targetAngle;

        private bool hasTouchBegun = false;

        public BeatSwipe(Time time, List<BeatActionResult> possibleResults, float angle) : base(time, possibleResults)
        {
            Type = BeatType.SWIPE;
            targetAngle = angle;

            // Degrees become radians for Math.Cos and Math.Sin, so 90 degrees gives the unit
            // vector (0, 1).
            double angleToRad = angle * degToRad;
            targetAngleVector = new Vector2((float)Math.Cos(angleToRad), (float)Math.Sin(angleToRad));
        }

        public override BeatActionResult OnTouchBegin(Time currentTime, BeatActionControlEventArgs e)
        {
            return BeatActionResult.None;
        }

        public override BeatActionResult OnTouchUpdate(Time time, BeatActionControlEventArgs e)
        {
            if (IsFinished)
            {
                return BeatActionResult.None;
            }

            if (hasTouchBegun)
            {
                // A started swipe that lasts SwipeMaxDurationMs or longer ends as Miss.
                if ((time - beginTouchTime).Milliseconds >= Pattern.Sequencer.GameplaySettings.SwipeMaxDurationMs)
                {
                    FinishAction(beginTouchResult);
                    return Fail();
                }

                // Check actual swipe

                Vector2 touchDelta = e.TouchScreenPosition - beginTouchPosition;
                // Movement shorter than SwipeMinLength keeps waiting and returns None; once long
                // enough, the direction alone decides.
                if (touchDelta.Length >= Pattern.Sequencer.GameplaySettings.SwipeMinLength)
                {
                    if (IsAngleValid(touchDelta))
                    {
                        BeatActionResult result = beginTouchResult.Clone();
                        FinishAction(result);
                        return result;
                    }
                    FinishAction(beginTouchResult);
                    return Fail();
                }
            }

            else if (e.TouchIntersects)
            {
                // Timing is graded only once, at the start, so a swipe begun outside every range
                // yields Miss even with a correct direction.
                hasTouchBegun = true;
                beginTouchTime = Time.FromMilliseconds(time.Milliseconds);
                beginTouchPosition = e.TouchScreenPosition;
                if (beginTouchResult == null)
                {
                    beginTouchResult = GetBestResult(time).Clone();
                }
                BeatActionResult result = beginTouchResult != null ? beginTouchResult.Clone() : BeatActionResult.Miss;
                // The start report scores nothing, but its non-NONE type still makes BeatPattern
                // raise an event.
                result.Score = 0;
                return result;
            }
            return BeatActionResult.None;
        }

        public override BeatActionResult OnTouchEnd(Time time, BeatActionControlEventArgs e)
        {
            // A touch ending before any intersecting update leaves the action open for its fail
            // time.
            if (IsFinished || !hasTouchBegun)
            {
                return BeatActionResult.None;
            }

            // Check swipe

            Vector2 touchDelta = e.TouchScreenPosition - beginTouchPosition;
            // The failure below runs when the swipe is too short or its angle is off.
            if (touchDelta.Length >= Pattern.Sequencer.GameplaySettings.SwipeMinLength)
                if (IsAngleValid(touchDelta))
                {
					GameApplication.Instance?.World?.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("play_circle_perfect");
					BeatActionResult result = beginTouchResult.Clone();
                    FinishAction(result);
                    return result;
                }

            FinishAction(beginTouchResult);
            return Fail();
        }

        private bool IsAngleValid(Vector2 angle)
        {
            // Must be strictly below SwipeAngleError degrees: with 30, a swipe 20 degrees off
            // passes and one exactly 30 off fails.
            float delta = angle.AngleBetween(targetAngleVector).Degrees;
            return delta < Pattern.Sequencer.GameplaySettings.SwipeAngleError;
        }
    }
}

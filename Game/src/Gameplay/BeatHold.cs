/*
 * Implements a press-and-hold beat. A non-Miss grade at touch begin is stored, and the action
 * stays open with fail-time checks off; a Miss finishes it at once. Updates pay periodic tick
 * scores while the touch stays on target and award the stored grade once HoldDuration has passed.
 * Leaving the target or lifting early fails the hold.
 */
using Game.GameLogic;
using Ixtarex.Engine;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;

namespace Game.Gameplay
{
    public class BeatHold : BeatAction
    {
        /// <summary>
        /// Measured in milliseconds from the beat time, not from the moment the touch began.
        /// </summary>
        public float HoldDuration { get; set; }

        private BeatActionResult beginTouchResult;
        private Time beginTouchTime;
        private Time LastRefreshTime;

        public BeatHold(Time time, List<BeatActionResult> possibleResults, float holdDuration) : base(time, possibleResults)
        {
            Type = BeatType.HOLD;
            HoldDuration = holdDuration;
        }

        public override BeatActionResult OnTouchBegin(Time currentTime, BeatActionControlEventArgs e)
        {
            beginTouchResult = GetBestResult(currentTime);
            if (beginTouchResult != null && beginTouchResult.Type != BeatActionResult.ResultType.MISS)
            {
                beginTouchTime = Time.FromMilliseconds(currentTime.Milliseconds);
                // Ticks are counted from the beat time (the field, not currentTime), so after a
                // late press the first tick can come soon.
                LastRefreshTime = Time.FromMilliseconds(time.Milliseconds);
                UseFailTime = false;
            }
            else
            {
                FinishAction(beginTouchResult ?? BeatActionResult.Miss);
            }
            // A good start reports None so BeatPattern raises nothing yet; otherwise the Miss that
            // finished the action is returned.
            return beginTouchResult != null && beginTouchResult.Type != BeatActionResult.ResultType.MISS ? BeatActionResult.None : (beginTouchResult ?? BeatActionResult.Miss);
        }

        public override BeatActionResult OnTouchUpdate(Time time, BeatActionControlEventArgs e)
        {
            if (IsFinished || beginTouchResult == null)
            {
                return BeatActionResult.None;
            }
            else if (!e.TouchIntersects)
            {
                return Fail();
            }

            GameplaySettingsComponent st = Pattern.Sequencer.GameplaySettings;

            int score = 0;
            // Example: with 100 ms, a beat at 1000 ms and an update at 1150 ms, a tick is paid and
            // the next one is measured from 1150.
            if ((time - LastRefreshTime).Milliseconds > st.HoldScoreRefreshTimeMs)
            {
                score = st.HoldScoreRefreshValue;
                LastRefreshTime = Time.FromMilliseconds(time.Milliseconds);
            }

            Time t = time - Time;
            if (t.Milliseconds >= HoldDuration)
            {
                // Hold successfully ended
                FinishAction(beginTouchResult);
                score = beginTouchResult.Score;
            }

            // The clone keeps the stored grade's type but carries only this update's score, 0
            // between ticks; since the type is non-NONE, BeatPattern reports every update.
            BeatActionResult result = beginTouchResult.Clone();
            result.Score = score;
            return result;
        }

        public override BeatActionResult OnTouchEnd(Time time, BeatActionControlEventArgs e)
        {
            if (IsFinished || beginTouchResult == null)
            {
                return BeatActionResult.None;
            }
            return Fail();
        }

        /// <summary>
        /// Returns twice the default Perfect score, because the settings argument is not forwarded.
        /// </summary>
        public override int GetMaxScore(GameplaySettingsComponent settings = null)
        {
            return 2 * base.GetMaxScore(null);
        }
    }
}

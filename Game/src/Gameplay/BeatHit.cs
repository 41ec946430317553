/*
 * Single tap: the first touch begin is graded by timing, which finishes the action and returns
 * that grade, or Miss when no range matches.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;

namespace Game.Gameplay
{
    public class BeatHit : BeatAction
    {
        public BeatHit(Time time, List<BeatActionResult> possibleResults) : base(time, possibleResults)
        {
            Type = BeatType.HIT;
        }

        public override BeatActionResult OnTouchBegin(Time currentTime, BeatActionControlEventArgs e)
        {
            BeatActionResult result = GetBestResult(currentTime);
            FinishAction(result ?? BeatActionResult.Miss);
            return result ?? BeatActionResult.Miss;
        }
    }
}

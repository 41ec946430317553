/*
 * Splits one beat's results in two levels. BeatTrackingData keeps the beat total and one
 * BeatTrackingScoreData per action type. Each of those keeps its own score sum and a count per
 * result type. Both dictionaries are keyed by the enum names from ToString.
 */
using System.Collections.Generic;

namespace Game.Gameplay.Tracking
{
    public class BeatTrackingData
    {
        public int Score { get; set; }

        public Dictionary<string, BeatTrackingScoreData> BeatActions { get; set; } = new Dictionary<string, BeatTrackingScoreData>();

        public void AddResult(BeatActionResult result, BeatAction.BeatType actionType)
        {
            this.Score += result.Score;
            
            if (BeatActions.ContainsKey(actionType.ToString()) == false)
            {
                BeatActions[actionType.ToString()] = new BeatTrackingScoreData();
            }
            
            // result.Score is passed through, so each beat's Score equals the sum of the Score
            // values of its action entries.
            BeatActions[actionType.ToString()].Add(result.Score, result);
        }
    }
    
    public class BeatTrackingScoreData
    {
        public int Score { get; set; }
        public Dictionary<string, int> CountByResult { get; set; } = new Dictionary<string, int>();

        public void Add(int score, BeatActionResult result)
        {
            Score += score;

            if (CountByResult.ContainsKey(result.Type.ToString()) == false)
            {
                CountByResult[result.Type.ToString()] = 0;
            }

            // Counts occurrences rather than points, for example two results of the same type give
            // a count of 2 under that type's name.
            CountByResult[result.Type.ToString()]++;
        }
    }
}

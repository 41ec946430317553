/*
 * Aggregates scores across sessions. Each AddScores call records one session's total in Scores and
 * appends each key's score to that key's list in ScoresByAction. The averages are read from these
 * lists, and NbSessions is the number of AddScores calls made.
 */
using System.Collections.Generic;
using System.Linq;

namespace Game.Gameplay.Tracking
{
    public class BeatTrackingLevelData
    {
        public List<int> Scores { get; set; } = new List<int>();
        public Dictionary<string, List<float>> ScoresByAction { get; set; } = new Dictionary<string, List<float>>();

        public int NbSessions => Scores.Count;

        public void AddScores(Dictionary<string, int> beatActionsScores)
        {
            // For example {"A": 3, "B": 5} adds a session total of 8. An empty dictionary still
            // adds 0 and counts as a session.
            var sum = beatActionsScores.Sum(x => x.Value);
            Scores.Add(sum);

            foreach (var val in beatActionsScores)
            {
                if (ScoresByAction.ContainsKey(val.Key) == false)
                {
                    ScoresByAction[val.Key] = new List<float>();
                }

                ScoresByAction[val.Key].Add(val.Value);
            }
        }

        public float GetAverageScore()
        {
            if (Scores.Count == 0)
                return 0;

            // The cast makes the division floating point, so totals of 3 and 4 average 3.5, not 3.
            return (float)Scores.Sum() / Scores.Count;
        }

        public float GetAverageScore(BeatAction.BeatType type)
        {
            // Returns -1 rather than 0 so that callers can tell "no data for this action" from a
            // real zero average.
            if (ScoresByAction.ContainsKey(type.ToString()) == false)
                return -1;

            var list = ScoresByAction[type.ToString()];

            if (list.Count == 0)
                return -1;

            // The lists hold floats, so this division is already floating point.
            return list.Sum() / list.Count;
        }
    }
}

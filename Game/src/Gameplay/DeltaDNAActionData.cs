using System.Collections.Generic;

namespace Game.Gameplay
{
    /// <summary>
    /// A player's count of one beat type for the analytics events, in all and per result type.
    /// The counts are floats: Player turns them into percentages in place.
    /// </summary>
    public class DeltaDNAActionData
    {
        public BeatAction.BeatType ActionType { get; private set; }

        public float TotalActions { get; set; }

        public Dictionary<BeatActionResult.ResultType, float> ResultTotals { get; private set; } = new Dictionary<BeatActionResult.ResultType, float>();

        public DeltaDNAActionData(BeatAction.BeatType actionType, BeatActionResult.ResultType[] resultTypes)
        {
            ActionType = actionType;
            foreach (BeatActionResult.ResultType resultType in resultTypes)
            {
                ResultTotals[resultType] = 0;
            }
        }
    }
}

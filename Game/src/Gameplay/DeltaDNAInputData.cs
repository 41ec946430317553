using System.Collections.Generic;

namespace Game.Gameplay
{
    /// <summary>
    /// A player's count of one result type for the analytics events, in all and per beat type.
    /// The counts are floats: Player turns them into percentages in place.
    /// </summary>
    public class DeltaDNAInputData
    {
        public BeatActionResult.ResultType ResultType { get; private set; }

        public float TotalResult { get; set; }

        public Dictionary<BeatAction.BeatType, float> ActionTotals { get; private set; } = new Dictionary<BeatAction.BeatType, float>();

        public DeltaDNAInputData(BeatActionResult.ResultType resultType, BeatAction.BeatType[] actionTypes)
        {
            ResultType = resultType;
            foreach (BeatAction.BeatType actionType in actionTypes)
            {
                ActionTotals[actionType] = 0;
            }
        }
    }
}

using System.Collections.Generic;

namespace Game.Gameplay.Tracking
{
    /// <summary>
    /// A player's tracked battles, per stage id.
    /// </summary>
    public class BeatTrackingPlayerData
    {
        public Dictionary<string, BeatTrackingLevelData> Stages { get; set; } = new Dictionary<string, BeatTrackingLevelData>();

        /// <summary>
        /// The stage's history, started empty on first use.
        /// </summary>
        public BeatTrackingLevelData GetStage(string stageId)
        {
            BeatTrackingLevelData stage;
            if (!Stages.TryGetValue(stageId, out stage))
            {
                stage = new BeatTrackingLevelData();
                Stages[stageId] = stage;
            }
            return stage;
        }
    }
}

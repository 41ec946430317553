/*
 * Accumulates one stage session's total score and a per-beat breakdown. Each added result is
 * summed into Score and then forwarded to the BeatTrackingData for its beat id, which is created
 * on first use. The stage constructor copies the difficulty and id from the stage.
 */
using System;
using System.Collections.Generic;

namespace Game.Gameplay.Tracking
{
    public class BeatSessionTrackingData
    {
        public string StageId { get; set; }
        
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Score { get; set; } = 0;
        public MusicDifficulty Difficulty;
        
        public Dictionary<string, BeatTrackingData> Beats { get; set; } = new Dictionary<string, BeatTrackingData>();

        public BeatSessionTrackingData() { }
        
        public BeatSessionTrackingData(StageData stageData)
        {
            Difficulty = stageData.Difficulty;
            StageId = stageData.Id;
        }
        
        public void AddBeatTrackingData(string beatId, BeatActionResult result, BeatAction.BeatType actionType)
        {
            // The session total counts every result, including repeated results for the same beat.
            Score += result.Score;
            
            // The entry is created on first use so that results for the same beat id accumulate in
            // one object.
            if (Beats.ContainsKey(beatId) == false)
            {
                Beats[beatId] = new BeatTrackingData();
            }
 
            Beats[beatId].AddResult(result, actionType);
        }
        
    }
}

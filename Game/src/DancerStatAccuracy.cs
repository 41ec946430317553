/*
 * Accuracy stat mapping each result type to a time range. Set copies ranges from a DB row, Add
 * sums another accuracy stat's ranges into these, and Clone deep-copies each range.
 */
using Game.Gameplay;
using Ixtarex.Engine;
using System.Collections.Generic;
using static Game.Gameplay.BeatActionResult;

namespace Game
{
    public class DancerStatAccuracy : DancerStat
    {
        public Dictionary< ResultType, TimeRangeData > Ranges { get; set; } = new Dictionary<ResultType, TimeRangeData>();

        public DancerStatAccuracy(int level) : base(level) { }

        public override void Add(DancerStat otherStat)
        {
            // Expects another DancerStatAccuracy. Each key in the other stat must already exist in
            // Ranges here, or the indexer throws KeyNotFoundException.
            var otherRange = (otherStat as DancerStatAccuracy).Ranges;

            foreach (var pair in otherRange)
            {
                Ranges[pair.Key].Add(pair.Value);
            }
        }

        public override DancerStat Clone()
        {
            DancerStatAccuracy clone = new DancerStatAccuracy(Level);

            foreach ( var pair in Ranges )
            {
                // Each range is copied, so the clone and the original can be changed separately.
                clone.Ranges[ pair.Key ] = pair.Value.Clone();
            }

            return clone;
        }

        public override void Set(DancerStatDB statsData)
        {
            DancerStatAccuracyDB dbData = statsData as DancerStatAccuracyDB;

            foreach ( var pair in dbData.Ranges )
            {
                // Cloned so that later Add calls change this stat and not the table row it was
                // read from.
                Ranges[ pair.Key ] = pair.Value.Clone();
            }
        }
    }
}

/*
 * Two range tables, one for value stats and one for accuracy stats. Each turns the row at a given
 * index into a fresh stat and stores it under a stat type in a DancerStats.
 */
using Ixtarex.Engine.TableLoader;

namespace Game
{
    public class DancerStatsRangeValuesDataCollection : GenericTable<int, DancerStatValueDB> , IDancerStatsRangeCollectionDB
    {
        public void Apply(DancerStats stats, DancerStats.StatType type, int index)
        {
            // When the lookup gives null, stats is left unchanged, so that type keeps any earlier
            // stat or stays absent.
            DancerStatValueDB statsData = this[index];

            if (statsData != null)
            {
                // The row index becomes the new stat's Level.
                DancerStatValue baseStat = new DancerStatValue(index);
                baseStat.Set( statsData );
                stats.SetStat(type, baseStat);
            }
        }
    }

    public class DancerStatRangeAccuracyDataCollection : GenericTable<int, DancerStatAccuracyDB>, IDancerStatsRangeCollectionDB
    {
        public void Apply(DancerStats stats, DancerStats.StatType type, int index)
        {
            DancerStatAccuracyDB statsData = this[index];

            if (statsData != null)
            {
                DancerStatAccuracy baseStat = new DancerStatAccuracy(index);
                baseStat.Set(statsData);
                stats.SetStat(type, baseStat);
            }
        }
    }
}

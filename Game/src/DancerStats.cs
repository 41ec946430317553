/*
 * Container mapping each StatType to a DancerStat. Clone deep-copies every entry, while Add merges
 * another container into this one, but only for the stat types already present here.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    public class DancerStats
    {
        public enum StatType
        {
            STAMINA,
            READINESS,
            ANTICIPATION,
            SCORING_AREA,
            INPUT_AREA,
            PERFECT_BONUS,
        }

        private Dictionary<StatType, DancerStat> stats = new Dictionary<StatType, DancerStat>();

        /// <summary>
        /// Returns null for a stat type that was never set, so callers must check the result.
        /// </summary>
        public DancerStat GetStat ( StatType statType )
        {
            if ( stats.ContainsKey( statType ) )
                return stats[statType];

            return null;
        }

        public void SetStat ( StatType statType, DancerStat value )
        {
            stats[statType] = value;
        }

        public DancerStats Clone ()
        {
            DancerStats clone = new DancerStats();
            foreach ( KeyValuePair<StatType, DancerStat> pair in stats )
            {
                clone.SetStat( pair.Key, pair.Value.Clone() );
            }
            return clone;
        }

        /// <summary>
        /// Loops over this container's types only: a type found only in addStats is ignored, and a
        /// type missing from addStats stays unchanged. Each stat is changed in place and this is
        /// returned, so clone first to keep the original.
        /// </summary>
        public DancerStats Add ( DancerStats addStats )
        {
            foreach ( StatType statType in stats.Keys.ToList<StatType>() )
            {
                DancerStat addStat = addStats.GetStat( statType );
                if ( addStat != null )
                    stats[statType].Add( addStat );
            }
            return this;
        }

        public float Stamina
		{
			get
			{
                // Throws if STAMINA was never set or holds a non-value stat, because the as-cast
                // gives null.
                return (GetStat(StatType.STAMINA) as DancerStatValue).Value;
            }
		}
    }

}

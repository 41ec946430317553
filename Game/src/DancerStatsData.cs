/*
 * Table row for one level of a dancer's stats table, keyed by the Level column. Each stat column
 * is an int index into that stat's range table. All of them are stored in one dictionary, which
 * the named properties read and write.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    public class DancerStatsData : GenericElement< int >
    {
        [ColumnName("Level")]
        public int Id { get; set; }
        /// <summary>
        /// These getters throw KeyNotFoundException until the matching setter has run, unlike
        /// GetStatRangeIndex, which falls back to 0.
        /// </summary>
        public int Stamina { get { return statsRangesIndice[DancerStats.StatType.STAMINA]; } set { statsRangesIndice[DancerStats.StatType.STAMINA] = value; } }
        public int Readiness { get { return statsRangesIndice[DancerStats.StatType.READINESS]; } set { statsRangesIndice[DancerStats.StatType.READINESS] = value; } }
        public int Anticipation { get { return statsRangesIndice[DancerStats.StatType.ANTICIPATION]; } set { statsRangesIndice[DancerStats.StatType.ANTICIPATION] = value; } }
        public int ScoringArea { get { return statsRangesIndice[DancerStats.StatType.SCORING_AREA]; } set { statsRangesIndice[DancerStats.StatType.SCORING_AREA] = value; } }
        public int InputArea { get { return statsRangesIndice[DancerStats.StatType.INPUT_AREA]; } set { statsRangesIndice[DancerStats.StatType.INPUT_AREA] = value; } }
        public int PerfectBonus { get { return statsRangesIndice[DancerStats.StatType.PERFECT_BONUS]; } set { statsRangesIndice[DancerStats.StatType.PERFECT_BONUS] = value; } }

        /// <summary>
        /// Filled only through the property setters, so its keys are exactly the stats whose
        /// setters have run.
        /// </summary>
        private Dictionary<DancerStats.StatType, int> statsRangesIndice = new Dictionary<DancerStats.StatType, int>();

        // Returns 0 if there is no level for the stat in db
        public int GetStatRangeIndex(DancerStats.StatType statType)
        {
            // Example: after only Stamina = 3 has been set, STAMINA gives 3 and READINESS gives 0.
            if (statsRangesIndice.ContainsKey(statType))
                return statsRangesIndice[statType];

            return 0;
        }

        // Used to iterate for all keys in the dictionary
        public List<DancerStats.StatType> Keys
        {
            get
            {
                // Returns a copy of the keys, so the caller can still call the setters while
                // looping over it.
                return statsRangesIndice.Keys.ToList<DancerStats.StatType>();
            }
        }
    }
}

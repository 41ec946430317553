/*
 * Table of stat specs keyed by string, with an extra indexer that takes a StatType and uses its
 * enum name as the key.
 */
using Ixtarex.Engine.TableLoader;
using System;

namespace Game
{
    public class DancerStatsSpecsDataCollection : GenericTable<string, DancerStatSpecsData>
    {
        public DancerStatSpecsData this[DancerStats.StatType stat]
        {
            get
            {
                String key = stat.ToString();
                // Example: STAMINA looks up the key "STAMINA". A missing key gives null instead of
                // throwing.
                if (HasKey(key))
                    return Table[key];

                return null;
            }
            set
            {
                String key = stat.ToString();
                Table[key] = value; ;
            }
        }
    }
}

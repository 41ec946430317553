/*
 * Table of DancerStatsData rows keyed by their int Level id, with no behaviour beyond
 * GenericTable.
 */
using Ixtarex.Engine.TableLoader;

namespace Game
{
    public class DancerStatsDataCollection : GenericTable< int, DancerStatsData >
    {
    }
}

/*
 * Abstract stat carrying a level. Subclasses fill themselves from a table row (Set), accumulate
 * another stat of the same kind (Add) and copy themselves (Clone).
 */
using Ixtarex.Engine;
using Game;

namespace Game
{
    public abstract class DancerStat
    {
        public int Level { get; set; }

        public DancerStat() { }
        public DancerStat(int level)
        {
            Level = level;
        }

        public abstract void Set(DancerStatDB statsData);

        public abstract void Add(DancerStat otherStat);
        public abstract DancerStat Clone();
    }
}

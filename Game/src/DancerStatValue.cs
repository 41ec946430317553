/*
 * Single numeric stat. Set copies Value from a DancerStatValueDB row, Add sums another value stat
 * into this one, and Clone copies both level and value.
 */
using Ixtarex.Engine;
using Game;

namespace Game
{
    public class DancerStatValue : DancerStat
    {
        public float Value { get; set; }

        public DancerStatValue(int level) : base(level) { }

        public override void Add(DancerStat otherStat)
        {
            // Additive: 2.5 plus 1.0 leaves Value at 3.5. The argument must be a DancerStatValue,
            // otherwise the as-cast gives null and the access throws.
            Value += (otherStat as DancerStatValue).Value;
        }

        public override DancerStat Clone()
        {
            DancerStatValue clone = new DancerStatValue(Level);
            clone.Value = Value;
            return clone;
        }

        public override void Set(DancerStatDB statsData)
        {
            DancerStatValueDB db = statsData as DancerStatValueDB;
            Value = db.Value;
        }
    }
}

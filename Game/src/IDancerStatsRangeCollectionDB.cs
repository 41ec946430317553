namespace Game
{
    /// <summary>
    /// A range sheet of one stat: Apply sets on the stats the stat built from the row at index.
    /// </summary>
    public interface IDancerStatsRangeCollectionDB
    {
        void Apply(DancerStats stats, DancerStats.StatType type, int index);
    }
}

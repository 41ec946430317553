namespace Game
{
    /// <summary>
    /// A stage's difficulty, as the StageList sheet names it.
    /// </summary>
    public enum MusicDifficulty
    {
        EASY,
        MEDIUM,
        HARD
    }
}

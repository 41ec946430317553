namespace Game
{
    /// <summary>
    /// How a battle ended for a player.
    /// </summary>
    public enum GameResult
    {
        WIN,
        LOSE,
        DRAW
    }
}

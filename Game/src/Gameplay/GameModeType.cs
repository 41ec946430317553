namespace Game.Gameplay
{
    /// <summary>
    /// How a battle is played: two players on one device, or offline against a bot; None when no
    /// battle runs.
    /// </summary>
    public enum GameModeType
    {
        None,
        HotSeat,
        Offline
    }
}

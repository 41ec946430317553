namespace Game.Gameplay
{
    /// <summary>
    /// Colour of a beat cue; values run from zero without gaps (BeatColorUtils.GetRandom).
    /// </summary>
    public enum BeatColor
    {
        None,
        Black,
        Red,
        Green,
        Blue
    }
}

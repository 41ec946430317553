namespace Game
{
    /// <summary>
    /// A dancer's style; the names are those of the tables (Dancers, DanceStyle) and the Ids of
    /// the Choreographies sheet.
    /// </summary>
    public enum DanceStyle
    {
        EDM,
        HIPHOP,
        ROBOT
    }
}

namespace Game.Components.Online
{
    /// <summary>
    /// The gender of the names asked for; Default asks for any.
    /// </summary>
    public enum Gender
    {
        Default,
        Male,
        Female
    }
}

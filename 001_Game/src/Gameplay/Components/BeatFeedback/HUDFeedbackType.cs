namespace Game.Gameplay.Components.BeatFeedback
{
    /// <summary>
    /// How a beat's feedback moves or tints the HUD (HUDTween.PerformFeedback); None leaves it.
    /// </summary>
    public enum HUDFeedbackType
    {
        None,
        X,
        Y,
        Z,
        RotationZ,
        Scale,
        White,
        Black,
        Red
    }
}

namespace Game.Gameplay.Components.BeatFeedback
{
    /// <summary>
    /// How a feedback moves or tints the HUD: a translation, a rotation, a scale, or a colour flash.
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

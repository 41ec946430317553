namespace Game.Gameplay.Components.BeatFeedback
{
    /// <summary>
    /// Which value of the camera a beat's feedback shakes (CameraTween.PerformFeedback); None
    /// shakes nothing.
    /// </summary>
    public enum CameraFeedbackType
    {
        None,
        X,
        Y,
        Z,
        RotationX,
        RotationY,
        RotationZ,
        RotationW
    }
}

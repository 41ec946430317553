namespace Game.Gameplay.Components.BeatFeedback
{
    /// <summary>
    /// Which value of the camera a feedback pushes by its intensity before easing it back.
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

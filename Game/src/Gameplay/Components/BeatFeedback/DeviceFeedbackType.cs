namespace Game.Gameplay.Components.BeatFeedback
{
    /// <summary>
    /// The device's haptic feedback. The impact values are the impact styles (0 to 2) and the
    /// notification values give the notification types (success, warning, error) modulo 3.
    /// </summary>
    public enum DeviceFeedbackType
    {
        None = -1,
        ImpactLight = 0,
        ImpactMedium = 1,
        ImpactHeavy = 2,
        NotificationSuccess = 3,
        NotificationWarning = 4,
        NotificationError = 5,
        SelectionChanged = 6
    }
}

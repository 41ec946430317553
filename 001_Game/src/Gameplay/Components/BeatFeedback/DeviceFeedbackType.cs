namespace Game.Gameplay.Components.BeatFeedback
{
    /// <summary>
    /// The device's haptic feedback for a beat (BeatFeedbackComponent.FeedbackOnDevice): the
    /// impact styles are the impact generator's 0 to 2, the notifications its 0 to 2 modulo 3;
    /// None gives no vibration.
    /// </summary>
    public enum DeviceFeedbackType
    {
        None = -1,
        ImpactLight,
        ImpactMedium,
        ImpactHeavy,
        NotificationSuccess,
        NotificationWarning,
        NotificationError,
        SelectionChanged
    }
}

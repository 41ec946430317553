namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// How notification keys are formed.
    /// </summary>
    public enum NotificationKeyFormat
    {
        /// <summary>
        /// The CfgKey is the notification key when scheduled with local notifications
        /// </summary>
        None
    }
}

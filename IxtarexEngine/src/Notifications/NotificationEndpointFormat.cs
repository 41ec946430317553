namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// The format of the address used for push.
    /// </summary>
    public enum NotificationEndpointFormat
    {
        /// <summary>
        /// The endpoint format is a device token
        /// </summary>
        Token,
        /// <summary>
        /// The endpoint format is a uri
        /// </summary>
        URI
    }
}

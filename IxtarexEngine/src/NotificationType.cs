namespace Ixtarex.Engine
{
    /// <summary>
    /// Tells where a notification came from.
    /// </summary>
    public enum NotificationType
    {
        Local,  //!< Indicates a local notification (one that is triggered by a local or remote device)
        Remote  //!< Indicates a remote notification (one that is triggered by a server)
    }
}

namespace Ixtarex.Engine.Notifications
{
    ///<summary>
    /// This class and all the derived classes can be used to query the notification system 
    /// about the available features on the current platform.
    ///</summary>
    public interface INotificationSystemContext
    {
        /// <summary>
        /// Returns true if the notification system can set a number indicator on the application icon.
        /// And can be set and get using <see cref="INotificationSystem.BadgeNumber"/> member variable
        /// </summary>
        bool IconBadgeAvailable { get;}
        /// <summary>
        /// How keys for local notifications are formed.
        /// </summary>
        NotificationKeyFormat KeyFormat { get; }
        /// <summary>
        /// Whether the endpoint is a token or a URI.
        /// </summary>
        NotificationEndpointFormat EndpointFormat { get; }
    };
}

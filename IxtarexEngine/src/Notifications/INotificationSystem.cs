/*
 * Platform notification service contract covering badge and sound settings and a device token
 * announced by DeviceTokenReceived. It schedules and cancels local notifications, registers and
 * unregisters synchronously or with a cancellable task, starts and pauses, and lists the
 * notifications present at launch, along with a context that describes platform features.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.Notifications
{
    public interface INotificationSystem
    {
        int BadgeNumber { get; set; }
        string SoundName { get; set; }
        string DeviceToken { get;}

        /// <summary>
        /// When cancelPrevious is omitted, it defaults to true.
        /// </summary>
        void ScheduleLocalNotification(NotificationArgs ns, bool cancelPrevious = true);
        void CancelLocalNotification(string key);
        void CancelAllLocalNotifications();

        void Register();
        System.Threading.Tasks.Task RegisterAsync(System.Threading.CancellationToken ct);
        void Unregister();
        System.Threading.Tasks.Task UnregisterAsync(System.Threading.CancellationToken ct);

        void Start();
        void Pause();
        bool IsPaused { get; }

        IEnumerable<Notification> LaunchNotifications { get;}
        INotificationSystemContext Context { get; }


        event EventHandler<string> DeviceTokenReceived;
        event EventHandler<Notification> NotificationReceived;
        event EventHandler<int> AlertWasDismissed;
    }
}

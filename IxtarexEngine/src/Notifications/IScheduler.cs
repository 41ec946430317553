/*
 * Schedules notifications from NotificationArgs or by config key with optional dates and a default
 * message, cancels by key, and holds the scheduling settings.
 */
using System;

namespace Ixtarex.Engine.Notifications
{
    public interface IScheduler
    {
        void Schedule(NotificationArgs ns, bool cancelPrevious = true);
        void Schedule(string cfgKey, DateTime? eventDate = null, DateTime? displayDate = null, string defaultMsg = null);
        void Cancel(string cfgKey, bool forceOnMainContext = true);
        
        TimeSpanRange TimeRange { get; set; }
        bool ReadyToSchedule { get; set; }
        bool AlwaysScheduleIfInPast { get; set; }
        bool Verbose { get; set; }
    }
}

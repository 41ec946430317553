namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// Where a scheduled event is placed inside the time range.
    /// </summary>
    public enum SchedulingPlacement
    {
        /// <summary>
        /// Positions the event to happen after the relative offset in the specific time range
        /// </summary>
        After,
        /// <summary>
        /// Positions the event to happen is the relative offset in the specific time range
        /// If it can't, the event will not be scheduled.
        /// </summary>
        At,
        /// <summary>
        /// Positions the event to happen before the relative offset in the specified time range
        /// </summary>
        Before,
        /// <summary>
        /// Positions the event to happen in exactly the event date
        /// </summary>
        ExactlyAt
    }
}

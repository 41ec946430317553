using System;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Analytics
{
    /// <summary>
    /// Hands the game's analytics events on to whoever listens; the launcher forwards them to the
    /// platform's analytics services. The events are static, so the game tracks from anywhere
    /// without finding the component, and an event tracked while nobody listens is lost.
    /// </summary>
    [Component("Game/Analytics/GameTracking", false)]
    public class GameTrackingComponent : Component
    {
        /// <summary>
        /// One tracked event: its name and its parameters, as the game passed them.
        /// </summary>
        public class GameTrackingEventArgs : EventArgs
        {
            public string EventName { get; private set; }

            public Dictionary<string, object> EventParams { get; private set; }

            public GameTrackingEventArgs(string eventName, Dictionary<string, object> eventParams)
            {
                EventName = eventName;
                EventParams = eventParams;
            }
        }

        public static event EventHandler EventTracked;

        /// <summary>
        /// Raised with the player's new federation id, so the analytics services name the same user.
        /// </summary>
        public static event Action<string> FedIDChanged;

        /// <summary>
        /// A null parameter dictionary is tracked as an empty one, so listeners can always enumerate it.
        /// </summary>
        public static void TrackEvent(string eventName, Dictionary<string, object> eventParams)
        {
            EventTracked?.Invoke(null, new GameTrackingEventArgs(eventName, eventParams ?? new Dictionary<string, object>()));
        }
    }
}

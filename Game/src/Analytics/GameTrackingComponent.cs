using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.OnlinePlatform;

namespace Game.Analytics
{
    /// <summary>
    /// Hands the game's analytics events, and the player's federation id when a session opens, on
    /// to whoever listens; the launcher forwards them to the platform's analytics services. The
    /// events are static, so the game tracks from anywhere without finding the component, and an
    /// event tracked while nobody listens is lost.
    /// </summary>
    [Component("Game/Analytics/GameTracking", false)]
    public class GameTrackingComponent : TrackingComponent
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

        private string fedID;

        public override void OnStart()
        {
            base.OnStart();
            AuthenticationComponent authentication = World.GetAuthentication();
            if (authentication != null)
            {
                authentication.OpenSessionSucceded += Authentication_OpenSessionSucceded;
            }
        }

        public override void OnStop()
        {
            AuthenticationComponent authentication = World.GetAuthentication();
            if (authentication != null)
            {
                authentication.OpenSessionSucceded -= Authentication_OpenSessionSucceded;
            }
            base.OnStop();
        }

        /// <summary>
        /// A server has no player of its own, and a new session of the same player is not reported
        /// again.
        /// </summary>
        private void Authentication_OpenSessionSucceded(AuthenticationComponent sender, Session session)
        {
            string newFedID = (string)session.FedId;
            if (World.IsServer == true || string.IsNullOrEmpty(newFedID) || newFedID == fedID)
            {
                return;
            }
            fedID = newFedID;
            FedIDChanged?.Invoke(fedID);
        }

        /// <summary>
        /// A null parameter dictionary is tracked as an empty one, so listeners can always enumerate it.
        /// </summary>
        public static void TrackEvent(string eventName, Dictionary<string, object> eventParams)
        {
            EventTracked?.Invoke(null, new GameTrackingEventArgs(eventName, eventParams ?? new Dictionary<string, object>()));
        }
    }
}

using System;

namespace Ixtarex.Engine.UI.Flash.Events
{
    /// <summary>
    /// An event that travels through the display list: capture from the root down, the target,
    /// then bubbling up, until a handler sets Consumed.
    /// </summary>
    public class Event : EventArgs
    {
        public Event(bool bubbles)
        {
            Bubbles = bubbles;
        }

        public EventPhase Phase { get; internal set; }

        /// <summary>
        /// The object the event was dispatched to.
        /// </summary>
        public EventDispatcher Target { get; internal set; }

        /// <summary>
        /// The object whose handler runs now.
        /// </summary>
        public EventDispatcher CurrentTarget { get; internal set; }

        public bool Bubbles { get; private set; }

        public bool Consumed { get; set; }
    }
}

/*
 * Wraps a single BeatEvent, kept in a property with no access modifier.
 */
using System;

namespace Game.Gameplay
{
    public class BeatEventEventArgs : EventArgs
    {
        BeatEvent BeatEvent { get; set; }

        public BeatEventEventArgs(BeatEvent bEvent)
        {
            BeatEvent = bEvent;
        }
    }
}

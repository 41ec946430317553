/*
 * Hands beat patterns and beat events to listeners; both lists are stored by reference, not
 * copied.
 */
using System;
using System.Collections.Generic;

namespace Game.Gameplay
{
    public class MidiLoadedEventArgs : EventArgs
    {
        public List<BeatPattern> Patterns { get; set; }
        public List<BeatEvent> Events { get; set; }

        public MidiLoadedEventArgs(List<BeatPattern> patterns, List<BeatEvent> beatEvents)
        {
            Patterns = patterns;
            Events = beatEvents;
        }
    }
}

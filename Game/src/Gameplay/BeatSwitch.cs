/*
 * Marks a switch point in the sequence, carrying only its time and the SWITCH tag.
 */
using Ixtarex.Engine;
using System;

namespace Game.Gameplay
{
    public class BeatSwitch : BeatEvent
    {
        public BeatSwitch()
        {
            EventType = Type.SWITCH;
        }
        public BeatSwitch(Time time) : base(time)
        {
            EventType = Type.SWITCH;
        }
    }
}

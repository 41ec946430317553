/*
 * Base for every timed sequencer event, holding beat time, dance style, player id, a BPM
 * defaulting to 120 and an EventType tag that subclass constructors set. ToString returns Id,
 * which defaults to "Event_" plus the time in milliseconds.
 */
using Ixtarex.Engine;

namespace Game.Gameplay
{
    public class BeatEvent
    {
        protected Time time;
        public Time Time => time;

        public virtual string Id => "Event_" + time.Milliseconds.ToString();

        public DanceStyle DanceStyle { get; set; }
        public string PlayerId { get; set; }

        public Type EventType = Type.NONE;

        public enum Type
        {
            NONE,
            ANIMATION,
            ACTION,
            SWITCH
        }

        public int BPM { get; set; } = 120;

        public BeatEvent()
        {
        }
        public BeatEvent(Time time)
        {
            this.time = time;
        }

        public override string ToString()
        {
            return Id;
        }

    }
}

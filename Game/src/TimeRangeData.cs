/*
 * Mutable begin-end pair used for accuracy ranges. Add shifts both bounds in place and returns
 * this, while Clone makes an independent copy.
 */
namespace Game
{
    public class TimeRangeData 
    {
        public float Begin { get; set; }
        public float End { get; set; }

        public TimeRangeData() { }

        public TimeRangeData(float begin, float end)
        {
            Begin = begin;
            End = end;
        }

        public TimeRangeData Add ( TimeRangeData data )
        {
            // Example: 0.1–0.3 plus 0.05–0.1 becomes 0.15–0.4.
            Begin += data.Begin;
            End += data.End;

            return this;
        }

        public TimeRangeData Clone()
        {
            return new TimeRangeData( Begin, End );
        }
    }
}

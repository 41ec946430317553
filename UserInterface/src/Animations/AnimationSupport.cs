/*
 * Computes rotation, scale and alpha for a display object at a given time, and merges several such
 * results by multiplication. AnimatedValues turns Time into a fraction of its StartTime..EndTime
 * window. It reshapes that fraction with Ease and hands it to each ValueRange for linear
 * interpolation. Setting Time or calling SetTime recomputes all three values. The * operator
 * combines two results while respecting their time windows.
 */
using System.Linq;
using Ixtarex.Engine.UI.Animation.Easing;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Animations
{
    public struct ValueRange
    {
        public float From { get; set; }
        public float To { get; set; }

        public ValueRange(float from = 1, float to = 1)
        {
            // Zeroing the struct first lets the auto-property setters run inside the constructor.
            this = new ValueRange();
            this.From = from;
            this.To = to;
        }

        /// <summary>
        /// Unclamped interpolation: From 2, To 4 and at 0.25 give 2.5.
        /// </summary>
        public float ValueAt(float at)
        {
            return From + (To - From) * at;
        }
    }

    public struct AnimatedValues
    {
        private float time;
        private bool timeSet;

        internal float Time {
            get {
                return time;
            }
            set {
                SetTime(value);
            }
        }

        public float StartTime { get; set; }
        public float EndTime { get; set; }

        public bool IgnoredBeforeTime { get; set; }
        public bool IgnoredAfterTime { get; set; }

        public EaseDelegate Ease { get; set; }

        public ValueRange RotationRange { get; set; }
        public ValueRange ScaleRange { get; set; }
        public ValueRange AlphaRange { get; set; }

        public DisplayObject Target { get; set; }

        public float Rotation { get; set; }
        public float Scale { get; set; }
        public float Alpha { get; set; }

        public AnimatedValues(float startTime = 0, float endTime = 1) : this()
        {
            IgnoredBeforeTime = IgnoredAfterTime = true;

            Ease = Linear.EaseNone;

            StartTime = startTime;
            EndTime = endTime;

            Rotation = Scale = Alpha = 1;

            RotationRange = new ValueRange(1, 1);
            ScaleRange = new ValueRange(1, 1);
            AlphaRange = new ValueRange(1, 1);
        }

        public AnimatedValues(DisplayObject target, float startTime = 0, float endTime = 1) : this(startTime, endTime)
        {
            this.Target = target;
        }

        public void SetTime(float value)
        {
            // timeSet makes the first call recompute even when value equals the initial 0.
            if (timeSet && time == value)
            {
                return;   
            }

            time = value;
            timeSet = true;
            UpdateValues();
        }

        public bool IsInTimeRange()
        {
            // A false flag opens that side of the window: with StartTime 0, EndTime 1 and Time
            // 1.5, the value is in range only when IgnoredAfterTime is false.
            return (Time >= StartTime || !IgnoredBeforeTime) && (Time <= EndTime || !IgnoredAfterTime);
        }

        public void UpdateValues()
        {
            // StartTime 2, EndTime 4 and Time 3 give 0.5 before easing.
            float easedTime = (Time - StartTime) / (EndTime - StartTime);
            easedTime = (float) Ease?.Invoke(easedTime, 0, 1, 1);

            Rotation = RotationRange.ValueAt(easedTime);
            Scale = ScaleRange.ValueAt(easedTime);
            Alpha = AlphaRange.ValueAt(easedTime);
        }

        /// <summary>
        /// If just one operand is in its window, it is returned as is. If both are, the three
        /// values are multiplied into first, which is a copy.
        /// </summary>
        public static AnimatedValues operator *(AnimatedValues first, AnimatedValues second)
        {
            if (!second.IsInTimeRange())
            {
                if (first.IsInTimeRange())
                {
                    return first;
                }

                // Argumentless new on a struct yields defaults, so all three values are 0 here.
                return new AnimatedValues();
            }

            if (!first.IsInTimeRange())
            {
                return second;
            }

            first.Rotation *= second.Rotation;
            first.Scale *= second.Scale;
            first.Alpha *= second.Alpha;

            return first;
        }
    }
}

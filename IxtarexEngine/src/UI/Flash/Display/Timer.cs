using System;
using System.Diagnostics;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Raises Tick once per Interval milliseconds while started. With UseGameTime it counts the
    /// game's frame time (FlashEngine.UpdateActiveTimers), otherwise the wall clock, read at the
    /// same calls.
    /// </summary>
    public class Timer
    {
        double accumulated;
        Stopwatch clock = new Stopwatch();

        public event EventHandler Tick;

        public Timer(long interval)
        {
            Interval = interval;
            FlashEngine.Instance.RegisterTimer(this);
        }

        public long Interval { get; set; }

        public bool UseGameTime { get; set; }

        public bool Running { get; private set; }

        /// <summary>
        /// The time counted since the previous Tick, as the Tick handlers see it.
        /// </summary>
        public long ElapsedMillisecondsSinceLastTick { get; private set; }

        public void Start()
        {
            Running = true;
            accumulated = 0;
            clock.Restart();
        }

        public void Stop()
        {
            Running = false;
            clock.Stop();
        }

        /// <summary>
        /// At most one Tick per call: a long frame gives one Tick that reports the whole time.
        /// Frames shorter than a millisecond add up until the interval is reached.
        /// </summary>
        internal void Update(Time deltaTime)
        {
            if (!Running)
                return;

            if (UseGameTime)
            {
                accumulated += deltaTime.Milliseconds;
            }
            else
            {
                accumulated += clock.ElapsedMilliseconds;
                clock.Restart();
            }

            if (accumulated >= Interval)
            {
                // Whole milliseconds are reported; the fraction is kept for the next Tick.
                ElapsedMillisecondsSinceLastTick = (long)accumulated;
                accumulated -= ElapsedMillisecondsSinceLastTick;
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

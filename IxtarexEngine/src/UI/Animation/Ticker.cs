/*
 * Shared game-time clock. A single Ticker, created on first use of Instance, runs a Timer at a
 * given rate, adds each tick's measured delta to a running total and then raises Tick. Tweens
 * subscribe to Tick and read GetElapsedTime as their clock, in milliseconds.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Animation
{
    public class Ticker
    {
        #region Constants
        public delegate void TickEventHandler(object sender, EventArgs e);
        public event TickEventHandler Tick;
        private const double defaultFPS = 60;
        #endregion

        #region Variables
        private static Ticker instance = null;

        private Ixtarex.Engine.UI.Flash.Display.Timer timer;
        private double fps;

        private long elapsedMilliseconds;
        private long lastDeltaTimeMs;
        #endregion

        #region Class variables
        public static Ticker Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Ticker(defaultFPS);
                }

                return instance;
            }
        }

        public long Dt
        {
            get { return lastDeltaTimeMs; }
        }

        public double Fps
        {
            get { return fps; }
            set
            {
                fps = value;
                // The interval is in whole milliseconds, truncated: 60 fps gives 1000 / 60 =
                // 16.67, stored as 16.
                timer.Interval = (long)(1000 / fps);
            }
        }
        #endregion

        #region Constructor
        private Ticker(double fps = defaultFPS)
        {
            // The timer must exist before Fps is assigned, because the Fps setter writes
            // timer.Interval.
            timer = new Timer((long)(1000 / fps));
            timer.UseGameTime = true;
            Fps = fps;

            elapsedMilliseconds = 0;
            lastDeltaTimeMs = 0;

            timer.Tick += TickHandler;
            timer.Start();
        }
        #endregion

        #region Interface
        public long GetElapsedTime()
        {
            return elapsedMilliseconds;
        }
        #endregion

        #region Private members
        private void TickHandler(object sender, EventArgs e)
        {
            // Dt and the running total both come from the timer's measured delta, not from the
            // nominal interval.
            lastDeltaTimeMs = timer.ElapsedMillisecondsSinceLastTick;
            elapsedMilliseconds += timer.ElapsedMillisecondsSinceLastTick;
            Tick?.Invoke(this, e);
        }
        #endregion
    }
}

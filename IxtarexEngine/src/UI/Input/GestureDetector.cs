using System;
using System.Diagnostics;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Input
{
    /// <summary>
    /// Turns the touches that begin on Target into drags (Begin, Update with Dx/Dy, End), throws
    /// that keep moving with Friction after release (Throw, then Update until they stop, then
    /// End), taps, double taps and swipes. A touch is followed on the stage once begun, so it
    /// may leave the target.
    /// </summary>
    public class GestureDetector
    {
        /// <summary>
        /// Below this speed (pixels per millisecond) a release ends the gesture without a throw.
        /// </summary>
        const float ThrowSpeedMin = 0.1f;
        const float StopSpeed = 0.01f;
        const float FrameMs = 1000f / 60f;

        InteractiveObject target;
        Stage stage;
        int touchID = -1;
        Vector2 beginPos;
        Vector2 position;
        Vector2 velocity;
        Stopwatch clock = Stopwatch.StartNew();
        double beginTime;
        double lastMoveTime;
        double lastTapTime = double.NegativeInfinity;
        bool throwing;

        public event EventHandler<TransformInputEventArgs> Begin;
        public event EventHandler<TransformInputEventArgs> Update;
        public event EventHandler<TransformInputEventArgs> Throw;
        public event EventHandler<TransformInputEventArgs> End;
        public event EventHandler<GestureEventArgs> Swipe;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;

        public GestureDetector(InteractiveObject target)
        {
            Target = target;
        }

        public GestureConfiguration GestureConfiguration { get; set; } = new GestureConfiguration();

        /// <summary>
        /// The share of the throw speed kept from one frame to the next.
        /// </summary>
        public float Friction { get; set; } = 0.95f;

        /// <summary>
        /// The share of the previous speed kept when a move gives a new one.
        /// </summary>
        public float Smoothing { get; set; } = 0.5f;

        /// <summary>
        /// While set, the touches that the detector follows are marked consumed.
        /// </summary>
        public bool StopTouchEventsPropagation { get; set; }

        public bool LockXAxis { get; set; }

        public bool LockYAxis { get; set; }

        /// <summary>
        /// The displacement of the last Update, in stage pixels.
        /// </summary>
        public float Dx { get; private set; }

        public float Dy { get; private set; }

        public int UsedTouchsCount
        {
            get { return touchID >= 0 ? 1 : 0; }
        }

        public InteractiveObject Target
        {
            get { return target; }
            set
            {
                if (target != null)
                    target.CaptureTouchBegin -= OnTouchBegin;
                Release();
                target = value;
                if (target != null)
                    target.CaptureTouchBegin += OnTouchBegin;
            }
        }

        /// <summary>
        /// Where the touch (or the throw) is, in the space given (the stage's when null).
        /// </summary>
        public Vector2 GetTranslationPosition(DisplayObject space = null)
        {
            return ToSpace(position, space);
        }

        /// <summary>
        /// Where a throw at the current speed comes to rest, and in seconds how long it
        /// takes; 0 when the touch is not moving.
        /// </summary>
        public Vector2 GetPredictedEndPosition(DisplayObject space, out float seconds)
        {
            float speed = velocity.Length;
            if (speed < StopSpeed || Friction <= 0 || Friction >= 1)
            {
                seconds = 0;
                return ToSpace(position, space);
            }

            float frames = (float)(System.Math.Log(StopSpeed / speed) / System.Math.Log(Friction));
            seconds = frames * FrameMs / 1000f;
            Vector2 travel = velocity * (FrameMs * Friction / (1 - Friction));
            return ToSpace(position + travel, space);
        }

        /// <summary>
        /// Ends a throw at once; the touch, if any, is still followed.
        /// </summary>
        public void Stop()
        {
            if (throwing)
            {
                throwing = false;
                Ticker.Instance.Tick -= OnThrowTick;
            }
            velocity = Vector2.Zero;
        }

        /// <summary>
        /// Stops and lets go of the target for good.
        /// </summary>
        public void Kill()
        {
            Stop();
            Target = null;
        }

        Vector2 ToSpace(Vector2 stagePos, DisplayObject space)
        {
            if (space == null || stage == null)
                return stagePos;
            return space.GlobalToLocal(stage.LocalToGlobal(stagePos));
        }

        TransformInputEventArgs Args()
        {
            return new TransformInputEventArgs(target != null ? ToSpace(position, target) : position);
        }

        void OnTouchBegin(object sender, TouchEventArgs e)
        {
            if (touchID >= 0 || target?.Stage == null)
                return;

            Stop();
            stage = target.Stage;
            touchID = e.TouchID;
            beginPos = position = e.StagePos;
            velocity = Vector2.Zero;
            Dx = Dy = 0;
            beginTime = lastMoveTime = clock.Elapsed.TotalMilliseconds;

            stage.CaptureTouchMove += OnTouchMove;
            stage.CaptureTouchEnd += OnTouchEnd;

            if (StopTouchEventsPropagation)
                e.Consumed = true;
            Begin?.Invoke(this, Args());
        }

        void OnTouchMove(object sender, TouchEventArgs e)
        {
            if (e.TouchID != touchID)
                return;

            double now = clock.Elapsed.TotalMilliseconds;
            Vector2 delta = e.StagePos - position;
            if (LockXAxis)
                delta.X = 0;
            if (LockYAxis)
                delta.Y = 0;

            float dt = (float)System.Math.Max(now - lastMoveTime, 1);
            velocity = velocity * Smoothing + delta * ((1 - Smoothing) / dt);
            lastMoveTime = now;

            position = position + delta;
            Dx = delta.X;
            Dy = delta.Y;

            if (StopTouchEventsPropagation)
                e.Consumed = true;
            Update?.Invoke(this, Args());
        }

        void OnTouchEnd(object sender, TouchEventArgs e)
        {
            if (e.TouchID != touchID)
                return;

            double now = clock.Elapsed.TotalMilliseconds;
            double duration = now - beginTime;
            Vector2 moved = position - beginPos;
            Vector2 localPos = target != null ? ToSpace(position, target) : position;
            Release();

            if (moved.Length < GestureConfiguration.Tap.DisplacementMax && duration < GestureConfiguration.Tap.DurationMax)
            {
                Tap?.Invoke(this, new GestureEventArgs(localPos));
                if (now - lastTapTime < GestureConfiguration.Tap.DoubleTapDelayMax)
                {
                    DoubleTap?.Invoke(this, new GestureEventArgs(localPos));
                    now = double.NegativeInfinity;
                }
                lastTapTime = now;
            }
            else if (moved.Length >= GestureConfiguration.Swipe.DisplacementMin && duration <= GestureConfiguration.Swipe.DurationMax)
            {
                GestureEventArgs.SwipeDirection direction = System.Math.Abs(moved.X) >= System.Math.Abs(moved.Y)
                    ? (moved.X < 0 ? GestureEventArgs.SwipeDirection.Left : GestureEventArgs.SwipeDirection.Right)
                    : (moved.Y < 0 ? GestureEventArgs.SwipeDirection.Up : GestureEventArgs.SwipeDirection.Down);
                Swipe?.Invoke(this, new GestureEventArgs(localPos, direction));
            }

            // A release long after the last move throws nothing.
            if (now - lastMoveTime > 100)
                velocity = Vector2.Zero;

            if (velocity.Length >= ThrowSpeedMin)
            {
                throwing = true;
                Ticker.Instance.Tick += OnThrowTick;
                Throw?.Invoke(this, Args());
            }
            else
            {
                velocity = Vector2.Zero;
                End?.Invoke(this, Args());
            }
        }

        /// <summary>
        /// Moves the thrown position on with the decaying speed; End comes when it rests.
        /// </summary>
        void OnThrowTick(object sender, EventArgs e)
        {
            if (!throwing)
                return;

            float dt = Ticker.Instance.Dt;
            velocity = velocity * (float)System.Math.Pow(Friction, dt / FrameMs);
            Vector2 delta = velocity * dt;
            position = position + delta;
            Dx = delta.X;
            Dy = delta.Y;
            Update?.Invoke(this, Args());

            if (velocity.Length < StopSpeed)
            {
                Stop();
                End?.Invoke(this, Args());
            }
        }

        void Release()
        {
            if (stage != null)
            {
                stage.CaptureTouchMove -= OnTouchMove;
                stage.CaptureTouchEnd -= OnTouchEnd;
            }
            touchID = -1;
        }
    }
}

using System;

namespace Ixtarex.Engine.UI.Input
{
    /// <summary>
    /// A drag step of a GestureDetector; LocalPos is the touch in the target's space.
    /// </summary>
    public class TransformInputEventArgs : EventArgs
    {
        public TransformInputEventArgs(Vector2 localPos)
        {
            LocalPos = localPos;
        }

        public Vector2 LocalPos { get; private set; }
    }

    /// <summary>
    /// A recognised tap, double tap or swipe.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public enum SwipeDirection
        {
            None,
            Left,
            Right,
            Up,
            Down
        }

        public GestureEventArgs(Vector2 localPos, SwipeDirection direction = SwipeDirection.None)
        {
            LocalPos = localPos;
            Direction = direction;
        }

        public Vector2 LocalPos { get; private set; }

        public SwipeDirection Direction { get; private set; }
    }

    public delegate void MoveDelegate(object sender, MoveEventArgs e);

    public delegate void MoveCoordsDelegate(object sender, float offsetX, float offsetY);

    /// <summary>
    /// A move of scrolled content: the touch point, where the content is and by how much it moved.
    /// </summary>
    public class MoveEventArgs : EventArgs
    {
        public MoveEventArgs(Vector2 touchPosition)
        {
            TouchPosition = touchPosition;
        }

        public Vector2 TouchPosition { get; private set; }

        public Vector2 ContentPosition { get; set; }

        public Vector2 Offset { get; set; }
    }

    /// <summary>
    /// A tap moves less than DisplacementMax (pixels) and lasts less than DurationMax (ms).
    /// </summary>
    public struct TapConfiguration
    {
        public float DisplacementMax;
        public float DurationMax;
        /// <summary>
        /// Two taps closer in time than this (ms) make a double tap.
        /// </summary>
        public float DoubleTapDelayMax;
    }

    /// <summary>
    /// A swipe moves at least DisplacementMin (pixels) within DurationMax (ms).
    /// </summary>
    public struct SwipeConfiguration
    {
        public float DisplacementMin;
        public float DurationMax;
    }

    public class GestureConfiguration
    {
        public TapConfiguration Tap = new TapConfiguration { DisplacementMax = 20, DurationMax = 500, DoubleTapDelayMax = 300 };

        public SwipeConfiguration Swipe = new SwipeConfiguration { DisplacementMin = 50, DurationMax = 300 };
    }
}

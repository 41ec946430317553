/*
 * Easing direction (in, out, or both), kept only as an obsolete enum.
 */
using System;

namespace Ixtarex.Engine.UI.Animation
{
    [Obsolete("This has been deprecated in favor of Easing.EaseType enum")]
    public enum TweenEasingBehaviorTypes
    {
        EaseIn,
        EaseOut,
        EaseInOut
    }
}

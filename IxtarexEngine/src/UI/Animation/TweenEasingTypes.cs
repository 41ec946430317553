/*
 * Obsolete easing curve families; every family except Linear appears in EaseType with a direction,
 * in a single value.
 */
using System;

namespace Ixtarex.Engine.UI.Animation
{
    [Obsolete("This has been deprecated in favor of Easing.EaseType enum")]
    public enum TweenEasingTypes
    {
        Linear,
        Sine,
        Quadratic,
        Cubic,
        Quartic,
        Quintic,
        Exponential,
        Circular,
        Back,
        Elastic,
        Bounce,        
    }
}

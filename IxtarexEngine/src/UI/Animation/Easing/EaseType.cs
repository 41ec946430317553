/*
 * Preset easing curves named family_direction, with Empty first and Linear after it.
 */
namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// A collection of EaseType preset functions.
    /// </summary>
    public enum EaseType
    {
        /// <summary>
        /// Empty is 0, the value of an unset EaseType field.
        /// </summary>
        Empty = 0,
        Linear,
        Back_EaseIn,
        Back_EaseOut,
        Back_EaseInOut,
        Bounce_EaseIn,
        Bounce_EaseOut,
        Bounce_EaseInOut,
        Circular_EaseIn,
        Circular_EaseOut,
        Circular_EaseInOut,
        Cubic_EaseIn,
        Cubic_EaseOut,
        Cubic_EaseInOut,
        /// <summary>
        /// Elastic lists EaseOut before EaseIn, unlike every other family, so its numbering breaks
        /// their In, Out, InOut pattern.
        /// </summary>
        Elastic_EaseOut,
        Elastic_EaseIn,
        Elastic_EaseInOut,
        Exponential_EaseIn,
        Exponential_EaseOut,
        Exponential_EaseInOut,
        Quadratic_EaseIn,
        Quadratic_EaseOut,
        Quadratic_EaseInOut,
        Quartic_EaseIn,
        Quartic_EaseOut,
        Quartic_EaseInOut,
        Quintic_EaseIn,
        Quintic_EaseOut,
        Quintic_EaseInOut,
        Sine_EaseIn,
        Sine_EaseOut,
        Sine_EaseInOut,
    };
}

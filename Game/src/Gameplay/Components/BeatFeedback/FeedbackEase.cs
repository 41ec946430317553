/*
 * Maps a feedback ease name, given as an EaseType value, to an easing function from the engine's
 * Easing set. BeatFeedbackComponent passes the camera and HUD ease settings through GetEase before
 * handing them to the tweens, so feedback data names an ease by enum value rather than holding a
 * delegate.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;

namespace Game.Gameplay.Components.BeatFeedback
{
  public static class FeedbackEase
  {
    /// <summary>
    /// Members take consecutive values from None = 0, so inserting or reordering members changes
    /// what any stored numeric value means; Elastic lists EaseOut before EaseIn, unlike the other
    /// families.
    /// </summary>
    public enum EaseType
    {
      None = 0,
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
      Sine_EaseInOut
    };

    /// <summary>
    /// Each member maps to the easing with the same family and direction; None and any value
    /// outside the enum fall back to Linear.EaseNone.
    /// </summary>
    public static Tween.EaseDelegate GetEase(EaseType type)
    {
      switch (type)
      {
        case EaseType.None: return Linear.EaseNone;
        case EaseType.Back_EaseIn: return Back.EaseIn;
        case EaseType.Back_EaseOut: return Back.EaseOut;
        case EaseType.Back_EaseInOut: return Back.EaseInOut;
        case EaseType.Bounce_EaseIn: return Bounce.EaseIn;
        case EaseType.Bounce_EaseOut: return Bounce.EaseOut;
        case EaseType.Bounce_EaseInOut: return Bounce.EaseInOut;
        case EaseType.Circular_EaseIn: return Circular.EaseIn;
        case EaseType.Circular_EaseOut: return Circular.EaseOut;
        case EaseType.Circular_EaseInOut: return Circular.EaseInOut;
        case EaseType.Cubic_EaseIn: return Cubic.EaseIn;
        case EaseType.Cubic_EaseOut: return Cubic.EaseOut;
        case EaseType.Cubic_EaseInOut: return Cubic.EaseInOut;
        case EaseType.Elastic_EaseOut: return Elastic.EaseOut;
        case EaseType.Elastic_EaseIn: return Elastic.EaseIn;
        case EaseType.Elastic_EaseInOut: return Elastic.EaseInOut;
        case EaseType.Exponential_EaseIn: return Exponential.EaseIn;
        case EaseType.Exponential_EaseOut: return Exponential.EaseOut;
        case EaseType.Exponential_EaseInOut: return Exponential.EaseInOut;
        case EaseType.Quadratic_EaseIn: return Quadratic.EaseIn;
        case EaseType.Quadratic_EaseOut: return Quadratic.EaseOut;
        case EaseType.Quadratic_EaseInOut: return Quadratic.EaseInOut;
        case EaseType.Quartic_EaseIn: return Quartic.EaseIn;
        case EaseType.Quartic_EaseOut: return Quartic.EaseOut;
        case EaseType.Quartic_EaseInOut: return Quartic.EaseInOut;
        case EaseType.Quintic_EaseIn: return Quintic.EaseIn;
        case EaseType.Quintic_EaseOut: return Quintic.EaseOut;
        case EaseType.Quintic_EaseInOut: return Quintic.EaseInOut;
        case EaseType.Sine_EaseIn: return Sine.EaseIn;
        case EaseType.Sine_EaseOut: return Sine.EaseOut;
        case EaseType.Sine_EaseInOut: return Sine.EaseInOut;
      }
      return Linear.EaseNone;
    }
  }
}

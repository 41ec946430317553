namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// An ease that follows t cubed. Every method takes the time t, the start value b, the change c and
    /// the duration d, and returns the value at t.
    /// </summary>
    public static class Cubic
    {
        public static double EaseIn(double t, double b, double c, double d)
        {
            return c * (t /= d) * t * t + b;
        }

        public static double EaseOut(double t, double b, double c, double d)
        {
            return c * ((t = t / d - 1) * t * t + 1) + b;
        }

        public static double EaseInOut(double t, double b, double c, double d)
        {
            if ((t /= d / 2) < 1) return c / 2 * t * t * t + b;
            return c / 2 * ((t -= 2) * t * t + 2) + b;
        }
    }
}

namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// An ease that follows a quarter circle. Every method takes the time t, the start value b, the change c and
    /// the duration d, and returns the value at t.
    /// </summary>
    public static class Circular
    {
        public static double EaseIn(double t, double b, double c, double d)
        {
            return -c * (System.Math.Sqrt(1 - (t /= d) * t) - 1) + b;
        }

        public static double EaseOut(double t, double b, double c, double d)
        {
            return c * System.Math.Sqrt(1 - (t = t / d - 1) * t) + b;
        }

        public static double EaseInOut(double t, double b, double c, double d)
        {
            if ((t /= d / 2) < 1) return -c / 2 * (System.Math.Sqrt(1 - t * t) - 1) + b;
            return c / 2 * (System.Math.Sqrt(1 - (t -= 2) * t) + 1) + b;
        }
    }
}

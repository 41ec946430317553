namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// An ease that follows 2 to the power of 10 t. Every method takes the time t, the start value b, the change c and
    /// the duration d, and returns the value at t.
    /// </summary>
    public static class Exponential
    {
        public static double EaseIn(double t, double b, double c, double d)
        {
            return (t == 0) ? b : c * System.Math.Pow(2, 10 * (t / d - 1)) + b;
        }

        public static double EaseOut(double t, double b, double c, double d)
        {
            return (t == d) ? b + c : c * (-System.Math.Pow(2, -10 * t / d) + 1) + b;
        }

        public static double EaseInOut(double t, double b, double c, double d)
        {
            if (t == 0) return b;
            if (t == d) return b + c;
            if ((t /= d / 2) < 1) return c / 2 * System.Math.Pow(2, 10 * (t - 1)) + b;
            return c / 2 * (-System.Math.Pow(2, -10 * --t) + 2) + b;
        }
    }
}

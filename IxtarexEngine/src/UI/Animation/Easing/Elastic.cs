namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// An ease that springs past the end value and swings back. Every method takes the time t, the start value b, the change c and
    /// the duration d, and returns the value at t.
    /// </summary>
    public static class Elastic
    {
        public static double EaseIn(double t, double b, double c, double d)
        {
            if (t == 0) return b;
            if ((t /= d) == 1) return b + c;
            double p = d * .3;
            double s = p / 4;
            return -(c * System.Math.Pow(2, 10 * (t -= 1)) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p)) + b;
        }

        public static double EaseOut(double t, double b, double c, double d)
        {
            if (t == 0) return b;
            if ((t /= d) == 1) return b + c;
            double p = d * .3;
            double s = p / 4;
            return c * System.Math.Pow(2, -10 * t) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p) + c + b;
        }

        public static double EaseInOut(double t, double b, double c, double d)
        {
            if (t == 0) return b;
            if ((t /= d / 2) == 2) return b + c;
            double p = d * (.3 * 1.5);
            double s = p / 4;
            if (t < 1) return -.5 * (c * System.Math.Pow(2, 10 * (t -= 1)) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p)) + b;
            return c * System.Math.Pow(2, -10 * (t -= 1)) * System.Math.Sin((t * d - s) * (2 * System.Math.PI) / p) * .5 + c + b;
        }
    }
}

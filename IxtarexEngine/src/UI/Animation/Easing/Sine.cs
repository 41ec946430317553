namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// An ease that follows a quarter sine wave. Every method takes the time t, the start value b, the change c and
    /// the duration d, and returns the value at t.
    /// </summary>
    public static class Sine
    {
        public static double EaseIn(double t, double b, double c, double d)
        {
            return -c * System.Math.Cos(t / d * (System.Math.PI / 2)) + c + b;
        }

        public static double EaseOut(double t, double b, double c, double d)
        {
            return c * System.Math.Sin(t / d * (System.Math.PI / 2)) + b;
        }

        public static double EaseInOut(double t, double b, double c, double d)
        {
            return -c / 2 * (System.Math.Cos(System.Math.PI * t / d) - 1) + b;
        }
    }
}

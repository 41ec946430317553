namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// No easing: the value moves at a constant speed.
    /// </summary>
    public static class Linear
    {
        public static double EaseNone(double t, double b, double c, double d)
        {
            return c * t / d + b;
        }
    }
}

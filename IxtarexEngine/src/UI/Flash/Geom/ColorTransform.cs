using System.Runtime.InteropServices;

namespace Ixtarex.Engine.UI.Flash.Geom
{
    /// <summary>
    /// Per channel a multiplier (X) and an offset (Y, 0 to 255): out = in * X + Y. Sequential
    /// layout: the 8 floats go to the native renderer as they are.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorTransform
    {
        public Vector2 red;
        public Vector2 green;
        public Vector2 blue;
        public Vector2 alpha;

        public static readonly ColorTransform Identity = new ColorTransform
        {
            red = new Vector2(1, 0),
            green = new Vector2(1, 0),
            blue = new Vector2(1, 0),
            alpha = new Vector2(1, 0)
        };

        /// <summary>
        /// The alpha multiplier.
        /// </summary>
        public float Alpha
        {
            get { return alpha.X; }
            set { alpha.X = value; }
        }

        /// <summary>
        /// Applies a, then b: a child's transform times its parent's gives the one to draw with.
        /// </summary>
        public static ColorTransform operator *(ColorTransform a, ColorTransform b)
        {
            return new ColorTransform
            {
                red = Combine(a.red, b.red),
                green = Combine(a.green, b.green),
                blue = Combine(a.blue, b.blue),
                alpha = Combine(a.alpha, b.alpha)
            };
        }

        static Vector2 Combine(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X * b.X, a.Y * b.X + b.Y);
        }
    }
}

using System;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Vector drawing of a display object over a NativeGraphics: fills, lines and shapes made of
    /// MoveTo/LineTo paths. The bounds of what was drawn are kept here for layout and hit tests.
    /// </summary>
    public class Graphics : IDisposable
    {
        /// <summary>
        /// Segments per full turn for circles and rounded corners.
        /// </summary>
        const int CircleSegments = 32;

        NativeGraphics native = new NativeGraphics();
        DisplayObject owner;
        Rectangle bounds = Rectangle.Invalid;
        float lineThickness;

        public Graphics(DisplayObject owner)
        {
            this.owner = owner;
            // Tracked by the engine, which frees the native object once this Graphics is
            // collected without Dispose.
            FlashEngine.Instance.RegisterNativeObject(native, this);
        }

        /// <summary>
        /// The drawn area, lines included; invalid while nothing is drawn.
        /// </summary>
        public Rectangle LocalBounds
        {
            get { return bounds; }
        }

        public void Clear()
        {
            native.clear();
            bounds = Rectangle.Invalid;
            lineThickness = 0;
            Changed();
        }

        public void BeginFill(Color32 color)
        {
            native.beginFill(color);
        }

        /// <summary>
        /// The bitmap is drawn through the matrix, from its top-left corner, and tiled when repeat
        /// is set.
        /// </summary>
        public unsafe void BeginBitmapFill(BitmapData bitmap, Matrix matrix, bool repeat = false)
        {
            native.beginBitmapFill(bitmap.Native.GetBitmapInfoHandle(), (IntPtr)(&matrix), repeat);
        }

        public void BeginBitmapFill(BitmapData bitmap)
        {
            BeginBitmapFill(bitmap, Matrix.Identity);
        }

        public void EndFill()
        {
            native.endFill();
        }

        public void LineStyle(Color32 color, float thickness)
        {
            native.lineStyle(color, thickness);
            lineThickness = thickness;
        }

        public void MoveTo(float x, float y)
        {
            native.moveTo(x, y);
            AddPoint(x, y);
        }

        public void LineTo(float x, float y)
        {
            native.lineTo(x, y);
            AddPoint(x, y);
        }

        public void DrawRect(float x, float y, float width, float height)
        {
            MoveTo(x, y);
            LineTo(x + width, y);
            LineTo(x + width, y + height);
            LineTo(x, y + height);
            LineTo(x, y);
        }

        public void DrawRect(Rectangle rect)
        {
            DrawRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Each corner is a quarter ellipse of the given width and height.
        /// </summary>
        public void DrawRoundRect(Rectangle rect, float ellipseWidth, float ellipseHeight)
        {
            float rx = System.Math.Min(ellipseWidth / 2, rect.Width / 2);
            float ry = System.Math.Min(ellipseHeight / 2, rect.Height / 2);

            MoveTo(rect.X + rx, rect.Y);
            LineTo(rect.Right - rx, rect.Y);
            Arc(rect.Right - rx, rect.Y + ry, rx, ry, -System.Math.PI / 2, 0);
            LineTo(rect.Right, rect.Bottom - ry);
            Arc(rect.Right - rx, rect.Bottom - ry, rx, ry, 0, System.Math.PI / 2);
            LineTo(rect.X + rx, rect.Bottom);
            Arc(rect.X + rx, rect.Bottom - ry, rx, ry, System.Math.PI / 2, System.Math.PI);
            LineTo(rect.X, rect.Y + ry);
            Arc(rect.X + rx, rect.Y + ry, rx, ry, System.Math.PI, 3 * System.Math.PI / 2);
        }

        public void DrawCircle(float x, float y, float radius)
        {
            MoveTo(x + radius, y);
            Arc(x, y, radius, radius, 0, 2 * System.Math.PI);
        }

        void Arc(float cx, float cy, float rx, float ry, double from, double to)
        {
            int segments = System.Math.Max(1, (int)System.Math.Ceiling(CircleSegments * System.Math.Abs(to - from) / (2 * System.Math.PI)));
            for (int i = 1; i <= segments; i++)
            {
                double a = from + (to - from) * i / segments;
                LineTo(cx + rx * (float)System.Math.Cos(a), cy + ry * (float)System.Math.Sin(a));
            }
        }

        public bool EnableAntiAliasing
        {
            get { return native.isEnabledAntiAliasing(); }
            set { native.enableAntiAliasing(value); }
        }

        /// <summary>
        /// Whether the point, in the owner's space, lies on what was drawn.
        /// </summary>
        public bool HitTest(Vector2 localPos)
        {
            return native.hitTest(localPos.X, localPos.Y);
        }

        internal void DoDisplay(DisplayParams displayParams)
        {
            if (!bounds.IsValid)
                return;

            RenderNativeData data = new RenderNativeData();
            data.matrix = displayParams.matrix;
            data.colorTransform = displayParams.colorTransform;
            native.Render(data);
        }

        void AddPoint(float x, float y)
        {
            float half = lineThickness / 2;
            bounds.Expand(x - half, y - half);
            bounds.Expand(x + half, y + half);
            Changed();
        }

        void Changed()
        {
            owner?.InvalidateCache();
        }

        public void Dispose()
        {
            FlashEngine.Instance.DisposeNativeObject(native);
            owner = null;
        }
    }
}

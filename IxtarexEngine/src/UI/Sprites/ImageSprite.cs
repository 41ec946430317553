using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Sprites
{
    /// <summary>
    /// A picture read from Path and fitted into ImageBounds by ScaleMode (at its own size while
    /// ImageBounds is invalid). A missing file shows nothing.
    /// </summary>
    public class ImageSprite : BaseSprite
    {
        Bitmap bitmap = new Bitmap();
        string path = "";
        Rectangle imageBounds = Rectangle.Invalid;
        ScaleMode scaleMode = ScaleMode.StretchToFit;

        public ImageSprite()
        {
            AddChild(bitmap);
        }

        public ImageSprite(string path, bool load = true) : this()
        {
            this.path = path;
            if (load)
                Load();
        }

        [Category("Image")]
        public string Path
        {
            get { return path; }
            set
            {
                if (path == value)
                    return;
                path = value;
                Load();
            }
        }

        /// <summary>
        /// The bitmap that shows the picture.
        /// </summary>
        protected Bitmap Bitmap => bitmap;

        [Category("Image")]
        public Rectangle ImageBounds
        {
            get { return imageBounds; }
            set { imageBounds = value; InvalidateCache(); Fit(); }
        }

        [Category("Image")]
        public ScaleMode ScaleMode
        {
            get { return scaleMode; }
            set { scaleMode = value; Fit(); }
        }

        void Load()
        {
            bitmap.BitmapData?.Dispose();
            bitmap.BitmapData = string.IsNullOrEmpty(path) ? null : BitmapData.FromFile(path);
            Fit();
        }

        /// <summary>
        /// Scales and places the bitmap in ImageBounds: stretched to them, fitted whole and
        /// centred (letterbox), covering them centred, or extended on the shorter side.
        /// </summary>
        void Fit()
        {
            BitmapData data = bitmap.BitmapData;
            if (data == null || data.Width == 0 || data.Height == 0 || !imageBounds.IsValid)
            {
                bitmap.Scale = new Vector3(1, 1, 1);
                bitmap.Translation = new Vector3();
                TryUpdateLayout();
                return;
            }

            float sx = imageBounds.Width / data.Width;
            float sy = imageBounds.Height / data.Height;
            switch (scaleMode)
            {
                case ScaleMode.FitLetterBox:
                    sx = sy = System.Math.Min(sx, sy);
                    break;
                case ScaleMode.Cover:
                case ScaleMode.EXTEND:
                    sx = sy = System.Math.Max(sx, sy);
                    break;
                case ScaleMode.None:
                    sx = sy = 1;
                    break;
            }

            bitmap.Scale = new Vector3(sx, sy, 1);
            bitmap.Translation = new Vector3(
                imageBounds.Center.X - data.Width * sx / 2,
                imageBounds.Center.Y - data.Height * sy / 2,
                0);
            TryUpdateLayout();
        }

        /// <summary>
        /// The box the picture is fitted into while ImageBounds is valid, so a layout sizes the
        /// sprite with or without its picture; else the picture's own bounds.
        /// </summary>
        public override Rectangle UpdateLocalBounds()
        {
            return imageBounds.IsValid ? imageBounds : base.UpdateLocalBounds();
        }

        public override void Dispose()
        {
            bitmap.BitmapData?.Dispose();
            base.Dispose();
        }
    }
}

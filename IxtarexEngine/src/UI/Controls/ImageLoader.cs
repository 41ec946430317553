/*
 * Shows one image file as a child Bitmap, placed and scaled inside a target rectangle. Setting
 * ImagePath starts an asynchronous Load, which reads the file and then calls Resize to place the
 * bitmap according to ScaleMode. Width and Height set before any content has bounds are held in
 * alteredWidth and alteredHeight, and Resize applies them once the image is present. A gray
 * placeholder can cover Bounds until a load succeeds, and DoneLoading reports each load that was
 * not replaced by a newer one.
 */
using System;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Effects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Controls
{
    [Obsolete("Use Ixtarex.Engine.UI.Sprites.ImageSprite instead.")]
    public class ImageLoader : Control, IFastAccess
    {
        public delegate void DoneLoadingDelegate(object sender, ImageLoadingResult result);
        public event DoneLoadingDelegate DoneLoading;

        public enum ScaleModes
        {
            SHOW_ALL,   // preview is scaled to fit
            EXACT_FIT,  // preview is stretched
            NO_BORDER,  // preview is scaled to fill, cut off at boundries
            NO_SCALE    // resolution independant preview
        }

        public ScaleModes ScaleMode
        {
            get;
            set;
		}

        public Rectangle Bounds { get; set; }

        /// <summary>
        /// Holds a width requested while the control has no valid bounds yet. Zero means no pending
        /// width.
        /// </summary>
        private float alteredWidth = 0;
        public override float Width
        {
            get
            {
                if (GetBounds(this).IsValid)
                {
                    return base.Width;
                }
                return alteredWidth;
            }
            set
            {
                if (GetBounds(this).IsValid)
                {
                    base.Width = value;
                }
                else
                {
                    alteredWidth = value;
                }
            }
        }

        private float alteredHeight = 0;
        public override float Height
        {
            get
            {
                if (GetBounds(this).IsValid)
                {
                    return base.Height;
                }
                return alteredHeight;
            }
            set
            {
                if (GetBounds(this).IsValid)
                {
                    base.Height = value;
                }
                else
                {
                    alteredHeight = value;
                }
            }
        }

        public bool DisplayLoadingIcon { get; set; }

        public string PrefixPath { get; set; } = "";

        public string BasePath { get; set; }

        protected string _imagePath;

        /// <summary>
        /// Only a changed path starts a load. The returned task is not awaited, so the outcome
        /// arrives only through DoneLoading.
        /// </summary>
        [FileName("ImagePath", "*.png;*.tga")]
        public virtual string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                if (_imagePath != value)
                {
                    _imagePath = value;
                    Load(value);
                }
            }
        }

        protected Bitmap bitmap;

        [TemplateIgnore(true)]
        public Bitmap Bitmap
        {
            get
            {
                return bitmap;
            }
        }

        public ImageLoader() : this(new Rectangle())
        {
        }

        /// <summary>
        /// Chains to the bounds constructor first, so the bitmap child exists before the ImagePath
        /// setter starts a load.
        /// </summary>
        public ImageLoader(string path, Rectangle bounds = new Rectangle()) : this(bounds)
        {
            ImagePath = path;
        }

        public ImageLoader(Rectangle bounds)
        {
            Bounds = bounds;
            // With no usable target rectangle there is nothing to fit into, so the image keeps its
            // own size.
            ScaleMode = Bounds.IsValid ? ScaleModes.SHOW_ALL : ScaleModes.NO_SCALE;
            bitmap = new Bitmap();
            AddChild(bitmap);

            AddLoadingIcon();
        }

        /// <summary>
        /// Draws a gray rectangle over Bounds as a placeholder. RemoveLoadingIcon clears it after a
        /// successful load.
        /// </summary>
        public virtual void AddLoadingIcon()
        {
            if (!DisplayLoadingIcon)
            {
                return;
            }

            this.Graphics.BeginFill(Color32.DarkGray);
            this.Graphics.DrawRect(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            this.Graphics.EndFill();
        }

        public virtual void RemoveLoadingIcon()
        {
            // Clears everything drawn through Graphics, not only the placeholder.
            this.Graphics.Clear();
        }

        /// <summary>
        /// Raises DoneLoading on both outcomes unless a newer load has replaced this one. A null
        /// result from the file read counts as a
        /// failure and leaves the previous bitmap and the loading icon in place.
        /// </summary>
        public virtual async Task<ImageLoadingResult> Load(string imgPath)
        {
            // Set before the await, so a later call overwrites it and the check after the read can
            // tell this load is stale.
            _imagePath = imgPath;
            var bitmapData = await BitmapData.FromFileAsync(BasePath + PrefixPath + imgPath);
            var result = new ImageLoadingResult(false);
            if (_imagePath != imgPath)
            {
                return result;
            }
            if (bitmapData == null)
            {
                result.Success = false;
                DoneLoading?.Invoke(this, result);
                return result;
            }
            // Resets any earlier fit, so Resize measures the new image at its own size.
            bitmap.ScaleX = bitmap.ScaleY = 1;
            bitmap.BitmapData = bitmapData;
            Resize();
            RemoveLoadingIcon();

            result.Success = true;
            DoneLoading?.Invoke(this, result);
            return result;
        }

        protected virtual void Resize()
        {
            // When no bounds were given, a pending width and height are used only if both are
            // nonzero. Otherwise the control's current extent is used, which includes the loaded
            // bitmap.
            if (!Bounds.IsValid)
            {
                if (alteredWidth != 0 && alteredHeight != 0)
                {
                    Bounds = new Rectangle(0, 0, alteredWidth, alteredHeight);
                }
                else
                {
                    Bounds = GetBounds(this);
                }
            }
            // Still invalid (for example when nothing has size yet), so the bitmap is left
            // unplaced.
            if (!Bounds.IsValid)
            {
                return;
            }


            if (ScaleMode == ScaleModes.NO_SCALE)
            {
                bitmap.X = Bounds.X;
                bitmap.Y = Bounds.Y;
            }
            else if (ScaleMode == ScaleModes.EXACT_FIT)
            {
                bitmap.Width = Bounds.Width;
                bitmap.Height = Bounds.Height;
                bitmap.X = Bounds.X;
                bitmap.Y = Bounds.Y;
            }
            else
            {
                float scale = 1;
                if (ScaleMode == ScaleModes.SHOW_ALL)
                {
                    // Compares aspect ratios. For a 200x100 image in 100x100 bounds, 2 > 1, so
                    // scale = 100/200 = 0.5 and the whole image fits with space above and below.
                    if (bitmap.Width / bitmap.Height > Bounds.Width / Bounds.Height)
                    {
                        scale = Bounds.Width / bitmap.Width;
                    }
                    else
                    {
                        scale = Bounds.Height / bitmap.Height;
                    }
                }
                else if (ScaleMode == ScaleModes.NO_BORDER)
                {

                    // Takes the opposite choice to SHOW_ALL. The same 200x100 image in 100x100
                    // bounds gets scale = 100/100 = 1, so it fills the height and runs past the
                    // width.
                    if (bitmap.Width / bitmap.Height > Bounds.Width / Bounds.Height)
                    {
                        scale = Bounds.Height / bitmap.Height;
                    }
                    else
                    {
                        scale = Bounds.Width / bitmap.Width;
                    }
                }
                bitmap.ScaleX = bitmap.ScaleY = scale;
                // Centers the bitmap in Bounds along both axes.
                bitmap.X = Bounds.X + ((Bounds.Width - bitmap.Width) * 0.5f);
                bitmap.Y = Bounds.Y + ((Bounds.Height - bitmap.Height) * 0.5f);
            }
            // Pending sizes are applied to the base now that content gives the control valid
            // bounds. They are then reset to zero so the getters read the base values.
            if (alteredWidth != 0)
            {
                base.Width = alteredWidth;
                alteredWidth = 0;
            }
            if (alteredHeight != 0)
            {
                base.Height = alteredHeight;
                alteredHeight = 0;
            }

            UpdateLayout();
        }
    }
}

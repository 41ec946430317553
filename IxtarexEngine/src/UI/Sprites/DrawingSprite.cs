/*
 * Provides an abstract base for sprites that rebuild their graphics from stroke and fill settings
 * whenever one of them changes. Most setters store the value and call NeedsRedraw. NeedsRedraw
 * draws at once while the sprite is on a stage; otherwise it waits for AddedToStage, and Advance
 * also performs any pending redraw. Draw clears Graphics, starts either a solid or a bitmap fill,
 * sets the line style, and lets the subclass emit geometry through DrawShape. It then refreshes
 * bounds and layout. Subclasses resize their geometry through UpdateSize, which the Width and
 * Height setters call.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;
using BitmapData = Ixtarex.Engine.UI.Flash.Display.BitmapData;

namespace Ixtarex.Engine.UI.Sprites
{
    /// <summary>
    /// Handlers receive the requested path and whether it exists. They return a replacement path,
    /// which is used only if it is non-empty and exists.
    /// </summary>
    public delegate string BeforeFileLoadDelegate(object sender, LoadingResult result);

    public abstract class DrawingSprite : BaseSprite
    {
        /// <summary>
        /// Picks the Graphics fill call that Draw issues. Bitmap assignments switch to BitmapData,
        /// and color changes switch back only when no bitmap path is set.
        /// </summary>
        private enum FillType
        {
            SolidColor,
            BitmapData
        }

        #region Keep in Sync Properties

        [Category("Configuration - Stroke")]
        public Color32 LineColor
        {
            get { return lineColor; }
            set
            {
                lineColor = value;
                NeedsRedraw();
            }
        }

        /// <summary>
        /// The setter stores the color without scheduling a redraw, so the change shows up at the
        /// next Draw.
        /// </summary>
        [Category("Configuration - Stroke")]
        [Browsable(false)]
        public uint LineColorARGB
        {
            get { return lineColor.ToARGB(); }
            set { lineColor = Color32.FromARGB(value); }
        }

        [Category("Configuration - Fill")]
        public Color32 FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;

                // While a bitmap with a non-empty Path is assigned, a color change keeps the
                // bitmap fill and only updates the stored color.
                if (FillBitmapFile == "")
                {
                    fillType = FillType.SolidColor;
                }
                NeedsRedraw();
            }
        }

        [Category("Configuration - Fill")]
        [Browsable(false)]
        public uint FillColorARGB
        {
            get { return fillColor.ToARGB(); }
            // Goes through FillColor so that its fill-type and redraw rules apply.
            set { FillColor = Color32.FromARGB(value); }
        }

        [Category("Configuration - Stroke")]
        public float LineThickness
        {
            get { return lineThickness; }
            set
            {
                lineThickness = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Stroke")]
        public bool EnableAntiAliasing
        {
            get { return Graphics.EnableAntiAliasing; }
            set
            {
                Graphics.EnableAntiAliasing = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Fill")]
        public BitmapData FillBitmapData
        {
            get { return fillBitmapData; }
            set
            {
                fillBitmapData = value;
                fillType = FillType.BitmapData;
                NeedsRedraw();
            }
        }

        [Browsable(false)]
        public event BeforeFileLoadDelegate BeforeFileLoad;

        [Category("Configuration - Fill")]
        [FileName("FilePath", "*.png;*.tga")]
        public string FillBitmapFile
        {
            // Returns an empty string when there is no bitmap or the bitmap has no path, which
            // matches the empty-string check in the setter.
            get { return fillBitmapData?.Path ?? ""; }
            set
            {
                // An empty path selects solid fill. Any other path loads through
                // GetBitmapDataFromFile and the FillBitmapData setter, which triggers a redraw.
                if (value == "")
                {
                    fillType = FillType.SolidColor;
                }
                else
                {
                    FillBitmapData = GetBitmapDataFromFile(value);
                }
            }
        }

        [Category("Configuration - Fill")]
        public Matrix FillMatrix2D
        {
            get { return fillMatrix2D; }
            set
            {
                fillMatrix2D = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Fill")]
        public bool RepeatFill
        {
            get { return repeatFill; }
            set
            {
                repeatFill = value;
                NeedsRedraw();
            }
        }

        [Browsable(false)]
        public override float Width
        {
            get { return base.Width; }
            set
            {
                // The subclass geometry is resized to the new width and the current Height, then
                // redrawn, before the base size is stored.
                UpdateSize(value, Height);
                Draw();
                base.Width = value;
                base.Height = Height;
            }
        }

        [Browsable(false)]
        public override float Height
        {
            get { return base.Height; }
            set
            {
                UpdateSize(Width, value);
                Draw();
                base.Height = value;
                base.Width = Width;
            }
        }

        #endregion

        private FillType fillType;
        private Color32 lineColor;
        private Color32 fillColor;
        private float lineThickness;

        private BitmapData fillBitmapData;
        private Matrix fillMatrix2D;
        private bool repeatFill;

        /// <summary>
        /// Set by NeedsRedraw and cleared by Advance after it draws. OnAddedToStage reads it to
        /// decide whether to draw.
        /// </summary>
        private bool needsRedraw;

        protected DrawingSprite(Color32 lineColor, Color32 fillColor, float lineThickness = 1.0f)
        {
            fillType = FillType.SolidColor;
            this.lineColor = lineColor;
            this.fillColor = fillColor;
            this.lineThickness = lineThickness;
        }

        protected DrawingSprite(Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill,
            float lineThickness = 1.0f)
        {
            fillType = FillType.BitmapData;
            this.lineColor = lineColor;
            this.fillBitmapData = fillBitmapData;
            this.fillMatrix2D = fillMatrix2D;
            this.repeatFill = repeatFill;
            this.lineThickness = lineThickness;
        }

        /// <summary>
        /// Per-frame hook that runs the base advance first, then performs any pending redraw and
        /// clears the flag.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            if (needsRedraw)
            {
                Draw();
                needsRedraw = false;
            }
        }

        /// <summary>
        /// Subclasses emit their shape here. Draw calls it after the fill and line style are set,
        /// so the shape picks them up.
        /// </summary>
        protected virtual void DrawShape()
        {
        }

        /// <summary>
        /// Subclasses resize their stored geometry here. The Width and Height setters call it just
        /// before Draw.
        /// </summary>
        protected virtual void UpdateSize(float width, float height)
        {
        }

        /// <summary>
        /// Removing the handler before adding it means repeated calls while off stage leave only
        /// one subscription.
        /// </summary>
        protected void NeedsRedraw()
        {
            needsRedraw = true;
            if (Stage != null)
            {
                Draw();
            }
            else if (Stage == null)
            {
                AddedToStage -= OnAddedToStage;
                AddedToStage += OnAddedToStage;
            }
        }

        protected void Draw()
        {
            // Order matters: the fill and line style must be active before DrawShape, and bounds
            // and layout can only be refreshed once the shape exists.
            Graphics.Clear();
            switch (fillType)
            {
                case FillType.SolidColor:
                    Graphics.BeginFill(fillColor);
                    break;
                case FillType.BitmapData:
                    Graphics.BeginBitmapFill(fillBitmapData, fillMatrix2D, repeatFill);
                    break;
            }

            Graphics.LineStyle(LineColor, LineThickness);
            DrawShape();
            UpdateLocalBounds();
            TryUpdateLayout();
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // Detaches itself, so each registration from NeedsRedraw triggers at most one draw.
            AddedToStage -= OnAddedToStage;

            if (needsRedraw)
            {
                Draw();
            }
        }

        /// <summary>
        /// Without a handler, the path is loaded as given. With one, suppose "a.png" is requested
        /// and the handler returns "b.png": if "b.png" exists it is loaded, but if it is empty or
        /// missing, "a.png" is loaded instead.
        /// </summary>
        private BitmapData GetBitmapDataFromFile(string path)
        {
            var finalPath = path;

            if (BeforeFileLoad != null)
            {
                var result = new LoadingResult(GlfStream.Exists(path));
                result.Path = path;

                finalPath = BeforeFileLoad(this, result);
                
                if (!string.IsNullOrEmpty(finalPath) && GlfStream.Exists(finalPath))
                {
                    path = finalPath;
                }
            }
            
            return BitmapData.FromFile(path);
        }
    }
}

/*
 * Draws a bitmap as a resizable nine-slice panel, so its border strips keep their size while the
 * rest stretches. A BitmapDataSlicer holds the bitmap, target size and border widths, and every
 * setter changes that slicer and then asks for a redraw. A redraw runs at once while the sprite is
 * on a stage, or is deferred until it is added to one. Draw has the slicer render into Graphics
 * and then refreshes bounds and layout. A token-based accessor gives get/set access to fields and
 * properties by number, and passes unknown names and deeper levels to BaseSprite.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Drawing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixtarex.Engine.UI.Sprites
{
    public class NineSliceSprite : BaseSprite, IFastAccess
    {
        private string imagePath;

        /// <summary>
        /// The getter reports the base size, while the setter resizes the slicer. Values that round
        /// to the same whole number are ignored: with a slicer width of 100.4, setting 100.2 does
        /// nothing because both round to 100.
        /// </summary>
        [Browsable(false)]
        public override float Width
        {
            get { return base.Width; }
            set
            {
                // Math.Round uses banker's rounding here, so 100.5 and 99.5 both round to 100.
                if (System.Math.Round(slicer.Width) == System.Math.Round(value))
                {
                    return;
                }
                slicer.Width = value;
                NeedsRedraw();
            }
        }

        [Browsable(false)]
        public override float Height
        {
            get { return base.Height; }
            // Same rounding check as Width, applied to the slicer height.
            set
            {
                if (System.Math.Round(slicer.Height) == System.Math.Round(value))
                {
                    return;
                }
                slicer.Height = value;
                NeedsRedraw();
            }
        }

        [Browsable(false)]
        public BitmapData BitmapData
        {
            get { return this.slicer.BitmapData; }
            set { SetBitmapData(value); }
        }

        [Category("Configuration")]
        [FileName("ImagePath", "*.png;*.tga")]
        public string ImagePath
        {
            get { return imagePath; }
            // Stores the path, loads the image, and schedules a redraw; BeforeFileLoad may replace
            // the stored path with a different one.
            set
            {
                this.imagePath = value;
                SetImage(this.imagePath);
                NeedsRedraw();
            }
        }

        [Category("Configuration")]
        public float BorderTop
        {
            get { return this.slicer.Borders.Top; }
            set
            {
                slicer.Borders.Top = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration")]
        public float BorderRight
        {
            get { return this.slicer.Borders.Right; }
            set
            {
                slicer.Borders.Right = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration")]
        public float BorderBottom
        {
            get { return this.slicer.Borders.Bottom; }
            set
            {
                slicer.Borders.Bottom = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration")]
        public float BorderLeft
        {
            get { return this.slicer.Borders.Left; }
            set
            {
                slicer.Borders.Left = value;
                NeedsRedraw();
            }
        }


        /// <summary>
        /// Holds the bitmap, the target size and the border widths, and does the nine-slice
        /// drawing; every property of this sprite reads from it or writes to it.
        /// </summary>
        private BitmapDataSlicer slicer = new BitmapDataSlicer();
        private bool debugDraw;
        /// <summary>
        /// Set by each redraw request so a sprite that is not on a stage yet still draws once it is
        /// added.
        /// </summary>
        private bool needsRedraw;


        /// <summary>
        /// Invoked before an image is loaded; the handler may return a different path to load
        /// instead.
        /// </summary>
        public event BeforeFileLoadDelegate BeforeFileLoad;


        public NineSliceSprite()
        {
        }


        /// <summary>
        /// A width or height of 0 keeps the slicer's current value, while the borders are always
        /// replaced. Draw is called directly, so the sprite renders even before it is on a stage.
        /// </summary>
        public NineSliceSprite(string filename = "", float width = 0, float height = 0, float borderTop = 0, float borderRight = 0, float borderBottom = 0, float borderLeft = 0)
        {
            SetImage(filename);
            if (width != 0) slicer.Width = width;
            if (height != 0) slicer.Height = height;
            slicer.Borders = new Ixtarex.Engine.UI.Flash.Geom.Rectangle { Top = borderTop, Right = borderRight, Bottom = borderBottom, Left = borderLeft };
            Draw();
        }

        public void Resize(float width, float height)
        {
            // Exact float comparison, unlike the rounded check in the Width and Height setters.
            if (width == slicer.Width && height == slicer.Height)
            {
                return;
            }
            slicer.Resize(width, height);
            Draw();
        }

        private void SetImage(string filename)
        {
            this.imagePath = filename;
            // An empty path clears the bitmap and redraws it empty instead of loading a file.
            if (imagePath == "")
            {
                SetBitmapData(null);
                Draw();
                return;
            }

            string toBeLoaded = this.imagePath;

            if (BeforeFileLoad != null)
            {
                // Tells the handler whether the requested file exists and what its path is.
                LoadingResult path = new LoadingResult(GlfStream.Exists(this.imagePath));
                path.Path = this.imagePath;
                toBeLoaded = this.BeforeFileLoad(this, path);
                // The handler's path is used only if it is non-empty and the file exists;
                // otherwise the requested path is loaded. The field is updated too, so ImagePath
                // reports the substituted path.
                if (!string.IsNullOrEmpty(toBeLoaded) && GlfStream.Exists(toBeLoaded))
                    imagePath = toBeLoaded;
            }
            SetBitmapData(BitmapData.FromFile(imagePath));
        }

        private void SetBitmapData(BitmapData bitmapData)
        {
            this.slicer.BitmapData = bitmapData;
            NeedsRedraw();
        }

        private void NeedsRedraw()
        {
            needsRedraw = true;
            if (this.Stage != null)
            {
                Draw();
            }
            else if (this.Stage == null)
            {
                // Removing the handler before adding it keeps it attached only once, even after
                // repeated redraw requests while off stage.
                AddedToStage -= OnAddedToStage;
                AddedToStage += OnAddedToStage;
            }
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // Detaches itself, so a deferred redraw runs once per off-stage request.
            AddedToStage -= OnAddedToStage;
            if (needsRedraw)
            {
                Draw();
            }
        }


        private void Draw()
        {
            // In debug mode a translucent cyan line style is set before the slicer draws into
            // Graphics.
            if (debugDraw)
            {
                Graphics.LineStyle(new Color32(Color32.Cyan, 64), 0.5f);
            }
            slicer.Update(Graphics);

            if (debugDraw)
            {
                // Overlays the slicer's center rectangle in translucent red to show the stretched
                // region.
                Graphics.BeginFill(new Color32(Color32.Red, 64));
                Graphics.LineStyle(Color32.Red, 0.5f);
                Graphics.DrawRect(slicer.GetCenterRectangle());
                Graphics.EndFill();
            }

            // The bounds are refreshed after drawing so that the layout update sees the new size.
            UpdateLocalBounds();
            TryUpdateLayout();
        }

        #region “dump Aspects”
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level addresses a base-class member, so the call moves one level down.
            if (level != 0)
            {
                base.SetFastValue(token, level - 1, value);
                return;
            }

            // XOR with -1 is applied to both the token and each case label, so case -1 ^ N matches
            // token N exactly. Tokens 1 to 5 write fields directly without a redraw, and tokens 6
            // to 13 go through the property setters, which do redraw.
            switch (-1 ^ token)
            {
                case -1 ^ 1:
                    this.imagePath = (string)value;
                    break;
                case -1 ^ 2:
                    this.slicer = (BitmapDataSlicer)value;
                    break;
                case -1 ^ 3:
                    this.debugDraw = (bool)value;
                    break;
                case -1 ^ 4:
                    this.needsRedraw = (bool)value;
                    break;
                case -1 ^ 5:
                    this.BeforeFileLoad = (BeforeFileLoadDelegate)value;
                    break;
                case -1 ^ 6:
                    this.Width = (float)value;
                    break;
                case -1 ^ 7:
                    this.Height = (float)value;
                    break;
                case -1 ^ 8:
                    this.BitmapData = (Ixtarex.Engine.UI.Flash.Display.BitmapData)value;
                    break;
                case -1 ^ 9:
                    this.ImagePath = (string)value;
                    break;
                case -1 ^ 10:
                    this.BorderTop = (float)value;
                    break;
                case -1 ^ 11:
                    this.BorderRight = (float)value;
                    break;
                case -1 ^ 12:
                    this.BorderBottom = (float)value;
                    break;
                case -1 ^ 13:
                    this.BorderLeft = (float)value;
                    break;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValue(token, level - 1);
            }
            switch (-1 ^ token)
            {
                case -1 ^ 1:
                    return this.imagePath;
                case -1 ^ 2:
                    return this.slicer;
                case -1 ^ 3:
                    return this.debugDraw;
                case -1 ^ 4:
                    return this.needsRedraw;
                case -1 ^ 5:
                    return this.BeforeFileLoad;
                case -1 ^ 6:
                    return this.Width;
                case -1 ^ 7:
                    return this.Height;
                case -1 ^ 8:
                    return this.BitmapData;
                case -1 ^ 9:
                    return this.ImagePath;
                case -1 ^ 10:
                    return this.BorderTop;
                case -1 ^ 11:
                    return this.BorderRight;
                case -1 ^ 12:
                    return this.BorderBottom;
                case -1 ^ 13:
                    return this.BorderLeft;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized locks on the type, so concurrent first calls build the map only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int __Accessor(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap is null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(13)
                {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "imagePath")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "slicer")] = 2, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "debugDraw")] = 3, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "needsRedraw")] = 4, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "BeforeFileLoad")] = 5, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "Width")] = 6, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "Height")] = 7, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "BitmapData")] = 8, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "ImagePath")] = 9, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "BorderTop")] = 10, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "BorderRight")] = 11, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "BorderBottom")] = 12, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.NineSliceSprite", "BorderLeft")] = 13};
            // A name missing from this class is resolved by BaseSprite with the level raised by
            // one. A local match keeps its level in bits 24 and up, so at level 0 the token is
            // just its number.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out var token))
            {
                token = BaseSprite.__Accessor(fastTokenKey, level + 1);
            }
            else
            {
                token |= level << 24;
            }
            return token;
        }
        #endregion
    }

}

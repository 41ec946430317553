/*
 * Draws a bitmap stretched to any target size as nine patches: corners keep their pixel size, edge
 * strips stretch along one axis and the middle stretches along both. The image comes from a file
 * path, from rasterizing an instance of a display type, or from a given BitmapData. The
 * stretchable middle comes from an explicit rectangle, a centered square size, or four border
 * thicknesses, and the mode field records which one GetCenterRect honours. Constructors and public
 * setters end in Draw, which clears Graphics and rebuilds the fills from the fields; IFastAccess
 * exposes those fields through numeric tokens resolved by GetFastToken.
 */
namespace Ixtarex.Engine.UI.Controls.Drawing
{
    using Ixtarex.Aspects;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Util;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A Control whose visible content is only the Graphics fills made by Draw; there is no cached
    /// output, so every change to size, image or slicing redraws from scratch.
    /// </summary>
    [Obsolete("Use  Ixtarex.Engine.UI.Sprites.NineSlice instead")]
    public class NineSlice : Control, IFastAccess
    {
        /// <summary>
        /// Picks how GetCenterRect derives centerRect; it is set by whichever of CenterRect,
        /// CenterSize or a Border setter ran last, so the last one written wins.
        /// </summary>
        private RectangleSizeMode rectangleSizeMode;

        /// <summary>
        /// Pixel size of the last image that loaded; Draw uses it both as the source size and as
        /// the fallback target size.
        /// </summary>
        private float bitmapWidth;

        private float bitmapHeight;

        /// <summary>
        /// Source bitmap for every fill; when null, Draw clears Graphics and returns without
        /// drawing.
        /// </summary>
        private BitmapData bmd;

        /// <summary>
        /// Target size; Draw replaces a zero or negative value with the bitmap size and writes that
        /// back into the field.
        /// </summary>
        private float resizedWidth;

        private float resizedHeight;

        private string imagePath;

        /// <summary>
        /// Stretchable region in source bitmap coordinates, not target coordinates; GetCenterRect
        /// overwrites it in CenterSize and BordersThickness modes.
        /// </summary>
        private Rectangle centerRect;

        private float centerSize;

        private float borderTop;

        private float borderRight;

        private float borderBottom;

        private float borderLeft;

        /// <summary>
        /// In the shown code this is set only through fast token 14; when true Draw outlines each
        /// patch in cyan and overlays the source center rect in red.
        /// </summary>
        private bool debugDraw;

        /// <summary>
        /// Maps field and property keys to this class's token numbers; built lazily on the first
        /// GetFastToken call.
        /// </summary>
        private static Dictionary<FastTokenKey, int> FastAccessMap;

        /// <summary>
        /// Same effect as the Width setter: stores the target width and redraws.
        /// </summary>
        [Obsolete("This property is obsolete. Use Width instead.")]
        public float ResizedWidth
        {
            get
            {
                return this.resizedWidth;
            }

            set
            {
                this.resizedWidth = value;
                this.Draw();
            }
        }

        /// <summary>
        /// Same effect as the Height setter: stores the target height and redraws.
        /// </summary>
        [Obsolete("This property is obsolete. Use Height instead.")]
        public float ResizedHeight
        {
            get
            {
                return this.resizedHeight;
            }

            set
            {
                this.resizedHeight = value;
                this.Draw();
            }
        }

        /// <summary>
        /// The setter records the value as the target width for Draw and redraws rather than
        /// passing it to the base; the getter reads the base value.
        /// </summary>
        public override float Width
        {
            get
            {
                return base.Width;
            }

            set
            {
                this.resizedWidth = value;
                this.Draw();
            }
        }

        /// <summary>
        /// The setter records the value as the target height for Draw and redraws; the getter reads
        /// the base value.
        /// </summary>
        public override float Height
        {
            get
            {
                return base.Height;
            }

            set
            {
                this.resizedHeight = value;
                this.Draw();
            }
        }

        [Category("Configuration")]

        [FileName("ImagePath", "*.png;*.tga")]
        public string ImagePath
        {
            get
            {
                return this.imagePath;
            }

            set
            {
                // SetImage refreshes bitmapWidth/Height before Draw reads them; an empty path sets
                // the bitmap to null, so the redraw clears the control.
                this.imagePath = value;
                this.SetImage(this.imagePath);
                this.Draw();
            }
        }

        public Rectangle CenterRect
        {
            get
            {
                return this.centerRect;
            }

            set
            {
                this.centerRect = value;
                // Reloading from the path refreshes the cached bitmap size; images taken from a
                // type or a BitmapData leave imagePath empty or null, so no reload happens for
                // them.
                if (!string.IsNullOrEmpty(this.imagePath))
                {
                    this.SetImage(this.imagePath);
                }
                // In CenterRect mode GetCenterRect returns the rectangle as given, with no
                // clamping to the bitmap bounds.
                this.rectangleSizeMode = RectangleSizeMode.CenterRect;
                this.Draw();
            }
        }

        public float CenterSize
        {
            get
            {
                return this.centerSize;
            }

            set
            {
                this.centerSize = value;
                // In CenterSize mode the center becomes a square of this side, centered in the
                // bitmap on each redraw.
                this.rectangleSizeMode = RectangleSizeMode.CenterSize;
                this.Draw();
            }
        }

        [Category("Configuration")]
        public float BorderTop
        {
            get
            {
                return this.borderTop;
            }

            set
            {
                this.borderTop = value;
                // Switching to BordersThickness mode makes all four border fields apply, so the
                // three not set here take whatever values they hold, zero if never set.
                this.rectangleSizeMode = RectangleSizeMode.BordersThickness;
                this.Draw();
            }
        }

        [Category("Configuration")]
        public float BorderRight
        {
            get
            {
                return this.borderRight;
            }

            set
            {
                this.borderRight = value;
                this.rectangleSizeMode = RectangleSizeMode.BordersThickness;
                this.Draw();
            }
        }

        [Category("Configuration")]
        public float BorderBottom
        {
            get
            {
                return this.borderBottom;
            }

            set
            {
                this.borderBottom = value;
                this.rectangleSizeMode = RectangleSizeMode.BordersThickness;
                this.Draw();
            }
        }

        [Category("Configuration")]
        public float BorderLeft
        {
            get
            {
                return this.borderLeft;
            }

            set
            {
                this.borderLeft = value;
                this.rectangleSizeMode = RectangleSizeMode.BordersThickness;
                this.Draw();
            }
        }

        /// <summary>
        /// Leaves mode None and no bitmap; nothing is drawn until a setter supplies an image.
        /// </summary>
        public NineSlice()
        {
        }

        /// <summary>
        /// Uses a 2-pixel centered square as the stretchable middle.
        /// </summary>
        public NineSlice(string filename, float width, float height)
            : this(filename, width, height, 2f)
        {
        }

        public NineSlice(string filename, float width, float height, float centerSize)
        {
            this.rectangleSizeMode = RectangleSizeMode.CenterSize;
            this.resizedWidth = width;
            this.resizedHeight = height;
            this.centerSize = centerSize;
            // SetImage has to run before the centering below because it supplies
            // bitmapWidth/Height; e.g. a 30-pixel-wide bitmap with size 2 gives X = (30 - 2) * 0.5
            // = 14.
            this.SetImage(filename);
            this.centerRect = new Rectangle((this.bitmapWidth - this.centerSize) * 0.5f, (this.bitmapHeight - this.centerSize) * 0.5f, this.centerSize, this.centerSize);
            this.Draw();
        }

        public NineSlice(string filename, float width, float height, Rectangle rect)
        {
            this.rectangleSizeMode = RectangleSizeMode.CenterRect;
            this.resizedWidth = width;
            this.resizedHeight = height;
            this.centerRect = rect;
            this.SetImage(filename);
            this.Draw();
        }

        public NineSlice(string filename, float borderTop, float borderRight, float borderBottom, float borderLeft)
        {
            this.rectangleSizeMode = RectangleSizeMode.BordersThickness;
            // The image loads first so the target size can copy the bitmap's natural size, making
            // the first draw unscaled.
            this.SetImage(filename);
            this.resizedWidth = this.bitmapWidth;
            this.resizedHeight = this.bitmapHeight;
            this.borderTop = borderTop;
            this.borderRight = borderRight;
            this.borderBottom = borderBottom;
            this.borderLeft = borderLeft;
            this.Draw();
        }

        /// <summary>
        /// Same as the file overload with a 2-pixel center, but the image is rasterized from a new
        /// instance of the given type.
        /// </summary>
        public NineSlice(Type className, float width, float height)
            : this(className, width, height, 2f)
        {
        }

        public NineSlice(Type className, float width, float height, float centerSize)
        {
            this.rectangleSizeMode = RectangleSizeMode.CenterSize;
            this.resizedWidth = width;
            this.resizedHeight = height;
            this.centerSize = centerSize;
            // Loading must come before the centering, which reads the rasterized bitmap size.
            this.SetImage(className);
            this.centerRect = new Rectangle((this.bitmapWidth - this.centerSize) * 0.5f, (this.bitmapHeight - this.centerSize) * 0.5f, this.centerSize, this.centerSize);
            this.Draw();
        }

        public NineSlice(Type className, float width, float height, Rectangle rect)
        {
            this.rectangleSizeMode = RectangleSizeMode.CenterRect;
            this.resizedWidth = width;
            this.resizedHeight = height;
            this.centerRect = rect;
            this.SetImage(className);
            this.Draw();
        }

        public NineSlice(Type className, float borderTop, float borderRight, float borderBottom, float borderLeft)
        {
            this.rectangleSizeMode = RectangleSizeMode.BordersThickness;
            this.SetImage(className);
            this.resizedWidth = this.bitmapWidth;
            this.resizedHeight = this.bitmapHeight;
            this.borderTop = borderTop;
            this.borderRight = borderRight;
            this.borderBottom = borderBottom;
            this.borderLeft = borderLeft;
            this.Draw();
        }

        /// <summary>
        /// The target size is copied from the bitmap, so the first draw shows it unscaled.
        /// </summary>
        public NineSlice(BitmapData data, float centerSize)
        {
            this.rectangleSizeMode = RectangleSizeMode.CenterSize;
            this.centerSize = centerSize;
            this.SetImage(data);
            this.resizedWidth = this.bitmapWidth;
            this.resizedHeight = this.bitmapHeight;
            this.centerRect = new Rectangle((this.bitmapWidth - this.centerSize) * 0.5f, (this.bitmapHeight - this.centerSize) * 0.5f, this.centerSize, this.centerSize);
            this.Draw();
        }

        public NineSlice(BitmapData data, Rectangle rect)
        {
            this.rectangleSizeMode = RectangleSizeMode.CenterRect;
            this.centerRect = rect;
            this.SetImage(data);
            this.resizedWidth = this.bitmapWidth;
            this.resizedHeight = this.bitmapHeight;
            this.Draw();
        }

        /// <summary>
        /// Sets both target dimensions with one redraw instead of two.
        /// </summary>
        public void Resize(float width, float height)
        {
            this.resizedWidth = width;
            this.resizedHeight = height;
            this.Draw();
        }

        /// <summary>
        /// Returns centerRect after recomputing it for CenterSize or BordersThickness; CenterRect
        /// and None return it unchanged. The result is written into the field, so the CenterRect
        /// getter afterwards returns the derived rectangle.
        /// </summary>
        private Rectangle GetCenterRect()
        {
            switch (this.rectangleSizeMode)
            {
                case RectangleSizeMode.CenterSize:
                    this.centerRect.Width = this.centerRect.Height = this.centerSize;
                    this.centerRect.X = (this.bitmapWidth - this.centerSize) * 0.5f;
                    this.centerRect.Y = (this.bitmapHeight - this.centerSize) * 0.5f;
                    break;

                case RectangleSizeMode.BordersThickness:
                    this.centerRect.X = this.BorderLeft;
                    this.centerRect.Y = this.BorderTop;
                    // Example: a 30-pixel bitmap with left and right borders of 8 gives X = 8 and
                    // Width = 30 - 16 = 14.
                    this.centerRect.Width = this.bitmapWidth - (this.BorderLeft + this.BorderRight);
                    this.centerRect.Height = this.bitmapHeight - (this.BorderTop + this.BorderBottom);
                    break;
            }

            return this.centerRect;
        }

        /// <summary>
        /// An empty path clears the bitmap and redraws; otherwise the file is loaded, and a null
        /// load result sets the bitmap to null while the cached sizes keep their previous values.
        /// </summary>
        private void SetImage(string filename)
        {
            this.imagePath = filename;
            if (this.imagePath == string.Empty)
            {
                this.bmd = null;
                this.Draw();
            }
            else
            {
                this.bmd = BitmapData.FromFile(filename);
                if (this.bmd != null)
                {
                    this.bitmapWidth = this.bmd.Width;
                    this.bitmapHeight = this.bmd.Height;
                }
            }
        }

        private void SetImage(Type className)
        {
            this.imagePath = string.Empty;
            // The type is instantiated and drawn into a new bitmap at its reported size truncated
            // to whole pixels; imagePath is emptied so the CenterRect setter won't try to reload
            // from a file.
            DisplayObject disp = (DisplayObject)SuperActivator.CreateInstance(className);
            this.bmd = new BitmapData((int)disp.Width, (int)disp.Height, true);
            this.bmd.Draw(disp);
            this.bitmapWidth = this.bmd.Width;
            this.bitmapHeight = this.bmd.Height;
        }

        private void SetImage(BitmapData data)
        {
            // A null argument keeps the previous bitmap and sizes.
            if (data != null)
            {
                this.bmd = data;
                this.bitmapWidth = this.bmd.Width;
                this.bitmapHeight = this.bmd.Height;
            }
        }

        /// <summary>
        /// Splits the target into three columns (left border, stretched middle, right border) and
        /// three rows the same way, and fills each of the nine cells with the bitmap under a matrix
        /// that maps the matching source region onto it.
        /// </summary>
        private void Draw()
        {
            this.Graphics.Clear();
            if (this.bmd == null)
            {
                return;
            }

            Rectangle backCenterRect = this.GetCenterRect();
            // Example used below: 30x30 bitmap, center rect (10,10,10,10), target 100x60.
            float width = this.resizedWidth <= 0f ? this.resizedWidth = this.bitmapWidth : this.resizedWidth;
            float height = this.resizedHeight <= 0f ? this.resizedHeight = this.bitmapHeight : this.resizedHeight;

            // Shift that lines the bitmap's right edge up with the target's right edge; 100 - 30 =
            // 70 in the example.
            float bitmapScaleWidth = width - this.bitmapWidth;
            float bitmapScaleHeight = height - this.bitmapHeight;

            float patchX = 0.0f;
            float patchY = 0.0f;

            // Both branches reduce to the smaller of half the target width and the center rect's
            // left edge, so the left column can't take more than half the target; 10 in the
            // example.
            float patchBorderPositionX = width * 0.5f < backCenterRect.Left ? backCenterRect.Left - (backCenterRect.Left - (width * 0.5f)) : backCenterRect.Left;

            float patchBorderPositionY = height * 0.5f < backCenterRect.Top ? backCenterRect.Top - (backCenterRect.Top - (height * 0.5f)) : backCenterRect.Top;

            // Total width of both fixed borders, capped at the target width so the middle never
            // gets negative room; 30 - 10 = 20 in the example.
            float sizeX = this.bitmapWidth - backCenterRect.Width;
            float sizeY = this.bitmapHeight - backCenterRect.Height;

            sizeX = sizeX > width ? width : sizeX;
            sizeY = sizeY > height ? height : sizeY;

            // Middle column width, 100 - 20 = 80 in the example; it is zero when the target is no
            // wider than the borders.
            float centerScaleWidth = System.Math.Max(0, width - sizeX);
            float centerScaleHeight = System.Math.Max(0, height - sizeY);
            // Stretch factor from source middle to target middle, 80 / 10 = 8 in the example; a
            // zero factor is replaced by 1 so the fill matrix stays invertible-looking and
            // non-degenerate.
            float scaleBorderCenterX = centerScaleWidth / backCenterRect.Width == 0 ? 1 : centerScaleWidth / backCenterRect.Width;
            float scaleBorderCenterY = centerScaleHeight / backCenterRect.Height == 0 ? 1 : centerScaleHeight / backCenterRect.Height;

            // Offset p * (1 - s) keeps source column p at target column p after scaling by s: 10 *
            // (1 - 8) = -70, so source column 10 lands at 80 - 70 = 10 and column 20 at 160 - 70 =
            // 90.
            float patchScaleBorderCenterX = (patchBorderPositionX * scaleBorderCenterX * -1) + patchBorderPositionX;
            float patchScaleBorderCenterY = (patchBorderPositionY * scaleBorderCenterY * -1) + patchBorderPositionY;

            // Right column starts where the middle ends (10 + 80 = 90) and fills the rest (100 -
            // 90 = 10); the bottom row is found the same way.
            float patchRightCenterPositionX = patchBorderPositionX + centerScaleWidth;
            float patchRightCenterScaleX = width - patchRightCenterPositionX;

            float patchBottomCenterPositionY = patchBorderPositionY + centerScaleHeight;
            float patchBottomCenterScaleY = height - patchBottomCenterPositionY;

            // The line style set here outlines every patch drawn below.
            if (this.debugDraw)
            {
                this.Graphics.LineStyle(new Color32(Color32.Cyan, 64), 0.5f);
            }

            // Top-left corner: no matrix, so the bitmap sits at its natural position and the
            // corner shows its source pixels unscaled.
            this.Graphics.BeginBitmapFill(this.bmd);
            this.Graphics.DrawRect(new Rectangle(
                patchX,
                patchY,
                patchBorderPositionX,
                patchBorderPositionY));

            // Top edge: stretched horizontally only, using the scale and offset that pin the
            // middle's left edge.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.ScaleMatrix(new Vector3(scaleBorderCenterX, 1f, 1f)) * Matrix.TranslationMatrix(new Vector3(patchScaleBorderCenterX, 0f, 0f)));
            this.Graphics.DrawRect(
                            patchBorderPositionX,
                            patchY,
                            centerScaleWidth,
                            patchBorderPositionY);

            // Top-right corner: shifted by the width difference only, so source column 20 lands at
            // 20 + 70 = 90 in the example.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.TranslationMatrix(new Vector3(bitmapScaleWidth, 0f, 0f)));
            this.Graphics.DrawRect(
                            patchRightCenterPositionX,
                            patchY,
                            patchRightCenterScaleX,
                            patchBorderPositionY);

            // Left edge: stretched vertically only, with the vertical offset that pins the
            // middle's top edge.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.ScaleMatrix(new Vector3(1f, scaleBorderCenterY, 1f)) * Matrix.TranslationMatrix(new Vector3(patchX, patchScaleBorderCenterY, 0f)));
            this.Graphics.DrawRect(
                            patchX,
                            patchBorderPositionY,
                            patchBorderPositionX,
                            centerScaleHeight);

            // Middle: stretched on both axes with both pinning offsets.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.ScaleMatrix(new Vector3(scaleBorderCenterX, scaleBorderCenterY, 1f)) * Matrix.TranslationMatrix(new Vector3(patchScaleBorderCenterX, patchScaleBorderCenterY, 0f)));
            this.Graphics.DrawRect(
                            patchBorderPositionX,
                            patchBorderPositionY,
                            centerScaleWidth,
                            centerScaleHeight);

            // Right edge: shifted right like the top-right corner and stretched vertically.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.ScaleMatrix(new Vector3(1f, scaleBorderCenterY, 1f)) * Matrix.TranslationMatrix(new Vector3(bitmapScaleWidth, patchScaleBorderCenterY, 0f)));
            this.Graphics.DrawRect(
                            patchRightCenterPositionX,
                            patchBorderPositionY,
                            patchRightCenterScaleX,
                            centerScaleHeight);

            // Bottom-left corner: shifted down by the height difference, 60 - 30 = 30 in the
            // example.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.TranslationMatrix(new Vector3(0f, bitmapScaleHeight, 0f)));
            this.Graphics.DrawRect(
                            patchX,
                            patchBottomCenterPositionY,
                            patchBorderPositionX,
                            patchBottomCenterScaleY);

            // Bottom edge: stretched horizontally and shifted down like the bottom corners.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.ScaleMatrix(new Vector3(scaleBorderCenterX, 1f, 1f)) * Matrix.TranslationMatrix(new Vector3(patchScaleBorderCenterX, bitmapScaleHeight, 0f)));
            this.Graphics.DrawRect(
                            patchBorderPositionX,
                            patchBottomCenterPositionY,
                            centerScaleWidth,
                            patchBottomCenterScaleY);

            // Bottom-right corner: shifted on both axes so the bitmap's bottom-right corner meets
            // the target's.
            this.Graphics.BeginBitmapFill(this.bmd, Matrix.TranslationMatrix(new Vector3(bitmapScaleWidth, bitmapScaleHeight, 0f)));
            this.Graphics.DrawRect(
                            patchRightCenterPositionX,
                            patchBottomCenterPositionY,
                            patchRightCenterScaleX,
                            patchBottomCenterScaleY);

            this.Graphics.EndFill();

            if (this.debugDraw)
            {
                // The overlay uses the center rect in source bitmap coordinates, so it marks the
                // unscaled region, not the stretched middle.
                this.Graphics.BeginFill(new Color32(Color32.Red, 64));
                this.Graphics.LineStyle(Color32.Red, 0.5f);
                this.Graphics.DrawRect(backCenterRect);
                this.Graphics.EndFill();
            }
        }

        /// <summary>
        /// None is the state after the parameterless constructor; GetCenterRect treats it like
        /// CenterRect and leaves the rectangle as it is.
        /// </summary>
        private enum RectangleSizeMode
        {
            None,
            CenterRect,
            CenterSize,
            BordersThickness
        }

        /// <summary>
        /// Level counts steps up the class chain, so a nonzero level is passed to the base with one
        /// step removed. Tokens 1 to 14 write fields directly with no redraw and no mode change;
        /// tokens 15 to 25 go through the properties, which redraw and switch modes.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValue(token, level - 1, value);
                return;
            }

            switch (token)
            {
                // Each cast unboxes, so the value must be boxed as exactly that type; a boxed
                // double for a float field throws InvalidCastException.
                case 1:
                    this.rectangleSizeMode = (RectangleSizeMode)value;
                    break;

                case 2:
                    this.bitmapWidth = (float)value;
                    break;

                case 3:
                    this.bitmapHeight = (float)value;
                    break;

                case 4:
                    this.bmd = (BitmapData)value;
                    break;

                case 5:
                    this.resizedWidth = (float)value;
                    break;

                case 6:
                    this.resizedHeight = (float)value;
                    break;

                case 7:
                    this.imagePath = (string)value;
                    break;

                case 8:
                    this.centerRect = (Rectangle)value;
                    break;

                case 9:
                    this.centerSize = (float)value;
                    break;

                case 10:
                    this.borderTop = (float)value;
                    break;

                case 11:
                    this.borderRight = (float)value;
                    break;

                case 12:
                    this.borderBottom = (float)value;
                    break;

                case 13:
                    this.borderLeft = (float)value;
                    break;

                case 14:
                    this.debugDraw = (bool)value;
                    break;

                case 15:
                    this.ResizedWidth = (float)value;
                    break;

                case 16:
                    this.ResizedHeight = (float)value;
                    break;

                case 17:
                    this.Width = (float)value;
                    break;

                case 18:
                    this.Height = (float)value;
                    break;

                case 19:
                    this.ImagePath = (string)value;
                    break;

                case 20:
                    this.CenterRect = (Rectangle)value;
                    break;

                case 21:
                    this.CenterSize = (float)value;
                    break;

                case 22:
                    this.BorderTop = (float)value;
                    break;

                case 23:
                    this.BorderRight = (float)value;
                    break;

                case 24:
                    this.BorderBottom = (float)value;
                    break;

                case 25:
                    this.BorderLeft = (float)value;
                    break;

                // Tokens not in this class's table throw instead of falling through to the base.
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue: a nonzero level reads from the base, 1 to 14 return raw fields, 15
        /// to 25 return property values.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValue(token, level - 1);
            }

            switch (token)
            {
                case 1:
                    return this.rectangleSizeMode;

                case 2:
                    return this.bitmapWidth;

                case 3:
                    return this.bitmapHeight;

                case 4:
                    return this.bmd;

                case 5:
                    return this.resizedWidth;

                case 6:
                    return this.resizedHeight;

                case 7:
                    return this.imagePath;

                case 8:
                    return this.centerRect;

                case 9:
                    return this.centerSize;

                case 10:
                    return this.borderTop;

                case 11:
                    return this.borderRight;

                case 12:
                    return this.borderBottom;

                case 13:
                    return this.borderLeft;

                case 14:
                    return this.debugDraw;

                case 15:
                    return this.ResizedWidth;

                case 16:
                    return this.ResizedHeight;

                case 17:
                    // Width and Height return the base values, which can differ from the target
                    // size held in resizedWidth/resizedHeight.
                    return this.Width;

                case 18:
                    return this.Height;

                case 19:
                    return this.ImagePath;

                case 20:
                    return this.CenterRect;

                case 21:
                    return this.CenterSize;

                case 22:
                    return this.BorderTop;

                case 23:
                    return this.BorderRight;

                case 24:
                    return this.BorderBottom;

                case 25:
                    return this.BorderLeft;

                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls build the
        /// map only once; new hides Control's version of this lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (FastAccessMap == null)
            {
                // Capacity matches the 25 entries, and each number matches a case label in
                // GetFastValue and SetFastValue, so the three have to be changed together.
                FastAccessMap = new Dictionary<FastTokenKey, int>(25)
                {
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"rectangleSizeMode" )] = 1,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"bitmapWidth" )] = 2,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"bitmapHeight" )] = 3,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"bmd" )] = 4,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"resizedWidth" )] = 5,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"resizedHeight" )] = 6,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"imagePath" )] = 7,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"centerRect" )] = 8,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"centerSize" )] = 9,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"borderTop" )] = 10,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"borderRight" )] = 11,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"borderBottom" )] = 12,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"borderLeft" )] = 13,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"debugDraw" )] = 14,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"ResizedWidth" )] = 15,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"ResizedHeight" )] = 16,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"Width" )] = 17,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"Height" )] = 18,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"ImagePath" )] = 19,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"CenterRect" )] = 20,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"CenterSize" )] = 21,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"BorderTop" )] = 22,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"BorderRight" )] = 23,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"BorderBottom" )] = 24,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", @"BorderLeft" )] = 25
                };
            }

            // Keys this class doesn't own are resolved by Control one level further up, so the
            // token returned already carries the base's level.
            if (!FastAccessMap.TryGetValue(fastTokenKey, out int token))
            {
                token = Control.GetFastToken(fastTokenKey, level + 1);
            }
            else
            {
                // The level goes into bits 24 and up beside the token number; e.g. level 2 with
                // token 8 gives 0x02000008.
                token |= (level << 24);
            }

            return token;
        }
    }
}

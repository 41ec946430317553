/*
 * Tweens a DisplayObject's ColorTransform under the plugin name "ColorTransform". SetFromTo turns
 * each values object into a ColorTransform through GetColorTransform, which reads named members
 * (Brightness, Exposure, Color32, Color, Tint, TintAmount) with NorvavanReflection. SetValue then
 * interpolates every channel's X and Y between the two results. The extension methods at the end
 * build the tint transforms used for Color32, Color and Tint.
 */
using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    public class ColorTransformPlugin : TweenPlugin
    {
        #region Types

        /// <summary>
        /// Member names looked up on the values object; ToString of each entry gives the exact name
        /// searched for.
        /// </summary>
        public enum Properties {
            Color32,
            Color,
            Tint,
            TintAmount,
            Brightness,
            Exposure
        }

        #endregion

        #region Constructor
        public ColorTransformPlugin() : base()
        {
            this.propertyName = "ColorTransform";
        }
        #endregion

        #region Static members
        public static void Activate()
        {

            TweenPlugin.Activate(typeof(ColorTransformPlugin));
        }
        #endregion

        #region Private members

        /// <summary>
        /// Starts from the identity and lets the first matching group win: Brightness, else
        /// Exposure, else a colour with an optional TintAmount. A values object with none of them
        /// yields the identity, and the alpha channel is never changed here.
        /// </summary>
        private ColorTransform GetColorTransform(object value) {
            ColorTransform transform = ColorTransform.Identity;

            if (NorvavanReflection.HasOwnProperty(value, Properties.Brightness.ToString())) {

                float brightness = (float)NorvavanReflection.Get(value, Properties.Brightness.ToString());

                // Brightness at or below 1 scales the colour channels with no offset, so 0.5 gives
                // X 0.5 and Y 0. Above 1, X stays at 1 and an offset is added, so 1.5 gives Y =
                // (1.5 - 1) * 255 = 127.5.
                if (brightness <= 1) {
                    transform.red.Y = transform.green.Y = transform.blue.Y = 0f;
                    transform.red.X = transform.green.X = transform.blue.X = brightness;
                } else {
                    float offset = (brightness - 1f) * 255f;
                    transform.red.Y = transform.green.Y = transform.blue.Y = offset;
                    transform.red.X = transform.green.X = transform.blue.X = 1f;
                }
            } else if (NorvavanReflection.HasOwnProperty(value, Properties.Exposure.ToString())) {
                float exposure = (float)NorvavanReflection.Get(value, Properties.Exposure.ToString());
                // Exposure 1.2 gives an offset of 51 and 0.8 gives -51, with X left at 1 in both
                // cases.
                transform.red.Y = transform.green.Y = transform.blue.Y = 255f * (exposure - 1f);
                transform.red.X = transform.green.X = transform.blue.X = 1f;
            } else {

                // Color32 takes precedence over Color, and Color over Tint; Color and Tint go
                // through the same conversion.
                if (NorvavanReflection.HasOwnProperty(value, Properties.Color32.ToString())) {
                    transform = transform.SetColor32((Color32)NorvavanReflection.Get(value, Properties.Color32.ToString()));
                } else if (NorvavanReflection.HasOwnProperty(value, Properties.Color.ToString())) {
                    transform = transform.SetColor((uint)NorvavanReflection.Get(value, Properties.Color.ToString()));
                } else if (NorvavanReflection.HasOwnProperty(value, Properties.Tint.ToString())) {
                    transform = transform.SetColor((uint)NorvavanReflection.Get(value, Properties.Tint.ToString()));
                }

                // TintAmount scales the offsets the colour produced and sets X to 1 - amount. With
                // Tint red 255 (X 0, Y 255) and amount 0.3, red becomes Y 76.5 and X 0.7.
                if (NorvavanReflection.HasOwnProperty(value, Properties.TintAmount.ToString())) {
                    float tintAmount = (float)NorvavanReflection.Get(value, Properties.TintAmount.ToString());
                    transform.red.Y *= tintAmount;
                    transform.green.Y *= tintAmount;
                    transform.blue.Y *= tintAmount;
                    transform.red.X = 1 - tintAmount;
                    transform.green.X = 1 - tintAmount;
                    transform.blue.X = 1 - tintAmount;
                }
            }

            return transform;
        }

        #endregion

        #region Public members

        /// <summary>
        /// A side left null keeps the object's current ColorTransform, so a To tween starts from
        /// whatever transform is already applied.
        /// </summary>
        public override void SetFromTo(object target, Tween tween, object specifiedFrom, object specifiedTo, out object from, out object to)
        {
            if (!(target is DisplayObject))
            {
                throw new ArgumentException(String.Format("Expecting a DisplayObject in {0} tween plugin", propertyName));
            }

            DisplayObject dispObj = (DisplayObject)target;
            ColorTransform currTransform = dispObj.ColorTransform;

            from = currTransform;
            to = currTransform;


            if (specifiedFrom != null) {
                from = GetColorTransform(specifiedFrom);
            }

            if (specifiedTo != null) {
                to = GetColorTransform(specifiedTo);
            }
        }

        public override void SetValue(object target, Tween tween, object from, object to, double ratio, double linearRatio)
        {
            DisplayObject obj = (DisplayObject)target;
            ColorTransform currTransform = obj.ColorTransform;
            ColorTransform fromTransform = (ColorTransform)from;
            ColorTransform toTransform = (ColorTransform)to;

            // Alpha is read before the transform is written and assigned back afterwards, so each
            // step leaves the object with the Alpha it had before the ColorTransform assignment.
            float currAlpha = obj.Alpha;

            // Each channel's X and Y move linearly by the eased ratio: going from X 1 to X 0.7,
            // ratio 0.5 gives 0.85.
            currTransform.red.X = fromTransform.red.X + (toTransform.red.X - fromTransform.red.X) * (float)ratio;
            currTransform.red.Y = fromTransform.red.Y + (toTransform.red.Y - fromTransform.red.Y) * (float)ratio;

            currTransform.green.X = fromTransform.green.X + (toTransform.green.X - fromTransform.green.X) * (float)ratio;
            currTransform.green.Y = fromTransform.green.Y + (toTransform.green.Y - fromTransform.green.Y) * (float)ratio;

            currTransform.blue.X = fromTransform.blue.X + (toTransform.blue.X - fromTransform.blue.X) * (float)ratio;
            currTransform.blue.Y = fromTransform.blue.Y + (toTransform.blue.Y - fromTransform.blue.Y) * (float)ratio;

            currTransform.alpha.X = fromTransform.alpha.X + (toTransform.alpha.X - fromTransform.alpha.X) * (float)ratio;
            currTransform.alpha.Y = fromTransform.alpha.Y + (toTransform.alpha.Y - fromTransform.alpha.Y) * (float)ratio;

            obj.ColorTransform = currTransform;
            obj.Alpha = currAlpha;
        }
        #endregion
    }

    internal static class ColorTransformExtensions {
        /// <summary>
        /// The colour's A channel sets how strongly it replaces the original. A 255 gives X 0 and Y
        /// equal to the channel value, and A 0 gives X 1 and Y 0.
        /// </summary>
        public static ColorTransform SetColor32(this ColorTransform colorTransform, Color32 color32) {
            float colorVal = color32.A / 255f;
            colorTransform.red = new Vector2(1 - colorVal, color32.R * colorVal);
            colorTransform.green = new Vector2(1 - colorVal, color32.G * colorVal);
            colorTransform.blue = new Vector2(1 - colorVal, color32.B * colorVal);

            return colorTransform;
        }

        public static ColorTransform SetColor(this ColorTransform colorTransform, uint color) {
            Color32 color32 = Color32.FromARGB(color);
            // Forcing A to 255 makes Color and Tint apply at full strength, whatever alpha bits
            // the uint carries.
            color32.A = 255;

            return colorTransform.SetColor32(color32);
        }
    }
}

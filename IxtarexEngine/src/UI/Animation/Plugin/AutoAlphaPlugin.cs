/*
 * Fades a DisplayObject through the tween plugin named "AutoAlpha", interpolating Alpha linearly
 * by the eased ratio and hiding the object whenever the result reaches zero or below.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    public class AutoAlphaPlugin : TweenPlugin
    {
        #region Constructor
        public AutoAlphaPlugin() : base()
        {
            this.propertyName = "AutoAlpha";
        }
        #endregion

        #region Static members
        public static void Activate()
        {
            TweenPlugin.Activate(typeof(AutoAlphaPlugin));
        }
        #endregion

        #region Public members

        /// <summary>
        /// A side the caller left null falls back to the target's current Alpha. A given value must
        /// be a boxed float, because unboxing another numeric type throws InvalidCastException.
        /// </summary>
        public override void SetFromTo(object target, Tween tween, object specifiedFrom, object specifiedTo, out object from, out object to)
        {
            if (!(target is DisplayObject))
            {
                throw new ArgumentException(String.Format("Expecting a DisplayObject in {0} tween plugin", propertyName));
            }

            DisplayObject dispObj = (DisplayObject)target;

            from = 0f;
            to = 0f;

            if (specifiedFrom != null)
            {
                from = (float)specifiedFrom;
            }
            else
            {
                from = dispObj.Alpha;
            }

            if (specifiedTo != null)
            {
                to = (float)specifiedTo;
            }
            else
            {
                to = dispObj.Alpha;
            }
        }

        public override void SetValue(object target, Tween tween, object from, object to, double ratio, double linearRatio)
        {
            float newAlpha = (float)from + ((float)(to) - (float)from) * (float)ratio;

            DisplayObject obj = (DisplayObject)target;
            obj.Alpha = newAlpha;
            // Visibility follows the value just written. Fading from 1 to 0, ratio 0.5 gives Alpha
            // 0.5 and the object stays visible, while ratio 1 gives 0 and hides it.
            obj.Visible = newAlpha > 0;
        }

        #endregion
    }
}

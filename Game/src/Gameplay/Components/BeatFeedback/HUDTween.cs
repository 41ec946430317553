/*
 * Plays short beat-feedback tweens on a HUD display object, layered on a stored base transform.
 * The constructor snapshots position, rotation and scale. PerformFeedback resets the object to
 * that snapshot, builds tweens for one offset and registers Update with the global Ticker. On each
 * tick, Update replays every live tween alone from the base state, measures what it changed and
 * applies the combined result once. Translation and rotation offsets add up, while scale, alpha
 * and colour transform multiply. Kill detaches from the Ticker and discards the tweens and the
 * target.
 */
using System;
using System.Collections.Generic;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Game.Gameplay.Components.BeatFeedback
{
    public class HUDTween
    {
        #region Fields

        // Target
        private DisplayObject target;

        // Stored properties
        private Vector3 storedPosition;
        private Vector3 storedRotation;
        private Vector3 storedScale;

        // Tweens
        private List<Tween> tweens = new List<Tween>();

        #endregion

        #region Public methods

        public HUDTween(DisplayObject hud)
        {
            // Activated up front so the ColorTo properties used by the flash feedbacks can be
            // tweened.
            ColorTransformPlugin.Activate();

            this.target = hud;
            this.StoreProperties();
        }

        public void Kill()
        {
            Ticker.Instance.Tick -= Update;

            foreach (Tween t in this.tweens)
            {
                t.Kill();
            }

            this.tweens.Clear();

            this.target = null;
        }

        /// <summary>
        /// Call again when other code moves the HUD's resting transform; otherwise
        /// RestoreProperties snaps it back to the old snapshot.
        /// </summary>
        public void StoreProperties()
        {
            this.storedPosition = this.target.Translation;
            this.storedRotation = this.target.Rotation;
            this.storedScale = this.target.Scale;
        }

        /// <summary>
        /// Alpha and colour are not snapshotted; they are always reset to full opacity and no
        /// colour transform.
        /// </summary>
        public void RestoreProperties()
        {
            this.target.Translation = this.storedPosition;
            this.target.Rotation = this.storedRotation;
            this.target.Scale = this.storedScale;
            this.target.Alpha = 1;

            Colorize.ClearColorTransform(this.target);
        }

        public void PerformFeedback(HUDFeedbackType feedbackType, int duration, float intensity, Tween.EaseDelegate ease, int durationTo = 0, Tween.EaseDelegate easeTo = null)
        {
            // Resetting first makes the offsets below relative to the stored base, not to wherever
            // a running tween left the object.
            this.RestoreProperties();

            object toProperty = null;

            // Removing before adding keeps exactly one Update subscription however often feedback
            // is triggered.
            Ticker.Instance.Tick -= this.Update;
            Ticker.Instance.Tick += this.Update;

            switch (feedbackType)
            {
                // Translation
                case HUDFeedbackType.X:
                {
                    // Example: a stored X of 100 with intensity 10 gives a target X of 110.
                    toProperty = new
                    {
                        X = this.target.X + intensity
                    };
                }
                break;

                case HUDFeedbackType.Y:
                {
                    toProperty = new
                    {
                        Y = this.target.Y + intensity
                    };
                }
                break;

                case HUDFeedbackType.Z:
                {
                    toProperty = new
                    {
                        Z = this.target.Z + intensity
                    };
                }
                break;

                // Rotation
                case HUDFeedbackType.RotationZ:
                {
                    toProperty = new
                    {
                        RotationZ = this.target.RotationZ + intensity
                    };
                }
                break;

                // Scale
                case HUDFeedbackType.Scale:
                {
                    // Intensity is added to all three axes; for example, base scale 1 and
                    // intensity 0.2 give 1.2.
                    toProperty = new
                    {
                        ScaleX = this.target.ScaleX + intensity,
                        ScaleY = this.target.ScaleY + intensity,
                        ScaleZ = this.target.ScaleZ + intensity
                    };
                }
                break;

                // White Flash
                case HUDFeedbackType.White:
                {
                    toProperty = new
                    {
                        ColorTo = new
                        {
                            Color = 0xFFFFFFu,
                            Alpha = intensity
                        }
                    };
                }
                break;

                // Black Flash
                case HUDFeedbackType.Black:
                {
                    toProperty = new
                    {
                        ColorTo = new
                        {
                            Color = 0x000000u,
                            Alpha = intensity
                        }
                    };
                }
                break;

                // Red Flash
                case HUDFeedbackType.Red:
                {
                    toProperty = new
                    {
                        ColorTo = new
                        {
                            Color = 0xFF0000u,
                            Alpha = intensity
                        }
                    };
                }
                break;
            }

            // A feedback type with no case creates no tween, and Update then unsubscribes on its
            // next tick if no other tween is alive.
            if (toProperty == null)
                return;

            Tween tween;

            // Without durationTo, one From tween starts at the offset and eases back to the base
            // over duration. With durationTo, a hold tween eases to the offset over durationTo,
            // then a return tween, delayed by durationTo, eases back over duration. For example,
            // durationTo 100 and duration 300 reach the offset at 100 and the base at 400. easeTo
            // falls back to ease.
            if (durationTo == 0)
            {
                tween = Tween.From(this.target, duration, new TweenProperties() { Ease = ease }, toProperty);
            }
            else
            {
                // Hold On Tween
                Tween holdOnTween = Tween.To(this.target, durationTo, new TweenProperties() { Ease = easeTo ?? ease }, toProperty);
                holdOnTween.KeepAlive = true;
                holdOnTween.Stop();
                this.tweens.Add(holdOnTween);

                // Return Tween
                tween = Tween.From(this.target, duration, new TweenProperties() { Ease = ease, Delay = durationTo }, toProperty);
            }

            // Tweens are kept alive and stopped so that they advance through the tween.Update()
            // calls in Update.
            tween.KeepAlive = true;
            tween.Stop();

            this.tweens.Add(tween);

            // Applies the first frame at once instead of waiting for the next tick.
            this.Update();
        }

        #endregion

        #region Private methods

        private void Update(object sender = null, EventArgs e = null)
        {
            // With no tweens left the handler removes itself, so per-tick work ends until the next
            // PerformFeedback.
            if (this.tweens.Count <= 0)
            {
                Ticker.Instance.Tick -= this.Update;
                return;
            }

            float offset_x = 0;
            float offset_y = 0;
            float offset_z = 0;
            float offset_rotZ = 0;

            float scale = 1;
            float alpha = 1;
            ColorTransform colorTransform = ColorTransform.Identity;

            foreach (Tween tween in this.tweens)
            {
                // Tweens with a ratio below 0 are skipped this tick. Finished ones are killed here
                // and then dropped from the list by RemoveAll at the end.
                if (tween.ProgressRatio < 0 || tween.ProgressRatio >= 1)
                {
                    if (tween.ProgressRatio >= 1)
                    {
                        tween.Kill();
                    }

                    continue;
                }

                // Each tween is measured alone from the base state, so its effect does not
                // compound with the tweens before it.
                this.RestoreProperties();

                float prev_x = this.target.X;
                float prev_y = this.target.Y;
                float prev_z = this.target.Z;
                float prev_rotZ = this.target.RotationZ;

                tween.Update();

                offset_x += this.target.X - prev_x;
                offset_y += this.target.Y - prev_y;
                offset_z += this.target.Z - prev_z;
                offset_rotZ += this.target.RotationZ - prev_rotZ;

                // Example: tweens at X +4 and X +6 add up to +10. Scales of 2.4 and 2.2 on a
                // stored X scale of 2 give factors 1.2 and 1.1, which multiply to 1.32.
                alpha *= this.target.Alpha;
                scale *= this.target.ScaleX / this.storedScale.X;
                colorTransform *= this.target.ColorTransform;
            }

            // Back at the base state (alpha 1, cleared colour), the combined offsets are applied
            // once.
            this.RestoreProperties();

            this.target.X += offset_x;
            this.target.Y += offset_y;
            this.target.Z += offset_z;
            this.target.RotationZ += offset_rotZ;

            this.target.ColorTransform = colorTransform;
            this.target.Alpha *= alpha;
            // All three axes take the factor derived from X, so the result is uniform even if the
            // stored scale was not.
            this.target.ScaleX = this.target.ScaleY = this.target.ScaleZ = this.target.ScaleX * scale;

            this.tweens.RemoveAll((t) => t.ProgressRatio >= 1);
        }

        #endregion
    }
}

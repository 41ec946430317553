/*
 * Turns one reference radius and two ratios into the outer and inner radii of an arc, so the ring
 * scales with the reference. Each setter recomputes only the radius its value affects, and only
 * when that value changes.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls.Widgets;

namespace UserInterface.Controls.Beat.Parts
{
    public class TapAccuracyRange : ArcSprite, IBeatAccuracyRange
    {
        /// <summary>
        /// With these defaults the outer radius is 512 and the inner radius is 256, a ring from
        /// half to the full reference radius.
        /// </summary>
        float referenceRadius = 512f;
        float outerRatio = 1.0f;
        float innerRatio = 0.5f;
        public float ReferenceRadius
        {
            get { return referenceRadius; }

            set
            {
                // A new reference rescales both radii: 200 gives Radius 200 and InnerRadius 100
                // with the default ratios.
                if (referenceRadius != value)
                {
                    this.referenceRadius = value;
                    this.Radius = value * this.outerRatio;
                    this.InnerRadius = value * this.innerRatio;
                }
            }
        }
        public float OuterRatio
        {
            get { return outerRatio; }

            set
            {
                if (this.outerRatio != value)
                {
                    this.outerRatio = value;
                    this.Radius = this.referenceRadius * value;
                }
            }
        }
        public float InnerRatio
        {
            get { return innerRatio; }

            set
            {
                if (this.innerRatio != value)
                {
                    this.innerRatio = value;
                    this.InnerRadius = this.referenceRadius * value;
                }
            }
        }
        /// <summary>
        /// Routes the interface's Visible to the base sprite's visibility.
        /// </summary>
        bool IBeatAccuracyRange.Visible { get => base.Visible; set => base.Visible = value; }
    }
}

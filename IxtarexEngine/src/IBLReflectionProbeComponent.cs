/*
 * Reflection probe that can take its influence region from a separate volume. Each of the three
 * overrides checks InfluenceVolume: when it is set, the query goes to that volume, and when it is
 * null, the inherited IBLProbeComponent behaviour answers. The inner and outer influence checks
 * and the volume-to-world matrix therefore always come from the same source.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Ixtarex.Collections; 
using Ixtarex.Logs; 

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ixtarex.Engine
{
    /*! \class IBLReflectionProbeComponent
     * \brief IBL reflection probe whose influence can be taken from a volume
     */
    [Component("Graphics/Lighting/IBL Reflection Probe", false)]
    [KeepInHeadlessMode(false)]
    public partial class IBLReflectionProbeComponent : Ixtarex.Engine.IBLProbeComponent
    {
        /// <summary>
        /// Optional; null means the probe's own inherited influence shape is used.
        /// </summary>
        [Category("Influence")]
        public VolumeComponent InfluenceVolume { set; get; }

        public override bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight)
        {
            // The same null test appears in all three overrides, so they switch source together.
            if (InfluenceVolume == null)
            {
                return base.GetInnerInfluence(pos, out innerDist, out innerWeight);
            }
            else
            {
                return InfluenceVolume.GetInnerInfluence(pos, out innerDist, out innerWeight);
            }
        }

        public override bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight)
        {
            if (InfluenceVolume == null)
            {
                return base.GetOuterInfluence(pos, out outerDist, out outerWeight);
            }
            else
            {
                return InfluenceVolume.GetOuterInfluence(pos, out outerDist, out outerWeight);
            }
        }

        public override Matrix4 GetVolumeToWorld()
        {
            if (InfluenceVolume == null)
            {
                return base.GetVolumeToWorld();
            }
            else
            {
                return InfluenceVolume.GetVolumeToWorld();
            }
        }

    }
}

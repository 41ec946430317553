/*
 * Spot light whose position follows its game object. Cone angles pass to the base light in degrees
 * and come back as Angle values.
 */
using System.ComponentModel;

namespace Ixtarex.Engine
{
    [Ixtarex.Sequences.Scriptable]
    [ComponentAttribute("Graphics/Lighting/Spot Light")]
    public class SpotLightComponent : LightComponent
    {
        public Vector3 Position { get => GameObject.WorldPosition; }

        public SpotLightComponent() : this(System.IntPtr.Zero) { }
        public SpotLightComponent(System.IntPtr sceneNode) : base(sceneNode)
        {
            SetLightType_private(LightType.Spot);
        }

        [Category("Spot Light")]
        public Angle OuterConeAngle
        {
            // The outer angle is stored through the base cone angle, and LightManagerComponent
            // takes the cosine of half of each angle.
            get { return Angle.FromDegrees(GetConeAngle()); }
            set { SetConeAngle(value.Degrees); }
        }

        [Category("Spot Light")]
        public Angle InnerConeAngle
        {
            get { return Angle.FromDegrees(GetInnerConeAngle()); }
            set { SetInnerConeAngle(value.Degrees); }
        }

        [Category("Spot Light")]
        public float SoftShadowRadius
        {
            // The soft shadow radius is stored through the base light's point radius accessors.
            get { return GetPointRadius(); }
            set { SetPointRadius(value); }
        }
    }
}

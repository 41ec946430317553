/*
 * Area light whose position follows its game object and which starts as a 1 by 1 area. Its width,
 * height and intensity are kept by the base light through its getters and setters.
 */
using System.ComponentModel;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Ixtarex.Sequences.Scriptable]
    [ComponentAttribute("Graphics/Lighting/Area Light")]
    public class AreaLightComponent : LightComponent
    {
        public Vector3 Position { get => GameObject.WorldPosition; }

        public AreaLightComponent() : this(System.IntPtr.Zero) { }
        public AreaLightComponent(System.IntPtr sceneNode) : base(sceneNode)
        {
            SetLightType_private(LightType.Area);
            Width = 1;
            Height = 1;
        }

        [Category("General")]
        public override float LightIntensity
        {
            // Intensity is shown 1000 times larger than the value stored: setting 500 stores 0.5,
            // and reading it back gives 500.
            get { return GetLightIntensity() * 1000; }
            set { SetLightIntensity(value / 1000); }
        }

        [Category("Area Light")]
        public float Width
        {
            get { return GetAreaWidth(); }
            set { SetAreaWidth(value); }
        }
        [Category("Area Light")]
        public float Height
        {
            get { return GetAreaHeight(); }
            set { SetAreaHeight(value); }
        }
    }
}

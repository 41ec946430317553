/*
 * Editor-only holder of lightmap precompute, packing and bake settings. Pixel size and chart scale
 * default to 1, and transparency colour defaults to white.
 */
using System.ComponentModel;

namespace Ixtarex.Engine
{
    [ComponentAttribute("Graphics/Lightmap/Lightmap Parameters")]
    [KeepInHeadlessMode(false)]
    [EditorOnly]
    public class LightmapParametersComponent : Component
    {
        [Category("010.Precompute")] public float OutputPixelSize { get; set; } = 1.0f;
        [Category("020.Packing")] public float ChartsScale { get; set; } = 1.0f;
        [Category("039.Bake")] public Color TransparencyColor { get; set; } = Color.White;
    }
}

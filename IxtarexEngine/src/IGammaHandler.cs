/*
 * Exposes a readable and writable source color space, linear or gamma.
 */
namespace Ixtarex.Engine
{
    public interface IGammaHandler
    {
        SourceColorSpace SourceColorSpace { get; set; }
    }
}

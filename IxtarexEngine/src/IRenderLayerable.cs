/*
 * Reports whether an object effectively belongs to a given integer render layer.
 */
namespace Ixtarex.Engine
{
    public interface IRenderLayerable
    {
        bool HasEffectiveRenderLayer(int renderLayer);
    }
}

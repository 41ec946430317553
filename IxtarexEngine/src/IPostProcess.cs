/*
 * A post-processing effect that draws from a source render target to a target over a reported pass
 * count, tied to a render layer.
 */
namespace Ixtarex.Engine
{
    public interface IPostProcess
    {
        void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass);
        bool PostProcessEnabled { get; }
        int PostProcessPassCount { get; }
        string RenderLayer { get; }
    }
}

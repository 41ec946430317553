/*
 * Stencil buffer update operations, running from Keep at 0 through Invert.
 */
namespace Ixtarex.Engine
{
    public enum StencilOperation
    {
        Keep,
        Zero,
        Replace,
        Increment,
        IncrementWrap,
        Decrement,
        DecrementWrap,
        Invert
    }
}

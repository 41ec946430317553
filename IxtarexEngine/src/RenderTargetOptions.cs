/*
 * Bit flags for render targets, combined with bitwise OR; None is zero.
 */
using System;

namespace Ixtarex.Engine
{
    [Flags]
    public enum RenderTargetOptions
    {
        None = 0,
        DepthTexture = 1 << 0,
        Mipmaps = 1 << 1,
        CanRead = 1 << 2,
        CubeMap = 1 << 3
    }
}

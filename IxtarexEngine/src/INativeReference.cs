/*
 * Exposes an IntPtr handle named Self for native interop.
 */
using System;

namespace Ixtarex.Engine
{
    public interface INativeReference
    {
        IntPtr Self { get; }
    }
}

/*
 * A 3D pixel surface that adds depth and slice stride to the 2D layout; pixels can be uploaded
 * from an array or a raw pointer, but it has no read-back method.
 */
using System;

namespace Ixtarex.Engine
{
    public interface ITextureSurface3D
    {
        int Width { get; }
        int Height { get; }
        int Depth { get; }
        int Stride { get; }
        int SliceStride { get; }
        int SizeInBytes { get; }
        PixelFormat Format { get; }
        void SetPixels(Array pixels);
        void SetPixels(IntPtr pixels);
    }
}

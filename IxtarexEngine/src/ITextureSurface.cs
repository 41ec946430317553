/*
 * A 2D pixel surface with dimensions, row stride, total byte size and pixel format; pixels are
 * copied in from an array or a pointer, and out to an array.
 */
using System;

namespace Ixtarex.Engine
{
    public interface ITextureSurface
    {
        int Width { get; }
        int Height { get; }
        int Stride { get; }
        int SizeInBytes { get; }
        PixelFormat Format { get; }
        void SetPixels(Array pixels);
        void SetPixels(IntPtr pixels);
        void GetPixels(Array pixels);
    }
}

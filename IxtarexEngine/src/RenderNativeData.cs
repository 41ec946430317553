/*
 * Pairs a Flash geometry Matrix with a ColorTransform.
 */
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine
{
    public struct RenderNativeData
    {
        public Matrix matrix;
        public ColorTransform colorTransform;
    }
}

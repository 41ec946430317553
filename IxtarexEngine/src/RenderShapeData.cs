/*
 * A character ID paired with its Flash Matrix and ColorTransform.
 */
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine
{
    public struct RenderShapeData
    {
        public int characterID;
        public Matrix matrix;
        public ColorTransform colorTransform;
    }
}

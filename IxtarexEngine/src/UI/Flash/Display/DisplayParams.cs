using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// What a display walk hands down the tree: the parent's world matrix and colour transform,
    /// the blend mode, whether the matrix changed this walk, the list that collects deferred
    /// render calls and the kind of call.
    /// </summary>
    public struct DisplayParams
    {
        public Matrix matrix;
        public ColorTransform colorTransform;
        public BlendMode blendMode;
        public bool matrixHasChanged;
        public List<DisplayCallback> displayCallbackList;
        public DisplayMode displayMode;

        public DisplayParams(Matrix matrix, ColorTransform colorTransform, BlendMode blendMode, bool matrixHasChanged, List<DisplayCallback> displayCallbackList, DisplayMode displayMode)
        {
            this.matrix = matrix;
            this.colorTransform = colorTransform;
            this.blendMode = blendMode;
            this.matrixHasChanged = matrixHasChanged;
            this.displayCallbackList = displayCallbackList;
            this.displayMode = displayMode;
        }
    }

    /// <summary>
    /// A render call queued during the display walk and run after the glyph pre-render.
    /// </summary>
    public class DisplayCallback
    {
        public DisplayObject displayObject;
        public DisplayParams displayParams;

        public DisplayCallback(DisplayObject displayObject, DisplayParams displayParams)
        {
            this.displayObject = displayObject;
            this.displayParams = displayParams;
        }
    }
}

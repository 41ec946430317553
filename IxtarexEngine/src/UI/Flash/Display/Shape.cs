/*
 * Wraps one shape character of an SWF file, handing drawing, hit-testing and bounds to the file
 * owning its definition, keyed by character ID.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// A vector shape of an SWF file, drawn and hit-tested by the file's native renderer.
    /// </summary>
    public class Shape : DisplayObject
    {
        internal Shape(ShapeCharacterDefinition definition)
        {
            Definition = definition;
            ID = definition.ID;
        }

        internal ShapeCharacterDefinition Definition { get; private set; }

        /// <summary>
        /// Matrix and colour transform come already combined from the caller; the shape adds only
        /// its character ID.
        /// </summary>
        internal override void DoDisplay(DisplayParams displayParams)
        {
            RenderShapeData data = new RenderShapeData();
            data.characterID = Definition.ID;
            data.matrix = displayParams.matrix;
            data.colorTransform = displayParams.colorTransform;
            Definition.File.Render(data);
        }

        internal override unsafe DisplayObject GetTopMost(Vector2 localPos)
        {
            HitTestData data = new HitTestData();
            data.characterID = Definition.ID;
            data.x = localPos.X;
            data.y = localPos.Y;
            // The data is a stack local, so its address needs no pinning for the native call; a
            // miss gives null.
            return Definition.File.HitTest((IntPtr)(&data)) ? this : null;
        }

        public override Rectangle UpdateLocalBounds()
        {
            return Definition.Bounds;
        }
    }
}

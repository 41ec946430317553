/*
 * Carries one drag-and-drop notification: the dragged source, the drop target, the pointer
 * position in the target's local space, the payload, and an Accept flag that drop handlers can
 * set.
 */
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public class DragEventArgs : EventArgs
    {
        public IDraggable Source { get; protected set; }
        public IDroppable Target { get; protected set; }
        public Vector2 LocalPos { get; protected set; }
        public bool Accept { get; set; }
        public object Data { get; protected set; }

        public DragEventArgs(IDraggable source, IDroppable target, Vector2 localPos, object data)
        {
            this.Source = source;
            this.Target = target;
            this.LocalPos = localPos;
            this.Data = data;
        }
    }
}

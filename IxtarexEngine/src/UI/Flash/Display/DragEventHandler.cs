/*
 * Handler signature for drag events carrying DragEventArgs.
 */
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);
}

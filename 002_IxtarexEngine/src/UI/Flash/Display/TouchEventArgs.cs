using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Handles touch events.
    /// </summary>
    public delegate void TouchEventHandler(object sender, TouchEventArgs touchEvent);
}

using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Handles focus events.
    /// </summary>
    public delegate void FocusEventHandler(object sender, FocusEventArgs e);
}

using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Handles focus events.
    /// </summary>
    public delegate void FocusEventHandler(object sender, FocusEventArgs e);
}

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Focus moving in or out of an interactive object.
    /// </summary>
    public class FocusEventArgs : Event
    {
        public FocusEventArgs(bool bubbles, bool cancelable)
            : base(bubbles)
        {
            Cancelable = cancelable;
        }

        public bool Cancelable { get; private set; }
    }
}

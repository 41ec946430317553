using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Handles a child added to or removed from a container.
    /// </summary>
    public delegate void DisplayListEventHandler(DisplayObjectContainer sender, DisplayListEventArgs e);

    public class DisplayListEventArgs : EventArgs
    {
        public DisplayListEventArgs(DisplayObject child)
        {
            Child = child;
        }

        public DisplayObject Child { get; private set; }
    }
}

/*
 * Delegate that takes a MovieClip and returns nothing.
 */
using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public delegate void FrameScript(MovieClip movie);
}

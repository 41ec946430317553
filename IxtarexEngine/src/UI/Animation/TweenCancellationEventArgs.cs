/*
 * Tells a cancelled tween whether to snap to its end values before it is killed.
 */
using System;

namespace Ixtarex.Engine.UI.Animation
{
    public class TweenCancellationEventArgs: EventArgs
    {
        public bool Complete { get; }

        public TweenCancellationEventArgs(bool complete = false) {
            Complete = complete;
        }
    }
}

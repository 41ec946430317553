/*
 * One-shot signal for tweens. Invoke raises CancellationEvent, so subscribed tweens are killed,
 * and then marks itself; a second Invoke throws until Reset clears the mark.
 */
using System;

namespace Ixtarex.Engine.UI.Animation
{
    public class TweenCancellationToken
    {
        public event EventHandler<TweenCancellationEventArgs> CancellationEvent;

        public bool HasBeenInvoked { get; private set; } = false;

        public void Invoke(bool complete = false) {
            if (HasBeenInvoked == false) {
                // Handlers run before HasBeenInvoked turns true.
                CancellationEvent?.Invoke(this, new TweenCancellationEventArgs(complete));
                HasBeenInvoked = true;
            } else throw new InvalidOperationException("The Tween cancellation token has already been invoked.");
        }

        public void Reset() {
            HasBeenInvoked = false;
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine.UI.Animation
{
    /// <summary>
    /// Tweens played together from one time: a step of an Animate. The tweens are kept alive, so
    /// the sequence can be played again.
    /// </summary>
    public class TweenSequence
    {
        List<Tween> tweens;

        public TweenSequence(IEnumerable<Tween> tweens)
        {
            this.tweens = tweens.ToList();
            foreach (Tween tween in this.tweens)
            {
                tween.KeepAlive = true;
            }
        }

        public IEnumerable<Tween> Tweens
        {
            get { return tweens; }
        }

        /// <summary>
        /// Runs every tween from the given time, in milliseconds, taking each one's start values
        /// from its target anew.
        /// </summary>
        public void Play(float time)
        {
            foreach (Tween tween in tweens)
            {
                tween.Play(time);
            }
        }

        /// <summary>
        /// Shows every tween at the given time and stops it there; past a tween's end, its end
        /// values are set.
        /// </summary>
        public void GoToAndStop(float time)
        {
            foreach (Tween tween in tweens)
            {
                tween.Play(time);
                tween.Update();
                tween.Stop();
            }
        }

        public void Stop()
        {
            foreach (Tween tween in tweens)
            {
                tween.Stop();
            }
        }

        /// <summary>
        /// Ends the tweens for good; with complete, each first jumps to its end values.
        /// </summary>
        public void Kill(bool complete)
        {
            foreach (Tween tween in tweens)
            {
                tween.KeepAlive = false;
                tween.Kill(complete);
            }
        }
    }
}

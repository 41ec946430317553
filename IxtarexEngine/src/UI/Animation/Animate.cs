using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Animation
{
    /// <summary>
    /// Named tween sequences of one object, such as a button's focus, tap and disabled looks.
    /// Playing one stops the one that played before; CurrentLabel names the last one played.
    /// </summary>
    public class Animate
    {
        Dictionary<object, TweenSequence> sequences = new Dictionary<object, TweenSequence>();
        TweenSequence current;

        public object CurrentLabel { get; private set; }

        /// <summary>
        /// A sequence added under a label it already has replaces the old one.
        /// </summary>
        public void AddSequence(object label, TweenSequence sequence)
        {
            sequences[label] = sequence;
        }

        /// <summary>
        /// An unknown label is ignored.
        /// </summary>
        public void Play(object label, float time)
        {
            TweenSequence sequence = Switch(label);
            sequence?.Play(time);
        }

        public void GoToAndStop(object label, float time)
        {
            TweenSequence sequence = Switch(label);
            sequence?.GoToAndStop(time);
        }

        TweenSequence Switch(object label)
        {
            TweenSequence sequence;
            if (!sequences.TryGetValue(label, out sequence))
                return null;

            if (current != null && current != sequence)
                current.Stop();

            current = sequence;
            CurrentLabel = label;
            return sequence;
        }

        public void Kill(bool complete)
        {
            foreach (TweenSequence sequence in sequences.Values)
            {
                sequence.Kill(complete);
            }
            sequences.Clear();
            current = null;
            CurrentLabel = null;
        }
    }
}

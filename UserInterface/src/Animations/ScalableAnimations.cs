/*
 * Holds AnimatedValues entries in groups, keyed by name in ScalableAnimations. A group can fold
 * every entry aimed at one display object into a single result.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Animations
{
    public class ScalableAnimations : Dictionary<string, ScalableAnimationsGroup>
    {
        public ScalableAnimations()
        {
        }
    }

    public class ScalableAnimationsGroup : List<AnimatedValues>
    {
        public ScalableAnimationsGroup()
        {

        }

        /// <summary>
        /// Starts from all-ones values so matching entries multiply in. Entries match by object
        /// reference: Scale 0.5 and 2 combine to 1.
        /// </summary>
        public AnimatedValues GetValues(DisplayObject target, float time)
        {
            AnimatedValues result = new AnimatedValues(target, 0, 1);

            foreach (var animatedValues in this)
            {
                if (ReferenceEquals(animatedValues.Target, target))
                {
                    animatedValues.SetTime(time);
                    result *= animatedValues;
                }
            }

            return result;
        }
    }
}

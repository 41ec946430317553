/*
 * Pairs a beat pattern with one of its actions, optionally adding a judged result and a flag
 * marking the action's start.
 */
using System;

namespace Game.Gameplay
{
    public class BeatActionEventArgs : EventArgs
    {
        public BeatActionEventArgs(BeatPattern pattern, BeatAction action)
        {
            Pattern = pattern;
            Action = action;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so Result stays null whenever only that one is
        /// used.
        /// </summary>
        public BeatActionEventArgs(BeatPattern pattern, BeatAction action, BeatActionResult result, bool isStarting = false)
            :this(pattern, action)
        {
            Result = result;
            IsStarting = isStarting;
        }

        public BeatPattern Pattern { get; private set; }
        public BeatAction Action { get; private set; }
        public BeatActionResult Result { get; private set; }

        public bool IsStarting { get; set; }


    }
}

/*
 * Schedules an animation by numeric id at a beat time, optionally mirrored and with a move
 * variation. Each constructor chains to the simpler one and tags the event as ANIMATION.
 */
using Ixtarex.Engine;
using System;

namespace Game.Gameplay
{
    public class  BeatAnimation : BeatEvent
    {
        int animationId;
        public BeatAnimation()
        {
            EventType = Type.ANIMATION;
        }
        public BeatAnimation(Time time, int animId) : base(time)
        {
            animationId = animId;
            EventType = Type.ANIMATION;
        }
        public BeatAnimation(Time time, int animId, bool mirror) : this(time, animId)
        {
            IsMirror = mirror;
            EventType = Type.ANIMATION;
        }
        public BeatAnimation(Time time, int animId, bool mirror, int variation) : this(time, animId, mirror)
        {
            MoveVariationId = variation;
            EventType = Type.ANIMATION;
        }
        public int AnimationId { get => animationId; }
        public int MoveVariationId
        {
            get;
            set;
        }
        public bool IsMirror { get; set; } = false;
    }
}

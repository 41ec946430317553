/*
 * Describes one touch: its kind, an id, whether it is the primary touch, and its position both in
 * the target's local space and in the stage's space. TouchEventHandler delivers it to listeners,
 * and GlobalPos derives a screen-space point from StagePos on demand.
 */
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Handles touch events.
    /// </summary>
    public delegate void TouchEventHandler(object sender, TouchEventArgs touchEvent);
}

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// A touch dispatched to a display object: LocalPos in the target's space, StagePos in the
    /// stage's.
    /// </summary>
    public class TouchEventArgs : Event
    {
        public enum TouchType
        {
            BEGIN,
            MOVE,
            END,
            TAP,
            HOLD,
            OVER,
            OUT
        }

        /// <summary>
        /// Only bubbles goes to the base Event; cancelable is stored here.
        /// </summary>
        public TouchEventArgs(TouchType type, bool bubbles, bool cancelable, int touchID, bool primary, Vector2 localPos, Vector2 stagePos)
            : base(bubbles)
        {
            Type = type;
            Cancelable = cancelable;
            TouchID = touchID;
            Primary = primary;
            LocalPos = localPos;
            StagePos = stagePos;
        }

        public TouchType Type { get; private set; }

        public bool Cancelable { get; private set; }

        public int TouchID { get; private set; }

        public bool Primary { get; private set; }

        public Vector2 LocalPos { get; private set; }

        public Vector2 StagePos { get; private set; }

        /// <summary>
        /// The touch point in screen space.
        /// </summary>
        public Vector2 GlobalPos
        {
            get
            {
                // Both casts fall through to null if the target is not a DisplayObject or has no
                // stage, and GlobalPos then returns StagePos unchanged.
                var stage = (Target as DisplayObject)?.Stage;
                return stage != null ? stage.LocalToGlobal(StagePos) : StagePos;
            }
        }
    }
}

/*
 * Gives display objects hit testing, touch and focus event dispatch, and touch-driven drag and
 * drop. Hit testing in GetTopMost tries HitRect first, then a hit shape, then the base class. A
 * drag starts with BeginDragDrop, which stores a DragState and subscribes to the stage's
 * capture-phase move and end events. The move handler moves the object and raises enter, leave and
 * over on the target under the pointer and on itself. The end handler raises drop or cancel, then
 * EndDragDrop clears the state and unsubscribes. A static token map and two switch methods give
 * numbered get and set access to fields and properties, passing unknown names and deeper levels on
 * to DisplayObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public abstract class InteractiveObject : DisplayObject, IDraggable, IDroppable, IFastAccess
    {
        public enum MultitouchMode
        {
            Inherit,
            Enabled,
            Disabled
        }

        public MultitouchMode Multitouch { get; set; }

        #region Input/Selection

        /// <summary>
        /// Created lazily by the HitShape getter; GetTopMost and DoHitShape read this field
        /// directly, so checking it never creates one.
        /// </summary>
        protected internal Graphics hitShape;

        /// <summary>
        /// Starts as Rectangle.Invalid, which leaves rectangle hit testing off until a valid
        /// rectangle is assigned; once valid it takes precedence over the hit shape.
        /// </summary>
        [Category("Input")]
        public Rectangle HitRect { get; set; } = Rectangle.Invalid;
        /// <summary>
        /// The first read creates an empty Graphics owned by this object, which becomes a hit-test
        /// candidate once its bounds are valid.
        /// </summary>
        public Graphics HitShape
        {
            get
            {
                if (hitShape == null)
                    hitShape = new Graphics(this);

                return hitShape;
            }
        }

        /// <summary>
        /// Only controls whether DoHitShape draws the hit shape; hit testing uses the shape either
        /// way.
        /// </summary>
        [Category("Input")]
        public bool HitShapeVisible { get; set; }

        /// <summary>
        /// Returned by CanHandleTouchEvents; BeginDragDrop turns it off for the length of a drag
        /// and EndDragDrop turns it back on.
        /// </summary>
        [Category("Input")]
        public bool MouseEnabled { get; set; } = true;
        #endregion

        #region Drag&Drop

        /// <summary>
        /// Checked by the dragged object when it picks a target; an object without it gets no
        /// enter, leave, over or drop events.
        /// </summary>
        [Category("Input")]
        public bool AllowDrop { get; set; }

        // Event handlers
        public event DragEventHandler DragEnter;
        public event DragEventHandler DragLeave;
        public event DragEventHandler DragOver;
        public event DragEventHandler DragDrop;
        public event DragEventHandler DragCancel;

        /// <summary>
        /// Exists only while a drag is in progress and is dropped by EndDragDrop.
        /// </summary>
        class DragState
        {
            /// <summary>
            /// Only events from this touch move or end the drag, so other fingers are ignored.
            /// </summary>
            public int touchID;
            /// <summary>
            /// Pointer position minus translation, both in parent coordinates, taken at drag start.
            /// </summary>
            public Vector2 offset;
            public Vector3 originalTranslation;
            public object data;
            /// <summary>
            /// Last target that got DragEnter; null while the pointer is over no object that
            /// accepts drops.
            /// </summary>
            public InteractiveObject currentDropTarget;
        }

        /// <summary>
        /// Null means no drag is running; BeginDragDrop and EndDragDrop use it as their guard.
        /// </summary>
        DragState dragState;

        /// <summary>
        /// Translation at the start of the current drag, or the current Translation when no drag is
        /// running.
        /// </summary>
        public Vector3 DragOriginalTranslation
        {
            get
            {
                if (dragState == null) return Translation;
                else return dragState.originalTranslation;
            }
        }

        #endregion

        #region Touch Events

        // Mouse event handlers
        public event TouchEventHandler CaptureTouchBegin;
        public event TouchEventHandler TouchBegin;

        public event TouchEventHandler CaptureTouchEnd;
        public event TouchEventHandler TouchEnd;

        public event TouchEventHandler CaptureTouchMove;
        public event TouchEventHandler TouchMove;

        // Touch relative events
        public event TouchEventHandler CaptureTouchTap;
        public event TouchEventHandler TouchTap;

        public event TouchEventHandler CaptureTouchHold;
        public event TouchEventHandler TouchHold;

        public event TouchEventHandler CaptureTouchOver;
        public event TouchEventHandler TouchOver;

        public event TouchEventHandler CaptureTouchOut;
        public event TouchEventHandler TouchOut;

        // Focus event handlers
        public event FocusEventHandler FocusIn;
        public event FocusEventHandler FocusOut;
        #endregion

        public InteractiveObject()
        {
        }

        /// <summary>
        /// Each of the first two branches returns this object or null without calling the base
        /// search, so children are not searched once a hit rect or a hit shape with valid bounds
        /// exists.
        /// </summary>
        internal override DisplayObject GetTopMost(Matrix matrix, Line3 ray, SelectionFlags selectionFlags)
        {
            if (HitRect.IsValid)
            {
                bool fail;
                var localPos = GetLocalPos(matrix, ray, out fail);
                if (!HitRect.ContainsPoint(localPos))
                    return null;

                return this;
            }
            else if (hitShape != null && hitShape.LocalBounds.IsValid)
            {
                bool fail;
                var localPos = GetLocalPos(matrix, ray, out fail);
                if (!hitShape.HitTest(localPos))
                    return null;

                return this;
            }

            return base.GetTopMost(matrix, ray, selectionFlags);
        }

        /// <summary>
        /// Draws nothing itself; the only drawing here is the hit shape, done through DoHitShape.
        /// </summary>
        internal override void DoDisplay(DisplayParams displayParams)
        {

        }

        /// <summary>
        /// Does nothing unless a hit shape exists and HitShapeVisible is set. With a callback list,
        /// drawing is queued as a DisplayCallback in hit-shape mode to run later; without one, the
        /// shape draws immediately.
        /// </summary>
        internal override void DoHitShape(DisplayParams displayParams)
        {
            if (hitShape != null && HitShapeVisible)
            {
                if (displayParams.displayCallbackList != null)
                {
                    displayParams.displayMode = DisplayMode.DoHitShape;
                    displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
                }
                else
                {
                    hitShape.DoDisplay(displayParams);
                }
            }
        }

        #region Touch Events

        // Mouse events
        public void DispatchBeginTouch(TouchEventArgs touchEvent)
        {
            // Each touch dispatcher hands DispatchCaptureEvent one selector for the capture-phase
            // event and one for the normal event, so the base class can read both on each object
            // along the dispatch path.
            DispatchCaptureEvent((target) => (target as InteractiveObject).CaptureTouchBegin, (target) => (target as InteractiveObject).TouchBegin, this, touchEvent);
        }

        public void DispatchTouchEnd(TouchEventArgs touchEvent)
        {
            DispatchCaptureEvent((target) => (target as InteractiveObject).CaptureTouchEnd, (target) => (target as InteractiveObject).TouchEnd, this, touchEvent);
        }

        public void DispatchTouchMove(TouchEventArgs touchEvent)
        {
            DispatchCaptureEvent((target) => (target as InteractiveObject).CaptureTouchMove, (target) => (target as InteractiveObject).TouchMove, this, touchEvent);
        }

        // Touch relative events
        public void DispatchTouchTap(TouchEventArgs touchEvent)
        {
            DispatchCaptureEvent((target) => (target as InteractiveObject).CaptureTouchTap, (target) => (target as InteractiveObject).TouchTap, this, touchEvent);
        }

        public void DispatchTouchHold(TouchEventArgs touchEvent)
        {
            DispatchCaptureEvent((target) => (target as InteractiveObject).CaptureTouchHold, (target) => (target as InteractiveObject).TouchHold, this, touchEvent);
        }

        public void DispatchTouchOver(TouchEventArgs touchEvent)
        {
            DispatchCaptureEvent((target) => (target as InteractiveObject).CaptureTouchOver, (target) => (target as InteractiveObject).TouchOver, this, touchEvent);
        }

        public void DispatchTouchOut(TouchEventArgs touchEvent)
        {
            DispatchCaptureEvent((target) => (target as InteractiveObject).CaptureTouchOut, (target) => (target as InteractiveObject).TouchOut, this, touchEvent);
        }

        // Focus events
        public void DispatchFocusIn(FocusEventArgs focusEvent)
        {
            // The null-conditional makes the selector return null for targets that are not
            // InteractiveObject.
            DispatchEvent((target) => (target as InteractiveObject)?.FocusIn, this, focusEvent);
        }

        public void DispatchFocusOut(FocusEventArgs focusEvent)
        {
            DispatchEvent((target) => (target as InteractiveObject)?.FocusOut, this, focusEvent);
        }
        #endregion

        #region Drag&Drop
        /// <summary>
        /// A second call during a drag does nothing. Parent and Stage are used at once, so the
        /// object must be on stage and have a parent.
        /// </summary>
        public void BeginDragDrop(TouchEventArgs touchEvent, object data)
        {
            if (dragState != null)
                return;

            dragState = new DragState();
            dragState.touchID = touchEvent.TouchID;
            // If Translation is (100, 50) and the touch maps to (110, 60) in parent space, the
            // offset is (10, 10). Later moves set Translation to pointer minus (10, 10), so the
            // grab point stays under the finger.
            dragState.offset = Parent.GlobalToLocal(Stage.LocalToGlobal(touchEvent.StagePos)) - new Vector2(Translation.X, Translation.Y);
            dragState.originalTranslation = Translation;
            dragState.data = data;

            // Stops the dragged object from handling touches while it moves; the move handler also
            // excludes it as a drop target on its own.
            MouseEnabled = false;

            // Listening in the stage's capture phase lets the drag follow the touch anywhere on
            // the stage.
            Stage.CaptureTouchMove += Stage_CaptureTouchMove;
            Stage.CaptureTouchEnd += Stage_CaptureTouchEnd;

            // If the object leaves the stage mid-drag, the drag ends and the stage subscriptions
            // are removed.
            RemovedFromStage += InteractiveObject_RemovedFromStage;
        }

        /// <summary>
        /// Ends the drag, then unsubscribes itself so it runs once per drag.
        /// </summary>
        void InteractiveObject_RemovedFromStage(object sender, EventArgs e)
        {
            EndDragDrop();
            RemovedFromStage -= InteractiveObject_RemovedFromStage;
        }

        /// <summary>
        /// Returns at once when no drag is running. Restores MouseEnabled, clears the state and
        /// unsubscribes from the stage; it raises no cancel event itself.
        /// </summary>
        public void EndDragDrop()
        {
            if (dragState == null)
                return;

            MouseEnabled = true;

            dragState.currentDropTarget = null;
            dragState.data = null;
            dragState = null;

            Stage.CaptureTouchMove -= Stage_CaptureTouchMove;
            Stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
        }

        /// <summary>
        /// Subscribed only between BeginDragDrop and EndDragDrop, so dragState is set whenever this
        /// runs.
        /// </summary>
        void Stage_CaptureTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.TouchID != dragState.touchID)
                return;

            var stagePos = Stage.LocalToGlobal(touchEvent.StagePos);

            // The new Translation always has Z set to 0 while dragging.
            Translation = new Vector3(Parent.GlobalToLocal(stagePos) - dragState.offset, 0);

            // Anything that is not an InteractiveObject gives null; targets that disallow drops,
            // and the dragged object itself, are also treated as no target.
            var target = Stage.GetObjectUnderPoint(stagePos) as InteractiveObject;
            if (target != null)
            {
                if (!target.AllowDrop || target == this)
                    target = null;
            }

            // On a change of target, the old target and then this object get DragLeave, with the
            // position in the old target's local space; then the new target and this object get
            // DragEnter.
            if (target != dragState.currentDropTarget)
            {
                if (dragState.currentDropTarget != null)
                {
                    var dragEventArgs = new DragEventArgs(this, dragState.currentDropTarget, dragState.currentDropTarget.GlobalToLocal(stagePos), dragState.data);
                    dragState.currentDropTarget?.OnDragLeave(dragEventArgs);
                    OnDragLeave(dragEventArgs);
                }

                dragState.currentDropTarget = target;

                if (target != null)
                {
                    var dragEventArgs = new DragEventArgs(this, target, target.GlobalToLocal(stagePos), dragState.data);
                    target.OnDragEnter(dragEventArgs);
                    OnDragEnter(dragEventArgs);
                }
            }

            // DragOver goes to the current target on every move, including the move that raised
            // DragEnter, each time with fresh args.
            target?.OnDragOver(new DragEventArgs(this, target, target.GlobalToLocal(stagePos), dragState.data));
        }

        /// <summary>
        /// Unlike the move handler, this does not exclude the dragged object itself when it picks
        /// the target.
        /// </summary>
        void Stage_CaptureTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.TouchID != dragState.touchID)
                return;

            var stagePos = Stage.LocalToGlobal(touchEvent.StagePos);

            var target = Stage.GetObjectUnderPoint(stagePos) as InteractiveObject;

            // With no object under the point, the position falls back to Vector2.Zero.
            var targetPos = target != null ? target.GlobalToLocal(stagePos) : Vector2.Zero;

            var dragEventArgs = new DragEventArgs(this, target, targetPos, dragState.data);

            // Target and source share one args instance, so a DragDrop handler on either side can
            // set Accept.
            if (target != null && target.AllowDrop)
            {
                target?.OnDragDrop(dragEventArgs);
                OnDragDrop(dragEventArgs);
            }

            // Accept stays false when there was no target allowing drops or no handler set it.
            // Cancel then goes out with new args whose Accept starts false again, and their target
            // may be null.
            if (!dragEventArgs.Accept)
            {
                dragEventArgs = new DragEventArgs(this, target, targetPos, dragState.data);
                target?.OnDragCancel(dragEventArgs);
                OnDragCancel(dragEventArgs);
            }

            // Runs last, so drop and cancel handlers run before the state is cleared and
            // MouseEnabled is restored.
            EndDragDrop();
        }

        /// <summary>
        /// These raise the events on this object; the drag handlers call them on both the target
        /// and the dragged object.
        /// </summary>
        public void OnDragEnter(DragEventArgs e) { DragEnter?.Invoke(this, e); }
        public void OnDragLeave(DragEventArgs e) { DragLeave?.Invoke(this, e); }
        public void OnDragOver(DragEventArgs e) { DragOver?.Invoke(this, e); }
        public void OnDragDrop(DragEventArgs e) { DragDrop?.Invoke(this, e); }
        public void OnDragCancel(DragEventArgs e) { DragCancel?.Invoke(this, e); }

        #endregion

        /// <summary>
        /// Base cleanup runs first, then the hit shape, if it was ever created, is disposed and
        /// dropped.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (hitShape != null)
            {
                hitShape.Dispose();
                hitShape = null;
            }
        }

        /// <summary>
        /// Touch handling follows MouseEnabled, which a running drag turns off.
        /// </summary>
        internal override bool CanHandleTouchEvents()
        {
            return MouseEnabled;
        }

        #region Fast Access
        /// <summary>
        /// Maps name keys to tokens 1 to 30; it is shared by all instances and built on the first
        /// resolve.
        /// </summary>
        static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized locks on the type, so building the map and looking up in it never
        /// interleave between threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int ResolveInteractiveObjectFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(30)
                {
                   [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "hitShape")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchBegin")] = 2, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchBegin")] = 3, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchEnd")] = 4, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchEnd")] = 5, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchMove")] = 6, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchMove")] = 7, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchTap")] = 8, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchTap")] = 9, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchHold")] = 10, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchHold")] = 11, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchOver")] = 12, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchOver")] = 13, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchOut")] = 14, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchOut")] = 15, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "FocusIn")] = 16, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "FocusOut")] = 17, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragEnter")] = 18, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragLeave")] = 19, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragOver")] = 20, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragDrop")] = 21, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragCancel")] = 22, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "dragState")] = 23, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "Multitouch")] = 24, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseEnabled")] = 25, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "HitRect")] = 26, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "HitShape")] = 27, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "HitShapeVisible")] = 28, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "AllowDrop")] = 29, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragOriginalTranslation")] = 30
                };
            }

            int token;
            // A name found here gets the level stored from bit 24 up: MouseEnabled at level 1
            // gives 25 | (1 << 24) = 16777241. An unknown name goes to DisplayObject with level +
            // 1.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = DisplayObject.ResolveDisplayObjectFastToken(fastTokenKey, level + 1);
            else
                token |= (level << 24);
            
            return token;
        }

        /// <summary>
        /// A nonzero level means the token belongs to a base class, so it is passed on with the
        /// level reduced by one.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValue(token, level - 1, value);
                return;
            }

            switch (token)
            {
                // Read-only tokens are accepted and ignored instead of throwing; any token not
                // listed throws FastAccessException.
                case 27: // HitShape   // Read-only
                    break;
                case 30: // DragOriginalTranslation   // Read-only
                    break;
                case 1: // hitShape
                    this.hitShape = (Graphics)value;
                    break;
                case 2: // CaptureTouchBegin
                    this.CaptureTouchBegin = (TouchEventHandler)value;
                    break;
                case 3: // TouchBegin
                    this.TouchBegin = (TouchEventHandler)value;
                    break;
                case 4: // CaptureTouchEnd
                    this.CaptureTouchEnd = (TouchEventHandler)value;
                    break;
                case 5: // TouchEnd
                    this.TouchEnd = (TouchEventHandler)value;
                    break;
                case 6: // CaptureTouchMove
                    this.CaptureTouchMove = (TouchEventHandler)value;
                    break;
                case 7: // TouchMove
                    this.TouchMove = (TouchEventHandler)value;
                    break;
                case 8: // CaptureTouchTap
                    this.CaptureTouchTap = (TouchEventHandler)value;
                    break;
                case 9: // TouchTap
                    this.TouchTap = (TouchEventHandler)value;
                    break;
                case 10: // CaptureTouchHold
                    this.CaptureTouchHold = (TouchEventHandler)value;
                    break;
                case 11: // TouchHold
                    this.TouchHold = (TouchEventHandler)value;
                    break;
                case 12: // CaptureTouchOver
                    this.CaptureTouchOver = (TouchEventHandler)value;
                    break;
                case 13: // TouchOver
                    this.TouchOver = (TouchEventHandler)value;
                    break;
                case 14: // CaptureTouchOut
                    this.CaptureTouchOut = (TouchEventHandler)value;
                    break;
                case 15: // TouchOut
                    this.TouchOut = (TouchEventHandler)value;
                    break;
                case 16: // FocusIn
                    this.FocusIn = (FocusEventHandler)value;
                    break;
                case 17: // FocusOut
                    this.FocusOut = (FocusEventHandler)value;
                    break;
                case 18: // DragEnter
                    this.DragEnter = (DragEventHandler)value;
                    break;
                case 19: // DragLeave
                    this.DragLeave = (DragEventHandler)value;
                    break;
                case 20: // DragOver
                    this.DragOver = (DragEventHandler)value;
                    break;
                case 21: // DragDrop
                    this.DragDrop = (DragEventHandler)value;
                    break;
                case 22: // DragCancel
                    this.DragCancel = (DragEventHandler)value;
                    break;
                case 23: // dragState
                    // Replaces the drag state directly, without touching the stage subscriptions
                    // or MouseEnabled.
                    this.dragState = (DragState)value;
                    break;
                case 24: // Multitouch
                    this.Multitouch = (MultitouchMode)value;
                    break;
                case 25: // MouseEnabled
                    this.MouseEnabled = (bool)value;
                    break;
                case 26: // HitRect
                    this.HitRect = (Rectangle)value;
                    break;
                case 28: // HitShapeVisible
                    this.HitShapeVisible = (bool)value;
                    break;
                case 29: // AllowDrop
                    this.AllowDrop = (bool)value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }
 
        /// <summary>
        /// Mirrors SetFastValue, except that every token from 1 to 30 can be read.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValue(token, level - 1);
            }

            switch (token)
            {
                case 1: // hitShape
                    return this.hitShape;
                case 2: // CaptureTouchBegin
                    return this.CaptureTouchBegin;
                case 3: // TouchBegin
                    return this.TouchBegin;
                case 4: // CaptureTouchEnd
                    return this.CaptureTouchEnd;
                case 5: // TouchEnd
                    return this.TouchEnd;
                case 6: // CaptureTouchMove
                    return this.CaptureTouchMove;
                case 7: // TouchMove
                    return this.TouchMove;
                case 8: // CaptureTouchTap
                    return this.CaptureTouchTap;
                case 9: // TouchTap
                    return this.TouchTap;
                case 10: // CaptureTouchHold
                    return this.CaptureTouchHold;
                case 11: // TouchHold
                    return this.TouchHold;
                case 12: // CaptureTouchOver
                    return this.CaptureTouchOver;
                case 13: // TouchOver
                    return this.TouchOver;
                case 14: // CaptureTouchOut
                    return this.CaptureTouchOut;
                case 15: // TouchOut
                    return this.TouchOut;
                case 16: // FocusIn
                    return this.FocusIn;
                case 17: // FocusOut
                    return this.FocusOut;
                case 18: // DragEnter
                    return this.DragEnter;
                case 19: // DragLeave
                    return this.DragLeave;
                case 20: // DragOver
                    return this.DragOver;
                case 21: // DragDrop
                    return this.DragDrop;
                case 22: // DragCancel
                    return this.DragCancel;
                case 23: // dragState
                    return this.dragState;
                case 24: // Multitouch
                    return this.Multitouch;
                case 25: // MouseEnabled
                    return this.MouseEnabled;
                case 26: // HitRect
                    return this.HitRect;
                case 27: // HitShape
                    // Unlike token 1, which returns the field as it is and may give null, this
                    // goes through the getter and creates the Graphics if it is missing.
                    return this.HitShape;
                case 28: // HitShapeVisible
                    return this.HitShapeVisible;
                case 29: // AllowDrop
                    return this.AllowDrop;
                case 30: // DragOriginalTranslation
                    // Falls back to the current Translation when no drag is running.
                    return this.DragOriginalTranslation;
                default:
                    throw new FastAccessException(token);
            }
        }
        #endregion

    }
}

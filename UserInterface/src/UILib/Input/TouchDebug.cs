/*
 * Draws a marker on the stage for each touch ID it sees, using one handler for every capture and
 * non-capture touch event of the stage. The first event for an ID creates a TouchDisplay and adds
 * it to the stage. Later events move that marker to the stage position and set its pressed state
 * on begin and end. Kill unsubscribes every handler and drops the stage reference.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.UILib.Input
{
    public class TouchDebug
    {
        private Stage stage;

        /// <summary>
        /// Entries are never removed, so a marker stays on the stage for every touch ID ever seen.
        /// </summary>
        private Dictionary<int, TouchDisplay> touchs = new Dictionary<int, TouchDisplay>();

        public TouchDebug(Stage stage)
        {
            this.stage = stage;

            // Capture and non-capture variants of each touch event all route to OnTouch.
            stage.CaptureTouchBegin += OnTouch;
            stage.CaptureTouchEnd += OnTouch;
            stage.CaptureTouchHold += OnTouch;
            stage.CaptureTouchMove += OnTouch;
            stage.CaptureTouchOut += OnTouch;
            stage.CaptureTouchOver += OnTouch;
            stage.CaptureTouchTap += OnTouch;

            stage.TouchBegin += OnTouch;
            stage.TouchEnd += OnTouch;
            stage.TouchHold += OnTouch;
            stage.TouchMove += OnTouch;
            stage.TouchOut += OnTouch;
            stage.TouchOver += OnTouch;
            stage.TouchTap += OnTouch;
        }

        public void Kill()
        {
            stage.CaptureTouchBegin -= OnTouch;
            stage.CaptureTouchEnd -= OnTouch;
            stage.CaptureTouchHold -= OnTouch;
            stage.CaptureTouchMove -= OnTouch;
            stage.CaptureTouchOut -= OnTouch;
            stage.CaptureTouchOver -= OnTouch;
            stage.CaptureTouchTap -= OnTouch;

            stage.TouchBegin -= OnTouch;
            stage.TouchEnd -= OnTouch;
            stage.TouchHold -= OnTouch;
            stage.TouchMove -= OnTouch;
            stage.TouchOut -= OnTouch;
            stage.TouchOver -= OnTouch;
            stage.TouchTap -= OnTouch;

            // Once every handler has been removed, OnTouch no longer runs, so the null stage is
            // not reached.
            this.stage = null;
        }

        private void OnTouch(object sender, TouchEventArgs touchEvent)
        {
            TouchDisplay display = null;
            if (!touchs.ContainsKey(touchEvent.TouchID))
            {
                display = new TouchDisplay();
                display.TouchID = touchEvent.TouchID;
                touchs[touchEvent.TouchID] = display;
                stage.AddChild(display);
            }
            else
            {
                display = touchs[touchEvent.TouchID];
            }

            // Only BEGIN and END change IsDown; any other type keeps the previous pressed state
            // and just moves the marker.
            if (touchEvent.Type == TouchEventArgs.TouchType.BEGIN)
            {
                display.IsDown = true;
            }
            else if (touchEvent.Type == TouchEventArgs.TouchType.END)
            {
                display.IsDown = false;
            }

            display.X = touchEvent.StagePos.X;
            display.Y = touchEvent.StagePos.Y;
        }
    }
}

/*
 * Turns raw touches on a root container, and changes to its menu stack, into events keyed by
 * string IDs. Each touch raises InputEvent and each menu change raises MenusFlowEvent. Both are
 * then repeated on the general UIEvent through SendEvent, which other code can also call directly.
 * IDs are logged only when a debug switch is on.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface.Controls.Menus.Debug;
using static Ixtarex.Engine.UI.Controls.ViewsStackActionArgs<Ixtarex.Engine.UI.Controls.Menu>;

namespace UserInterface.Gofers.Tracking
{
    /// <summary>
    /// 
    /// The UITracker is a Gofer that send events whenever the user is interacting with the UI. 
    /// 
    /// </summary>
    public class UITracker : Gofer
    {
        /// <summary>
        /// Container whose touch events are watched; set once in the constructor.
        /// </summary>
        DisplayObjectContainer root;

        public event EventHandler<UITrackingEventArgs> UIEvent;
        public event EventHandler<MenusFlowUITrackingEventArgs> MenusFlowEvent;
        public event EventHandler<InputUITrackingEventArgs> InputEvent;

        private Ixtarex.Engine.UI.Controls.MenuStack menuStack;
        public Ixtarex.Engine.UI.Controls.MenuStack MenuStack { get => menuStack;
            // Detaches the handler from the previous stack before attaching to the new one, so a
            // replaced stack stops raising events here.
            set 
            {
                if (menuStack != null)
                {
                    menuStack.Change -= OnMenuStackChange;
                }

                menuStack = value;
                menuStack.Change += OnMenuStackChange;
            }
        
        }

        public UITracker(DisplayObjectContainer root)
        {
            this.root = root;

            // Assigning through the property hooks the Change handler.
            MenuStack = root.GetMenusStack();

            AddListeners();
        }

        public void Destroy()
        {
            // Only the touch handlers are removed here; the menu stack handler stays attached.
            RemoveListeners();
        }

        /// <summary>
        /// Public entry for events that are neither touches nor menu changes, such as the
        /// MainMenuReady ID that PopupManager waits for.
        /// </summary>
        public void SendEvent(UITrackingEventArgs eventArgs)
        {
            UIEvent?.Invoke(this, eventArgs);
        }

        private void AddListeners()
        {
            if (root != null)
            {
                root.TouchBegin += OnTouchEvent;
                root.TouchEnd += OnTouchEvent;
                root.TouchHold += OnTouchEvent;
                root.TouchOut += OnTouchEvent;
                root.TouchOver += OnTouchEvent;
                root.TouchTap += OnTouchEvent;
            }
        }

        private void RemoveListeners()
        {
            if (root != null)
            {
                root.TouchBegin -= OnTouchEvent;
                root.TouchEnd -= OnTouchEvent;
                root.TouchHold -= OnTouchEvent;
                root.TouchOut -= OnTouchEvent;
                root.TouchOver -= OnTouchEvent;
                root.TouchTap -= OnTouchEvent;
            }
        }

        private void OnTouchEvent(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // Touches whose target is not an InteractiveObject raise no event.
            var clip = touchEvent.Target as InteractiveObject;
            if (clip == null)
            {
                return;
            }

            var menu = clip.GetParentOfType<Menu>();

            string objName = "";

            if (menu != null)
            {
                // Example: a TAP on clip PlayButton inside menu MainMenu yields
                // InputTAP_MainMenu.PlayButton, which is a key in the sound registry. Outside any
                // menu, only the clip name is used.
                objName = menu.Name + "." + clip.Name;
            }
            else
            {
                objName = clip.Name;
            }

            // Every touch phase (begin, end, hold, out, over, tap) reaches this point. The same ID
            // is built twice, once for the log and once for the args.
            OnEvent(string.Format("Input{0}_{1}", touchEvent.Type, objName));

            var args = new InputUITrackingEventArgs()
            {
                TouchEventArgs = touchEvent,
                TargetMenu = menu,
                TargetClip = clip,
                ID = string.Format("Input{0}_{1}", touchEvent.Type, objName)
            };

            // Input listeners hear the touch before general UIEvent listeners.
            InputEvent?.Invoke(this, args);
            SendEvent(args);
        }

        private void OnMenuStackChange(object sender, ViewsStackActionArgs<Menu> args)
        {
            // Built as Menu plus the action, an underscore and the target menu's name.
            string eventId = string.Format("Menu{0}_{1}", args.Action, args.Target.Name);
            OnEvent(eventId);


            var menuStackEventArgs = new MenusFlowUITrackingEventArgs()
            {
                MenuEventArgs = args,
                ActionType = args.Action,
                Menu = args.Target,
                ID = eventId
            };

            // Flow listeners run before general UIEvent listeners.
            MenusFlowEvent?.Invoke(this, menuStackEventArgs);

            SendEvent(menuStackEventArgs);
        }

        private void OnEvent(string eventId)
        {

            if (DebugSwitches.LogUITrackingEvents)
            {
                Ixtarex.Log.Info(eventId, "UITracker");
            }
        }
    }

    /// <summary>
    /// Base event data. ID is the string subscribers switch on, and Data is a free slot for a
    /// payload.
    /// </summary>
    public class UITrackingEventArgs : System.EventArgs
    {
        public object Data;
        public string ID;
    }

    public class MenusFlowUITrackingEventArgs : UITrackingEventArgs
    {
        public Menu Menu;
        public ActionType ActionType;
        public ViewsStackActionArgs<Menu> MenuEventArgs;
    }

    public class InputUITrackingEventArgs : UITrackingEventArgs
    {
        public TouchEventArgs TouchEventArgs;
        public Menu TargetMenu;
        public InteractiveObject TargetClip;
    }
}

/*
 * Abstract top-level UI container that owns a menu stack, a popup stack and a list of gofers,
 * which are helper objects it creates and points back at itself. Init runs once on the first stage
 * add and builds gofers, then layers. Subclasses override AddGofers and AddLayers to extend this.
 * While on stage it hooks input so the Back key reaches the overridable OnBackButton, and tracker
 * UI events are forwarded to the sound trigger by event ID.
 */
using System;
using System.Collections.Generic;
using Game.Gameplay.Components.Menus;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using UserInterface.Gofers;
using UserInterface.Gofers.Audio;
using UserInterface.Gofers.Flow;
using UserInterface.Gofers.Tracking;
using Ixtarex.Engine.UI.Flash.Text;
using Random = System.Random;
using UserInterface.GameExtensions;
using UserInterface.Controls.Menus.Base;

namespace Ixtarex.UILib.Controls.Containers
{
    public abstract class UIRoot : UILayer, IMenusStackOwner, IGofersNode, IViewsStackOwner<Popup>
    {
        public MainSWFComponent MainSWFComponent => this.GetComponent<MainSWFComponent>();
        
        public SWFComponent SWFComponent => Stage?.Component;

        IEnumerable<IGofer> IGofersNode.Gofers => gofers;

        private List<IGofer> gofers = new List<IGofer>();

        public MenuStack MenuStack {get;}= new MenuStack();

        private InputManager.InputHook inputHook;
        private ViewsStack<Popup> popupStack;
        private PopupManager popupManager;
        private UITracker tracker;
        private SFXTrigger sfxTrigger;

        ViewsStack<Popup> IViewsStackOwner<Popup>.ViewsStack => popupStack;

        public UIRoot()
        {
        }

        protected override void Init()
        {
            base.Init();
            AddGofers();
            AddLayers();
        }

        protected virtual void AddLayers()
        {
        }

        protected virtual void AddGofers()
        {
            // The tracker gets this root as its constructor argument, and its UI events drive the
            // sound trigger through Tracker_UIEvent.
            tracker =this. AddGofer<UITracker>(this);
            tracker.UIEvent += Tracker_UIEvent;

            sfxTrigger =this. AddGofer<SFXTrigger>();
            // Supplies the mapping from tracked event IDs to sound IDs that EventTriggered uses.
            sfxTrigger.EventToSoundID = SFXRegistry.SoundsBinding;

            popupStack =this. AddGofer<PopupStack>();

            // PopupManager must be added after PopupStack and UITracker
            popupManager =this. AddGofer<PopupManager>(popupStack, tracker);
        }

        private void Tracker_UIEvent(object sender, UITrackingEventArgs e)
        {
            sfxTrigger.EventTriggered(e.ID);
        }

        /// <summary>
        /// Returns OnBackButton's result only for a Back key press; every other input returns
        /// false.
        /// </summary>
        private bool OnInput(InputEvent inputEvent)
        {
            if (inputEvent.type == InputManager.InputEventType.Key_Pressed)
            {
                // Relies on Key_Pressed events being KeyboardEvent instances in order to read the
                // key.
                var droidBackKey = (KeyboardEvent)inputEvent;
                if(droidBackKey.key == InputManager.Key.Back)
                {
                    return OnBackButton();
                }
            }
            
            return false;
        }

        /// <summary>
        /// The default returns false; overrides supply the value that OnInput passes back to the
        /// input hook.
        /// </summary>
        protected virtual bool OnBackButton()
        {
            return false;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            // A new hook bound to the stage's world is created on each add and disposed on
            // removal, so each on-stage period has exactly one hook.
            inputHook = new InputManager.InputHook(OnInput, 50, Stage.World);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            inputHook.Dispose();
            inputHook = null;
        }

        public DisplayObject AddLayer(Type layer)
        {
            // Creates an instance of the given runtime type, then names and attaches it through
            // the generic overload.
            DisplayObject child = DisplayObject.Create(layer);
            return this.AddLayer(child);
        }

        public T AddLayer<T>()
            where T : DisplayObjectContainer
        {
            return this.AddLayer(DisplayObject.Create<T>());
        }

        public T AddLayer<T>(T layer)
            where T : DisplayObject
        {
            var type = layer.GetType();
            // Each layer is named after its runtime type, so two layers of the same type end up
            // with the same name.
            layer.Name = type.Name;

            base.AddChild(layer);

            return layer;
        }

        public T AddGofer<T>(params object[] arguments) where T : IGofer
        {
            // SuperActivator builds T with the given constructor arguments. The gofer is then
            // registered in the list and given this root as its Node.
            var gofer = (IGofer) SuperActivator.CreateInstance(typeof(T), arguments);
            gofers.Add(gofer);
            gofer.Node = this;

            return (T) gofer;
        }

        public override void Kill()
        {
            base.Kill();
            
            // Once the root has been detached from its parent, the tracker is destroyed and its
            // reference dropped.
            tracker.Destroy();
            tracker = null;
        }
    }
}

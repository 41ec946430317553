/*
 * Base container that postpones setup until it first reaches the stage and keeps its stage-resize
 * subscription tied to being on stage. Adding it swaps the added handler for a removed handler,
 * subscribes OnResize and runs Init once. Removal reverses the swap, so a later re-add works
 * again.
 */
using System;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

using UserInterface.Gofers.Flow;
using UserInterface.Gofers.Audio;
using UserInterface.Gofers.Tracking;
using UserInterface.Controls.Menus.Base;
using UserInterface.UILib.Input;
using Game.Gameplay;

namespace Ixtarex.UILib.Controls.Containers
{
    public class UILayer : ContainerControl
    {
        public bool IsInitialized { get; private set; } = false;
    
        public UILayer()
        {
            this.Name = this.GetType().Name;

            AddedToStage += OnAddedToStage;
        }

        protected virtual void OnAddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;

            // Unsubscribing first keeps OnResize from being registered twice on the same stage.
            Stage.StageResized -= OnResize;
            Stage.StageResized += OnResize;

            // Init runs only on the first add; later re-adds skip it.
            if (!IsInitialized)
            {
                Init();
                IsInitialized = true;
            }
        }

        protected virtual void Init()
        {
        }

        protected virtual void OnRemovedFromStage(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemovedFromStage;
            AddedToStage += OnAddedToStage;
            Stage.StageResized -= OnResize;
        }

        public virtual void Kill()
        {
            Parent?.RemoveChild(this);
        }

        protected virtual void OnResize(object sender, EventArgs e)
        {
        }
    }
}

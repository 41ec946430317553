/*
 * Attaches this SWF's display root to the main SWF component's stage and shows or hides the root
 * on activation and deactivation. TryAddingRootToMainStage retries from three events: its own root
 * creation, the main SWF's root creation and any component added to the world. Each handler is
 * removed before it may be added again, so repeated attempts do not stack subscriptions.
 */
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace Game.Gameplay.Components.Menus
{
    [Component("UI/SubSWFComponent")]
    public class SubSWFComponent : SWFComponent
    {
        public MainSWFComponent MainSWF
        {
            get
            {
                // The search goes to scene components first, then level components, then any
                // active component.
                MainSWFComponent mainSWFComponent = World?.SceneComponents?.GetComponent<MainSWFComponent>();
                mainSWFComponent = mainSWFComponent
                    ?? World?.LevelComponents?.GetComponent<MainSWFComponent>()
                        ?? World.EnumerateActiveComponents<MainSWFComponent>().FirstOrDefault();

                return mainSWFComponent;
            }
        }
        
        protected override void OnCreate()
        {
            base.OnCreate();
            TryAddingRootToMainStage();
        }

        protected override void OnDestroy()
        {
            // The root is captured before base teardown, so that same object is detached from its
            // parent afterward.
            DisplayObjectContainer oldRoot = root;
            base.OnDestroy();
            oldRoot?.Parent?.RemoveChild(oldRoot);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            if (root != null)
            {
                root.Visible = true;
            }
        }
        
        public override void OnDeactivate()
        {
            if (root != null)
            {
                root.Visible = false;
            }
        }

        private void TryAddingRootToMainStage()
        {
            RootCreated -= OnRoot;
            // Without a root there is nothing to attach yet, so the attempt waits for RootCreated.
            if (root == null)
            {
                RootCreated += OnRoot;
            }
            else
            {
                if (World != null) World.AnyComponentAdded -= OnNewComponent;
                if (MainSWF != null) //we found a main SWF
                {
                    MainSWF.RootCreated -= OnMainSwfRoot;
                    // A main SWF without a stage is not ready, so the attachment waits for its
                    // RootCreated.
                    if (MainSWF.Stage != null) //the Main SWF is fully initialized
                    {
                        MainSWF.Stage.AddChild(root);
                    }
                    else
                    {
                        MainSWF.RootCreated += OnMainSwfRoot;
                    }
                }
                else //we haven't found any main SWF, register for future additions too.
                {
                    // No main SWF exists yet, so every component added to the world triggers
                    // another attempt.
                    if (World != null) World.AnyComponentAdded += OnNewComponent;
                }
            }
        }

        private void OnRoot(object sender, System.EventArgs e)
        {
            TryAddingRootToMainStage();
        }

        private void OnMainSwfRoot(object sender, System.EventArgs e)
        {
            (sender as Ixtarex.Engine.SWFComponent).RootCreated -= OnMainSwfRoot;
            TryAddingRootToMainStage();
        }

        private void OnNewComponent(Component e)
        {
            TryAddingRootToMainStage();
        }
    }
}

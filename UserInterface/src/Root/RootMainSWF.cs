/*
 * Keeps the stage's UI roots in a fixed order and builds the main SWF root's own layers. Whenever
 * a child is added to the stage, all children are re-sorted by their type's position in RootOrder,
 * so RootGameplay comes before RootMeta, which comes before RootMainSWF. The menus layer is always
 * added; the debug layer is added only when a DebugComponent is found and enabled.
 */
using System;
using System.Collections.Generic;
using Game.Components.Debug;
using Game.Gameplay.Components.Menus;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls.Menus;
using UserInterface.Controls.Menus.Debug;
using UserInterface.GameExtensions;
using UserInterface.Root.Layers;
using UserInterface.Services;

namespace UserInterface.Root
{
    /// <summary>
    /// MainSWF UI, contains all layers used by the MainSWF
    /// </summary>
    public class RootMainSWF : Ixtarex.UILib.Controls.Containers.UIRoot
    {
        #region Private fields

        private DebugLayer debugLayer;

        private MenusLayer menusLayer;
        #endregion

        #region Public Properties
        public MainSWFComponent MainSWF => this.GetComponent<MainSWFComponent>();
        /// <summary>
        /// False when no DebugComponent is found.
        /// </summary>
        public bool DebugEnabled => this.GetComponent<DebugComponent>()?.Enabled ?? false;
        #endregion

        /// <summary>
        /// Set the Root order
        /// </summary>
        public List<Type> RootOrder = new List<Type> { typeof(RootGameplay), typeof(RootMeta), typeof(RootMainSWF) };

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // Hooked while this root is on the stage and removed again in OnRemovedFromStage.
            Stage.ChildAdded += OnRootAdded;

            Name = "RootMainSWF";
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            Stage.ChildAdded -= OnRootAdded;
        }

        private void OnRootAdded(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
        {
            // Detached during the sort so that, should the reorder raise ChildAdded, this handler
            // does not run inside itself.
            Stage.ChildAdded -= OnRootAdded;

            SortRoots();
            Stage.ChildAdded += OnRootAdded;
        }

        private void SortRoots()
        {
            Stage.SortChildren(new RootComparer(RootOrder));
        }

        protected override void AddLayers()
        {
            base.AddLayers();

            menusLayer = AddLayer<MenusLayer>();

            if (DebugEnabled)
            {
                debugLayer = AddLayer<DebugLayer>();
            }
        }

        private class RootComparer : System.Collections.Generic.IComparer<DisplayObject>
        {
            public List<Type> RootOrder { get; set; }

            public RootComparer(List<Type> rootOrder)
            {
                this.RootOrder = rootOrder;
            }

            /// <summary>
            /// Orders by index in RootOrder. Example: RootMainSWF at index 2 against RootGameplay
            /// at index 0 returns 1, so it sorts after; a type not in the list gets index -1 and
            /// sorts before every listed one; equal indexes return 0.
            /// </summary>
            public int Compare(DisplayObject x, DisplayObject y)
            {
                var xType = x.GetType();
                var yType = y.GetType();

                if (RootOrder.IndexOf(xType) > RootOrder.IndexOf(yType))
                    return 1;
                else if(RootOrder.IndexOf(xType) < RootOrder.IndexOf(yType))
                    return -1;

                return 0;
            }
        }
    }
}

/*
 * Adds a "DEBUG" button at the top right, a "BROWSE" button at the top centre and a dynamic debug
 * menu on a layer with mouse input turned off. While the layer is on stage, a tap handler checks
 * which button was hit and toggles the matching menu on the menu stack. Init must run before the
 * layer is added to stage, because OnAddedToStage and OnTap use the buttons it creates.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.UILib.Controls.Containers;
using UserInterface.Controls.Buttons;
using UserInterface.Controls.Images;
using UserInterface.Controls.Menus.Debug;
using UserInterface.Controls.Menus.Debug.FileBrowser;
using Button = Ixtarex.Engine.UI.Controls.Button;

namespace UserInterface.Root.Layers
{
	public class DebugLayer : UILayer
	{
		#region Instance fields
		
		public Button DebugMenuButton { get; set; }
		public Button FileBrowserMenuButton { get; set; }

		#endregion

		public DebugLayer()
		{
			MouseEnabled = false;
		}

		#region Methods

		protected override void OnAddedToStage(object sender, System.EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			
			// The handler is removed again in OnRemovedFromStage, so adding and removing the layer
			// several times leaves one subscription.
			TouchTap += OnTap;

            // The &= can only hide the button: if the switch is off it becomes invisible, and if
            // it was already hidden it stays hidden.
            FileBrowserMenuButton.Visible &= DebugSwitches.ShowFileBrowserButton;
		}

		protected override void OnRemovedFromStage(object sender, System.EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
            TouchTap -= OnTap;
		}

		protected override void Init()
		{
			base.Init();
			
			ReflectionDebugMenuData reflectionDebugMenuData = ReflectionDebugMenuData.Instance;

            DebugMenuButton = new DebugButton { Name = "DebugMenuButton", Label = "DEBUG" };
			AddChild(DebugMenuButton);
			DebugMenuButton.SetAnchors(VerticalAnchor.Top, 0, HorizontalAnchor.Right, 0);
			
            FileBrowserMenuButton = new DebugButton { Name = "FileBrowserMenuButton", Label = "BROWSE" };
			AddChild(FileBrowserMenuButton);
			FileBrowserMenuButton.SetAnchors(VerticalAnchor.Top, 0, HorizontalAnchor.Center, 0);
            FileBrowserMenuButton.Visible = DebugSwitches.ShowFileBrowserButton;
			
			AddChild(DisplayObject.Create<DebugDynamicMenu>());
		}

		private void OnTap(object sender, TouchEventArgs touchEvent)
		{
            // Visibility is read from the switch again on every tap, so a changed switch shows up
            // after the next tap anywhere on the layer.
            FileBrowserMenuButton.Visible = DebugSwitches.ShowFileBrowserButton;
			MenuStack menuStack = this.GetMenusStack();

			// Each branch toggles: a missing menu is pushed; otherwise the top of the stack is
			// popped. With no menu stack a tap does nothing.
			if (touchEvent.Target == DebugMenuButton)
			{
				if (menuStack != null)
				{
					if (menuStack.GetMenuByType(typeof(Controls.Menus.Debug.DebugMenu)) == null)
					{
						menuStack.Push(typeof(Controls.Menus.Debug.DebugMenu));
					}
					else
					{
						menuStack.Pop();
					}
				}
			}
			else if (touchEvent.Target == FileBrowserMenuButton)
			{
				if (menuStack != null)
				{
					if (menuStack.GetMenuByType(typeof(FileBrowserMenu)) == null)
					{
						menuStack.Push(typeof(FileBrowserMenu));
					}
					else
					{
						menuStack.Pop();
					}
				}
			}
		}
		#endregion
	}
}

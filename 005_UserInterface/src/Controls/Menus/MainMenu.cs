using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Menus.Base;
using UserInterface.Gofers;
using UserInterface.Gofers.Tracking;

namespace UserInterface.Controls.Menus
{
	/// <summary>
	/// The home of the menus screen. Each time it comes on top it tells the tracker
	/// "LogoAppears" and "MainMenuReady" (the popup manager then shows the popups that are due);
	/// its play button leads to the stage selection.
	/// </summary>
	[UIAsset("./Menus/Templates/Menus/MainMenu.ui")]
	public class MainMenu : BaseMenu
	{
		public BaseButton PlayButton => GetChildByName("PlayButton") as BaseButton;

		public MainMenu()
		{
		}

		public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnFocusIn(actionArgs);

			UITracker tracker = this.GetGofer<UITracker>();
			tracker?.SendEvent(new UITrackingEventArgs { ID = "LogoAppears" });
			tracker?.SendEvent(new UITrackingEventArgs { ID = "MainMenuReady" });
		}

		protected override void OnButton(Button target)
		{
			base.OnButton(target);

			if (target == PlayButton)
			{
				MenuStack.Push(typeof(StageSelection));
			}
		}
	}
}

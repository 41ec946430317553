using System.Threading.Tasks;
using Game.Player;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Menus.Base;
using UserInterface.Gofers;
using UserInterface.Gofers.Tracking;

namespace UserInterface.Controls.Menus
{
	/// <summary>
	/// The home of the menus screen. Each time it comes on top it tells the tracker
	/// "LogoAppears", and "MainMenuReady" once the player's profile is loaded (the popup manager
	/// then shows the popups that are due on it); its play button leads to the stage selection.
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
			Ready(tracker).FireAndForgetTask();
		}

		private async Task Ready(UITracker tracker)
		{
			await Stage.World.GetProfileManager().GetUserComponentAsync<PlayerProfileComponent>(Stage.World.LevelCancellationToken);
			if (MenuStack?.Top == this)
			{
				tracker?.SendEvent(new UITrackingEventArgs { ID = "MainMenuReady" });
			}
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

/*
 * Switches to the main menu level and raises MenuRequest with the chosen menu level once the scene
 * has loaded. GoToMainMenu records the menu, subscribes to the world's LoadedScene and asks the
 * stage list to load the level path. The handler unsubscribes itself before notifying, so each
 * request triggers one notification.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.World;
using Ixtarex.Util;

namespace Game.Gameplay.Components.Menus
{
	[Component ("UI/MainSWFComponent")]
	public class MainSWFComponent : SWFComponent
	{
		public EventHandler <SWFEventArgs> MenuRequest;

		[System.ComponentModel.Category("Menus Levels")]
		public MenuLevel MenuLevel { get; set; } = new MenuLevel();

		public void GoToMainMenu(MenuLevel.MenuName menuName = MenuLevel.MenuName.Default)
		{
			// Passing Default keeps whatever menu was already set.
			if (menuName != MenuLevel.MenuName.Default)
			{
				MenuLevel.Menu = menuName;
			}

			StageListComponent stageListComponent = GameApplication.Instance.World.SceneComponents.GetComponent<StageListComponent>();
			// Removing before adding stops repeated calls from stacking handlers, so one load
			// raises MenuRequest once.
			GameApplication.Instance.World.LoadedScene -= OnMainMenuLevelLoaded;
			GameApplication.Instance.World.LoadedScene += OnMainMenuLevelLoaded;
			stageListComponent.LoadLevel(MenuLevel.LevelPath);
		}

		private void OnMainMenuLevelLoaded(object sender, LoadingEventArgs e)
		{
			GameApplication.Instance.World.LoadedScene -= OnMainMenuLevelLoaded;
			MenuRequest?.Invoke(this, new SWFEventArgs(MenuLevel));
		}

	}

	public class SWFEventArgs : EventArgs
	{
		public MenuLevel MenuLevel { get; }

		public SWFEventArgs(MenuLevel menuLevel)
		{
			MenuLevel = menuLevel;
		}
	}

	public class MenuLevel
	{
		[FileName("Level Path", "*.level")]
		public string LevelPath { get; set; }
		public MenuName Menu { get; set; }

		public enum MenuName
		{
			Default,
			Main,
			StageSelection
		}
	}
}

/*
 * Root of the menu UI. AddLayers puts in a stretched background image, then the menus layer, top
 * bar, bottom navigation and popup layer. The first time the root is added to stage, Start
 * subscribes to gameplay start and end, to menu requests from the main SWF component and to menu
 * stack changes, then pushes the first menu; removal calls End to unsubscribe. Gameplay start
 * clears the menus and hides the background, and gameplay end brings back the main menu. Every
 * stack change shows or hides the top bar and navigation according to the top menu.
 */
using System;
using System.Linq;
using Game.Gameplay;
using Game.Gameplay.Components.Menus;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.UILib.Controls.Containers;
using UserInterface.Controls.Containers;
using UserInterface.Controls.Menus.Popups;
using UserInterface.Root.Layers;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using ImageSprite = Ixtarex.Engine.UI.Sprites.ImageSprite;
using Menu = Ixtarex.Engine.UI.Controls.Menu;

namespace UserInterface.Root
{
	public class RootMeta : UIRoot
	{
		#region Instance fields

		private MenusLayer menusLayer;
		private PopupLayer popupLayer;
		
		private TopBar topBar;
		private MainMenuButtons mainNavigation;
		private ImageSprite BackgroundSprite;
		/// <summary>
		/// Keeps OnAddedToStage from calling Start again while the root is already started.
		/// </summary>
		public bool IsStarted { get; private set; } = false;

		/// <summary>
		/// Set while the exit prompt is open, so repeated back presses do not open a second prompt.
		/// </summary>
		private bool isExitPromptShown = false;
		
		public RootMeta()
		{ }

		#endregion

		#region Methods

		protected override void Init()
		{
			base.Init();
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			Name = "RootMeta";
			
			if (!IsStarted)
			{
				Start();
			}
		}
		
		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
			End();
		}
		
		protected override void AddLayers()
		{
			base.AddLayers();

			BackgroundSprite = new ImageSprite($"./Menus/Textures/Loaded/Background/MenusBackground.png");
			// The image is treated as a 1440 by 2560 area for both anchoring and image bounds,
			// then stretched over the whole root.
			BackgroundSprite.AnchorBounds = BackgroundSprite.ImageBounds = new Rectangle(0, 0, 1440, 2560);
			BackgroundSprite.ScaleMode = ScaleMode.StretchToFit;
			BackgroundSprite.HAnchor = HorizontalAnchor.Stretch;
			BackgroundSprite.VAnchor = VerticalAnchor.Stretch;
			// The background is a plain child added before any layer, and it is hidden only while
			// gameplay runs.
			AddChild(BackgroundSprite);
			
			menusLayer = AddLayer<MenusLayer>();

			topBar = AddLayer<TopBar>();
			mainNavigation = AddLayer<MainMenuButtons>();

			popupLayer = AddLayer<PopupLayer>();
			
			topBar.Visible = true;
		}
		
		/// <summary>
		/// SequencerComponent rooted above UI layers
		/// </summary>
		private SequencerComponent SequencerComponent
			=> GameApplication.Instance?.World?.LevelComponents?.GetComponents<SequencerComponent>().FirstOrDefault();

		/// <summary>
		/// GameplayManagerComponent rooted above UI layers
		/// </summary>
		private GameplayManagerComponent GameplayManager
			=> GameApplication.Instance?.World?.LevelComponents?.GetComponent<GameplayManagerComponent>();

		public void Start()
		{
			// GameplayManager looks up the level components on each access. The handlers are
			// removed before being added, so calling Start twice without End still registers each
			// one once.
			if (GameplayManager != null)
			{
				GameplayManager.OnGameplayStarted -= GameplayManager_OnStartGame;
				GameplayManager.OnGameplayEnded -= GameplayManager_OnEndGame;
				
				GameplayManager.OnGameplayStarted += GameplayManager_OnStartGame;
				GameplayManager.OnGameplayEnded += GameplayManager_OnEndGame;
			}

			if (MainSWFComponent != null)
			{
				MainSWFComponent.MenuRequest += OnMainSWFMenuRequest;
			}

			MenuStack.Change += OnMenuStackChange;

			// PushMenuByMenuName always returns true, so the main menu fallback is used only when
			// no main SWF component exists.
			if (!PushMenuSpecifiedByMainSWFComponent())
			{
				MenuStack.Push(typeof(Controls.Menus.MainMenu));
			}

			IsStarted = true;
		}

		public void End()
		{
			if (GameplayManager != null)
			{
				GameplayManager.OnGameplayStarted -= GameplayManager_OnStartGame;
				GameplayManager.OnGameplayEnded -= GameplayManager_OnEndGame;
			}

			if (MainSWFComponent != null)
			{
				MainSWFComponent.MenuRequest -= OnMainSWFMenuRequest;
			}

			MenuStack.Change -= OnMenuStackChange;

			IsStarted = false;
		}

		private bool PushMenuSpecifiedByMainSWFComponent()
		{
			if (MainSWFComponent == null)
			{
				return false;
			}

			return PushMenuByMenuName(MainSWFComponent.MenuLevel.Menu);
		}

		private bool PushMenuByMenuName(MenuLevel.MenuName menuName)
		{
			// Main and any unlisted value push only the main menu; StageSelection pushes the main
			// menu below it so that going back returns there.
			switch (menuName)
			{
				case MenuLevel.MenuName.Main:
					break;
				case MenuLevel.MenuName.StageSelection:
					MenuStack.Push(typeof(Controls.Menus.MainMenu));
					MenuStack.Push(typeof(Controls.Menus.StageSelection));
					return true;
			}
			
			MenuStack.Push(typeof(Controls.Menus.MainMenu));
			return true;
		}

		private void OnMainSWFMenuRequest(object sender, SWFEventArgs e)
		{
			//I need to get rid of the main menu in between
			MenuStack.PopAll();

			// The stack was cleared first, so the requested menu replaces the whole stack instead
			// of stacking on top.
			PushMenuByMenuName(e.MenuLevel.Menu);
		}

		#region Gameplay Events

		private void GameplayManager_OnStartGame(object sender, EventArgs e)
		{
			// Gameplay takes the whole screen: all menus are removed and the background is hidden
			// until the end handler restores both.
			MenuStack.PopAll();
			BackgroundSprite.Visible = false;
		}

		private void GameplayManager_OnEndGame(object sender, GameplayEndedEventArgs e)
		{
			MenuStack.Push(typeof(Controls.Menus.MainMenu));
			BackgroundSprite.Visible = true;
		}

		#endregion

		private void OnMenuStackChange(object sender, ViewsStackActionArgs<Menu> args)
		{
			MenuStack stack = (MenuStack) sender;
			// Top is the menu left on top after the change, whether the change was a push or a
			// pop.
			Menu poppedMenu = stack.Top;

			// A top menu that is not an IFullScreenMenu hides neither bar, so both are shown.
			var isHidingTopBar = (poppedMenu as Controls.Menus.Base.IFullScreenMenu)?.IsHidingTopBar ?? false;
			var isHidingBottomNavigation = (poppedMenu as Controls.Menus.Base.IFullScreenMenu)?.IsHidingBottomNavigation ?? false;
			
			if (isHidingTopBar)
			{
				topBar.Hide();
			}
			else
			{
				topBar.Show();
			}
			
			if (isHidingBottomNavigation)
			{
				mainNavigation.Hide();
			}
			else
			{
				mainNavigation.Show();
			}
		}

		#endregion

		protected override bool OnBackButton()
		{
			// Back pops menus until one is left; the last menu is never popped here and leads to
			// the exit prompt.
			if (MenuStack.Count > 1)
			{
				MenuStack.Pop();
				return true;
			}

			if (!isExitPromptShown)
			{
				isExitPromptShown = true;
				this.Confirm("Do you want to exit the application?", OnConfirmExit);
				return true;
			}

			// Returning false while the prompt is open reports that this root did not handle the
			// press.
			return false;
		}

		private void OnConfirmExit(object sender, Prompt.PromptEventArgs e)
		{
			// Clearing the flag and detaching the handler let a later back press open a fresh
			// prompt; the exit happens only if the user confirmed.
			isExitPromptShown = false;
			(sender as Prompt).Confirm -= OnConfirmExit;
			
			if (e.Confirmed)
			{
				ExitApplication();
			}
		}

		private void ExitApplication()
		{
			var deviceEventDispatcherComponent = Stage?.World?.GetGlobalComponent<DeviceEventDispatcherComponent>();
			// When the stage, world or dispatcher component is missing, nothing happens.
			deviceEventDispatcherComponent?.ExitApplication(false);
		}
	}
}

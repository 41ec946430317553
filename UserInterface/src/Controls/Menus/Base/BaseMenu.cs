using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Controls.Menus.Base
{
	/// <summary>
	/// Base of the game's menus. A menu is named after its type, so tracked IDs read
	/// "InputTAP_MainMenu.PlayButton". Its own children are built once, when it first joins a
	/// stage and before its first layout (InitChildren); a tap on one of its buttons reaches
	/// OnButton; coming on top of its stack plays PlayFocusInAnim.
	/// </summary>
	public class BaseMenu : Menu
	{
		private bool childrenInitialized = false;

		/// <summary>
		/// The stack of the nearest owner up the display tree; null while the menu is not in one.
		/// </summary>
		public MenuStack MenuStack => this.GetMenusStack();

		public BaseMenu()
		{
			Name = GetType().Name;

			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		protected virtual void OnAddedToStage(object sender, EventArgs e)
		{
			InitChildrenOnce();

			// Removing before adding keeps one handler when the menu comes back on stage.
			TouchTap -= OnMenuTap;
			TouchTap += OnMenuTap;
		}

		protected virtual void OnRemovedFromStage(object sender, EventArgs e)
		{
			TouchTap -= OnMenuTap;
		}

		/// <summary>
		/// Builds the children that the menu makes in code; runs once.
		/// </summary>
		protected virtual void InitChildren()
		{
		}

		private void InitChildrenOnce()
		{
			if (!childrenInitialized)
			{
				childrenInitialized = true;
				InitChildren();
			}
		}

		public override void UpdateLayout()
		{
			InitChildrenOnce();
			base.UpdateLayout();
		}

		public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnFocusIn(actionArgs);
			PlayFocusInAnim();
		}

		protected virtual void PlayFocusInAnim()
		{
		}

		/// <summary>
		/// Called with the button that a tap inside this menu hit (the tapped object or the nearest
		/// button above it).
		/// </summary>
		protected virtual void OnButton(Button target)
		{
		}

		private void OnMenuTap(object sender, TouchEventArgs touchEvent)
		{
			for (DisplayObject target = touchEvent.Target as DisplayObject; target != null && target != this; target = target.Parent)
			{
				if (target is Button button)
				{
					OnButton(button);
					return;
				}
			}
		}
	}
}

using System;
using Game;
using Game.Gameplay;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Menus.Base;
using UserInterface.GameExtensions;
using UserInterface.Gofers;
using UserInterface.Gofers.Tracking;

namespace UserInterface.Controls.Menus
{
	/// <summary>
	/// Shows the bot opponent that the characters component picked for the chosen dancer, then
	/// loads the current stage after LoadDelay milliseconds. The back button returns to the
	/// character selection before that.
	/// </summary>
	[UIAsset("./Menus/Templates/Menus/VersusScreen.ui")]
	public class VersusScreen : BaseMenu, IFullScreenMenu
	{
		/// <summary>
		/// Milliseconds, counted down by dt.TotalMilliseconds in Advance.
		/// </summary>
		public const float LoadDelay = 2000;

		public Textended OpponentNameField => GetChildByName("OpponentNameField") as Textended;

		public BaseButton BackButton => GetChildByName("BackButton") as BaseButton;

		private double timeBeforeLoading;

		public bool IsHidingTopBar => true;

		public bool IsHidingBottomNavigation => true;

		public StageListComponent StageListComponent => this.GetComponent<StageListComponent>();

		public VersusScreen()
		{
		}

		public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			this.GetGofer<UITracker>()?.SendEvent(new UITrackingEventArgs { ID = "VersusMenuPlayerAppears" });

			Player opponent = this.GetOpponent();
			// With no opponent the name field is left empty.
			OpponentNameField.Text = opponent != null ? this.GetPlayerName(opponent) : "";

			this.GetGofer<UITracker>()?.SendEvent(new UITrackingEventArgs { ID = "OpponentRevealed" });

			// Reset on every push, so returning to this screen restarts the full wait.
			timeBeforeLoading = LoadDelay;
			NeedsAdvance = true;
		}

		public override void OnPop(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnPop(actionArgs);

			// Stops the countdown, so leaving with the back button before the delay ends means the
			// stage never loads.
			NeedsAdvance = false;
		}

		public override void Advance(ref TimeSpan dt)
		{
			// The base advance runs even when the countdown is stopped.
			base.Advance(ref dt);

			if (!NeedsAdvance)
			{
				return;
			}

			// At 16 ms per frame the stage loads on the 125th frame.
			timeBeforeLoading -= dt.TotalMilliseconds;
			if (timeBeforeLoading <= 0)
			{
				// Cleared before loading, so the stage is loaded only once even if Advance runs
				// again.
				NeedsAdvance = false;
				// Without the component nothing loads, and the countdown stays stopped.
				StageListComponent?.LoadStage(StageListComponent.CurrentStageId);
			}
		}

		protected override void OnButton(Button target)
		{
			base.OnButton(target);

			if (target == BackButton)
			{
				MenuStack.Pop();
			}
		}
	}
}

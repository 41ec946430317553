using System;
using Game.Gameplay;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Containers;
using UserInterface.Controls.Menus.Base;
using UserInterface.GameExtensions;
using UserInterface.Gofers;
using UserInterface.Gofers.Tracking;

namespace UserInterface.Controls.Menus
{
	/// <summary>
	/// The end of a battle: the player's card and the opponent's (score, trophies won or lost,
	/// the winner celebrated), a rematch button and a button back to the menus. Pushed with the
	/// GameplayEndedEventArgs of the battle; the owner of the stack hears Restart, Exit, and Pop
	/// when the screen leaves its stack.
	/// </summary>
	[UIAsset("./Menus/Templates/Menus/ResultScreen.ui")]
	public class ResultScreen : BaseMenu, IFullScreenMenu
	{
		private PlayerScoreControl PlayerScore;
		private PlayerScoreControl OpponentScore;
		private BaseButton RestartButton;
		private BaseButton ExitButton;

		public event EventHandler Pop;
		public event EventHandler Restart;
		public event EventHandler Exit;

		public GameplayEndedEventArgs Result { get; private set; }

		public bool IsHidingTopBar => true;

		public bool IsHidingBottomNavigation => true;

		public ResultScreen()
		{
		}

		/// <summary>
		/// The two cards are built from their own layout, the player's on the left and the
		/// opponent's on the right.
		/// </summary>
		protected override void InitChildren()
		{
			base.InitChildren();

			PlayerScore = Create<PlayerScoreControl>();
			PlayerScore.X = 40;
			PlayerScore.Y = 500;
			AddChild(PlayerScore);

			OpponentScore = Create<PlayerScoreControl>();
			OpponentScore.X = 580;
			OpponentScore.Y = 500;
			AddChild(OpponentScore);
		}

		public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			Result = args.Length > 0 ? args[0] as GameplayEndedEventArgs : null;

			var gameplayManager = this.GetComponent<GameplayManagerComponent>();
			SetCard(PlayerScore, gameplayManager?.Player);
			SetCard(OpponentScore, gameplayManager?.Opponent);
		}

		public override void OnPop(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnPop(actionArgs);

			Pop?.Invoke(this, EventArgs.Empty);
		}

		private void SetCard(PlayerScoreControl card, Player player)
		{
			if (card == null || player == null)
			{
				return;
			}

			card.SetData(player);
			// A draw has no winner, so neither card celebrates.
			card.HasWon = Result != null && Result.Winner == player;
		}

		protected override void OnButton(Button target)
		{
			base.OnButton(target);

			if (target == RestartButton)
			{
				// The owner restarts while it still listens; leaving the stack then detaches it.
				Restart?.Invoke(this, EventArgs.Empty);
				MenuStack?.Pop();
			}
			else if (target == ExitButton)
			{
				this.GetGofer<UITracker>()?.SendEvent(new UITrackingEventArgs { ID = "ResultScreenExit" });
				Exit?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}

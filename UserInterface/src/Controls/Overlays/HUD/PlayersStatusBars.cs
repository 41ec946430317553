/*
 * Keeps the battle's two status bars in step with the game: each dancer's name, score and stamina.
 * Start subscribes to the gameplay manager's stamina changes and the scoring component's score
 * changes. It then records each dancer's stamina at that moment and writes the names. Every event
 * redraws both bars from the current scores and stamina. End detaches both handlers, and the bars
 * stop following the battle.
 */
using System;
using Game.Gameplay;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.GameExtensions;

namespace UserInterface.Controls.Overlays.HUD
{
	/// <summary>
	/// The two dancers' bars at the top of the HUD: name, score and stamina of the player (left)
	/// and of the opponent (right). Start fills them from the players of the battle and follows
	/// the score and stamina changes until End.
	/// </summary>
	public class PlayersStatusBars : ContainerControl
	{
		/// <summary>
		/// Stamina at Start, used as the divisor that turns current stamina into a fraction of a
		/// full bar.
		/// </summary>
		private float playerStartStamina;
		private float opponentStartStamina;

		GameplayManagerComponent gameplayManager;
		GameplayManagerComponent GameplayManager => (this as DisplayObject).GetComponent(ref gameplayManager);

		ScoringComponent scoring;
		ScoringComponent Scoring => (this as DisplayObject).GetComponent(ref scoring);

		public Textended PlayerNameTextfield => GetChildByName("PlayerNameTextfield") as Textended;
		public Textended PlayerScoreTextfield => GetChildByName("PlayerScoreTextfield") as Textended;
		public ProgressBar PlayerStaminaBar => GetChildByName("PlayerStaminaBar") as ProgressBar;
		public Textended OpponentNameTextfield => GetChildByName("OpponentNameTextfield") as Textended;
		public Textended OpponentScoreTextfield => GetChildByName("OpponentScoreTextfield") as Textended;
		public ProgressBar OpponentStaminaBar => GetChildByName("OpponentStaminaBar") as ProgressBar;

		public PlayersStatusBars()
		{
		}

		public void Start()
		{
			// Detaching first keeps a repeated Start from attaching each handler twice.
			End();

			if (GameplayManager == null)
			{
				// Without a gameplay manager nothing is followed, and the bars keep whatever they
				// showed before.
				return;
			}

			GameplayManager.OnStaminaChanged += OnStaminaChanged;

			if (Scoring != null)
			{
				Scoring.ScoreChanged += OnScoreChanged;
			}

			// Stamina only goes down during a battle, so the stamina at the start fills the bar.
			playerStartStamina = GameplayManager.Player?.Stamina ?? 0;
			opponentStartStamina = GameplayManager.Opponent?.Stamina ?? 0;

			if (PlayerNameTextfield != null && GameplayManager.Player != null)
			{
				PlayerNameTextfield.Text = GameplayManager.Player.DisplayedName;
			}

			if (OpponentNameTextfield != null && GameplayManager.Opponent != null)
			{
				OpponentNameTextfield.Text = GameplayManager.Opponent.DisplayedName;
			}

			UpdateBars();
		}

		public void End()
		{
			if (GameplayManager != null)
			{
				GameplayManager.OnStaminaChanged -= OnStaminaChanged;
			}

			if (Scoring != null)
			{
				Scoring.ScoreChanged -= OnScoreChanged;
			}
		}

		private void OnStaminaChanged(object sender, GameplayStaminaEventArgs e)
		{
			UpdateBars();
		}

		private void OnScoreChanged(object sender, ScoreChangedEventArgs e)
		{
			UpdateBars();
		}

		private void UpdateBars()
		{
			// Both bars are redrawn on any event, since the handlers do not look at which dancer
			// changed.
			UpdateBar(GameplayManager.Player, playerStartStamina, PlayerScoreTextfield, PlayerStaminaBar);
			UpdateBar(GameplayManager.Opponent, opponentStartStamina, OpponentScoreTextfield, OpponentStaminaBar);
		}

		private void UpdateBar(Player player, float startStamina, Textended scoreTextfield, ProgressBar staminaBar)
		{
			if (player == null)
			{
				return;
			}

			if (scoreTextfield != null)
			{
				// The "00" format pads to at least two digits: 7 shows as "07", 123 as "123".
				scoreTextfield.Text = (Scoring?.GetScore(player.Id) ?? 0).ToString("00");
			}

			if (staminaBar != null)
			{
				// Negative stamina counts as zero, and a start of zero gives an empty bar rather
				// than a division by zero; for example, a start of 50 with 20 left gives 0.4.
				staminaBar.Value = startStamina > 0 ? Math.Max(player.Stamina, 0f) / startStamina : 0f;
			}
		}
	}
}

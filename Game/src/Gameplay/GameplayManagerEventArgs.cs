/*
 * Event argument types that carry gameplay outcomes to listeners: beat action results, character
 * swaps, stamina changes and the end of a match.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using Game.Analytics;
using Game.Player;

namespace Game.Gameplay
{
    #region Event Args
    public class BeatActionGameplayEventArgs : EventArgs
    {
        public BeatActionEventArgs BeatActionEvent { get; set; }
        public Player Player { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned.
        /// </summary>
        public int CurrentNoteStreak { get; set; }

        /// <summary>
        /// True only when a result exists and is invalid; with no result yet, the combo does not
        /// count as ended.
        /// </summary>
        public bool ComboEnded
        {
            get
            { return BeatActionEvent.Result != null ? !BeatActionEvent.Result.IsValid : false; }
        }

        public BeatActionGameplayEventArgs(BeatActionEventArgs actionEvent, Player player)
        {
            BeatActionEvent = actionEvent;
            Player = player;
        }
    }

    public class CharacterSwitchEventArgs : EventArgs
    {
        public Player CharacterOn { get; private set; }
        public Player CharacterOff { get; private set; }
        public int SwitchCount { get; private set; }
        /// <summary>
        /// Switches left after this one, computed by the duel manager as the maximum minus the
        /// count done.
        /// </summary>
        public int RemainingCount { get; private set; }

        public CharacterSwitchEventArgs(Player characterOn, Player characterOff, int switchCount, int remainingCount)
        {
            CharacterOn = characterOn;
            CharacterOff = characterOff;
            SwitchCount = switchCount;
            RemainingCount = remainingCount;
        }
    }

    public class GameplayStaminaEventArgs : EventArgs
    {
        public int StaminaDelta { get; private set; }
        public Player Player { get; private set; }
        /// <summary>
        /// Read from the live Player, so it reflects stamina when checked, not when the event was
        /// raised.
        /// </summary>
        public bool IsGameOver { get { return Player.Stamina <= 0; } }

        public GameplayStaminaEventArgs(int deltaStamina, Player player)
        {
            StaminaDelta = deltaStamina;
            Player = player;
        }
    }

    public class GameplayEndedEventArgs : EventArgs
    {
        public Player Winner { get; private set; }
        public Player Loser { get; private set; }
        /// <summary>
        /// A null winner is what marks a draw.
        /// </summary>
        public bool IsDraw { get { return Winner == null; } }

        public GameplayEndedEventArgs(Player winner, Player loser)
        {
            Winner = winner;
            Loser = loser;
        }
    }
    #endregion
}

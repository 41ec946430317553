/*
 * Per-dancer profile record holding level, lock state and win/loss counters. UpdateVictoryHistory
 * counts one game result and returns a win ratio that stays finite when either counter is zero.
 */
using Ixtarex.Engine;

namespace Game
{
    public class DancerProfileData
    {
        public string Id { get; set; }
        public int Level { get; set; } = 1; // need save
        public bool Locked { get; set; } = true; // need save

        public int TimesPlayed { get; set; }
        public int TimesWon { get; set; }
        public int TimesLost { get; set; }

		public DancerProfileData() { }
        public DancerProfileData( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Counts a win when the winner is a player, otherwise a loss when the loser is a player;
        /// if neither side is a player, or both are null, no counter moves. Example: 3 wins and 0
        /// losses returns 3; 0 wins and 4 losses returns 0.25; 6 wins and 4 losses returns 1.5; 0
        /// and 0 returns 0.
        /// </summary>
        public float UpdateVictoryHistory(Game.Gameplay.GameplayEndedEventArgs e)
        {
            if(e.Winner?.IsPlayer == true)
            {
                TimesWon++;
            }
            else if (e.Loser?.IsPlayer == true)
            {
                TimesLost++;
            }

            // Formula: TimesWon / TimesLost, or 1/TimesLost if the profile has WON=0, or TimesWon if the profile LOST=0
            if (TimesLost == 0)
            {
                return (float)TimesWon;
            }
            else if (TimesWon == 0)
            {
                return 1.0f / (float)TimesLost;
            }

            return (float)TimesWon / (float)TimesLost;
        }
    }
}

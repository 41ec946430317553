/*
 * Event data that pairs a score and a notes streak with the id of the player they belong to, all
 * filled through the constructor.
 */
using System;

namespace Game.Gameplay
{
    public class ScoreChangedEventArgs : EventArgs
    {
        public int Score { get; set; }
        public int NotesStreak { get; set; }
        public string PlayerId { get; set; }

        public ScoreChangedEventArgs(int score, int notesStreak, string playerId)
        {
            Score = score;
            NotesStreak = notesStreak;
            PlayerId = playerId;
        }
    }
}

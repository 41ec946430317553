/*
 * Reports a player's new total score; ScoringComponent fills Notes with its current streak of
 * scored notes.
 */
using System;

namespace Game.Gameplay
{
    public class ScoreChangedEventArgs : EventArgs
    {
        public int Score;
        public int Notes;
        public string Player;

        public ScoreChangedEventArgs(int score, int notes, string player)
        {
            Score = score;
            Notes = notes;
            Player = player;
        }
    }
}

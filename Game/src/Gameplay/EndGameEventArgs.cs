/*
 * Reports whether a game ended in success.
 */
using System;

namespace Game.Gameplay
{
    public class EndGameEventArgs : EventArgs
    {
        public bool Success { get; set; }

        public EndGameEventArgs(bool success)
        {
            Success = success;
        }
    }
}

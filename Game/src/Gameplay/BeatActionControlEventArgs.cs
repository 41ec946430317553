/*
 * Carries one touch on a named control pad: its world and screen positions and whether it hit the
 * pad. The constructor never sets TouchID, so it stays -1 unless assigned afterwards.
 */
using Ixtarex.Engine;
using System;

namespace Game.Gameplay
{
    public class BeatActionControlEventArgs : EventArgs
    {
        public string PadID { get; set; }
        public int TouchID { get; set; } = -1;

        public Vector2 TouchPosition { get; set; }
        public Vector2 TouchScreenPosition { get; set; }

        public bool TouchIntersects { get; set; }

        public BeatActionControlEventArgs(string padID,
            Vector2 touchPosition,
            Vector2 touchScreenPosition,
            bool touchIntersects)
        {
            PadID = padID;
            TouchPosition = touchPosition;
            TouchScreenPosition = touchScreenPosition;
            TouchIntersects = touchIntersects;
        }
    }
}

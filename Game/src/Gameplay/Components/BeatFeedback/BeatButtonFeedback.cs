/*
 * Groups one feedback per hit grade, from Perfect to Miss, and each stays null until set. It also
 * defines event data that carries an image path for HUD borders.
 */
using System;

namespace Game.Gameplay.Components.BeatFeedback
{
    public class BeatButtonFeedback
    {
        public BeatFeedback Perfect { get; set; } = null;

        public BeatFeedback Great { get; set; } = null;

        public BeatFeedback Good { get; set; } = null;

        public BeatFeedback Bad { get; set; } = null;

        public BeatFeedback Miss { get; set; } = null;

    }

    public class HUDBordersEventArgs : EventArgs
    {
        public string ImagePath { get; set; }

        public HUDBordersEventArgs(string imagePath = "")
        {
            ImagePath = imagePath;
        }
    }
}

/*
 * Maps gameplay beat colors to the UI's Color32 values through static fields and one switch.
 * Reassigning a field recolors every beat of that color, because the switch returns the fields
 * themselves.
 */
using Ixtarex.Engine;
using System;

namespace UserInterface.Config
{
    public class Colors
    {
        /// <summary>
        /// Color returned for BeatColor.None. It is built from black with 0 as the second
        /// constructor argument, so it differs from the plain black used for BeatColor.Black.
        /// </summary>
        public static Color32 BeatColorNone = new Color32(Color32.Black, 0);

        public static Color32 BeatColorBlack = Color32.Black;
        public static Color32 BeatColorRed = Color32.Red;
        public static Color32 BeatColorGreen = Color32.Green;
        public static Color32 BeatColorBlue = Color32.Blue;
        public static Color32 BeatColorToColor32(Game.Gameplay.BeatColor beatColor)
        {
            switch (beatColor)
            {
                case Game.Gameplay.BeatColor.None:
                    return Colors.BeatColorNone;

                case Game.Gameplay.BeatColor.Black:
                    return Colors.BeatColorBlack;

                case Game.Gameplay.BeatColor.Red:
                    return Colors.BeatColorRed;

                case Game.Gameplay.BeatColor.Green:
                    return Colors.BeatColorGreen;

                case Game.Gameplay.BeatColor.Blue:
                    return Colors.BeatColorBlue;

                default:
                    // Any BeatColor value without a case lands here and throws an
                    // ArgumentException instead of falling back to a default color.
                    throw new System.ArgumentException("Color "+ beatColor.ToString() + " Not supported by UserInterface, please update UserInterface.Config.Colors's 'BeatColorToColor32' values.");
            }
        }
    }
}

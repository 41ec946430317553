/*
 * Picks a random BeatColor by drawing an index bounded by the count of enum names and casting it.
 */
using Ixtarex.Engine;

namespace Game.Gameplay
{
    public class BeatColorUtils
    {
        public static BeatColor GetRandom()
        {
            var index = GameRandom.NonDeterministic.Next(0, System.Enum.GetNames(typeof(BeatColor)).Length);
            return (BeatColor)index;
        }
    }
}

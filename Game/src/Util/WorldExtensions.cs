/*
 * Adds a shortcut on World that fetches the gameplay manager component from its level components.
 */
using Ixtarex.Engine;
using Game.Gameplay;

namespace Game.Util
{
    static class WorldExtensions
    {
        public static GameplayVssManagerComponent GetVSS(this World world)
        {
            return world.LevelComponents.GetComponent<GameplayVssManagerComponent>();
        }
    }
}

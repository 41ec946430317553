/*
 * Registers a game settings component whose start only calls the base Component.
 */
using Ixtarex.Engine;

namespace Game.Gameplay
{
    [Component("Game/Settings")]
    [Aspects.FastAccess]
    public class SettingsComponent : Component
    {
        public override void OnStart()
        {
            base.OnStart();
        }
    }
}

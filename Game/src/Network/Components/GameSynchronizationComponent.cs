/*
 * Skips the first level-path change by only turning on message buffering and clearing the flag;
 * every later change goes through the base handling.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Network.Components
{
    [Component("Network/Synchronization", true)]
    [KeepInHeadlessMode(true)]
    public class GameSynchronizationComponent : SynchronizationComponent
    {
        public bool SkipLevelLoad = true;

        protected override void OnLevelPathChanged()
        {
            if (SkipLevelLoad)
            {
                ShouldBufferMessage = true;

                SkipLevelLoad = false;
            }
            else
            {
                base.OnLevelPathChanged();
            }
        }
    }
}

/*
 * Marks a server match as launched once the server's connection count equals numPlayersPerMatch
 * and a SequencerComponent exists, checking on each new connection and on every update until then.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Gameplay;

namespace Game.Network
{
    public class GameMatchmakingComponent : Component
    {
        /// <summary>
        /// The count must match exactly: with 1, the first connection launches, but if two
        /// connections are counted before any check, 2 != 1 and no launch happens.
        /// </summary>
        static int numPlayersPerMatch = 1;
        bool launched = false;
        protected override void OnCreate()
        {
            if (World.IsServer())
            {
                var server = World.GetGlobalComponent<ServerComponent>();
                server.ConnectionAdded += Server_OnConnectionAdded;
            }
        }

        private void Server_OnConnectionAdded(object sender, Connection e)
        {
            TryLaunchGame();
        }

        public override void OnUpdate()
        {
            if (!launched)
            {
                TryLaunchGame();
            }
        }

        void TryLaunchGame()
        {
            if (!launched && World.PlayMode == PlayMode.Server &&
                World.GetGlobalComponent<ServerComponent>().Connections.Count == numPlayersPerMatch &&
                World.GetGlobalComponent<SequencerComponent>() != null)
            {
                LaunchGame();
            }
        }

        void LaunchGame()
        {
            launched = true;
        }
    }
}

/*
 * Extension methods on World that find a player's profile object or its PlayerProfileComponent,
 * either by credential or by remote source. With no argument they find the local player through
 * Credential.Me. Every overload ends in the credential-based GetProfileGameObject, which asks the
 * world's profile manager.
 */
using Ixtarex.Engine;
using Ixtarex.OnlinePlatform;

namespace Game.Player
{
    public static class PlayerProfileSceneExtension
    {
        public static PlayerProfileComponent GetProfileComponent(this World world)
        {
            return world.GetProfileComponent(Credential.Me);
        }

        public static PlayerProfileComponent GetProfileComponent(this World world, Credential credential)
        {
            // Returns null when no profile object exists for the credential.
            return world.GetProfileGameObject(credential)?.GetComponent<PlayerProfileComponent>();
        }

        public static PlayerProfileComponent GetProfileComponent(this World world, RemoteSource source)
        {
            // A null source or a null FedId falls back to the local player.
            return world.GetProfileComponent(source?.FedId ?? Credential.Me);
        }

        public static GameObject GetProfileGameObject(this World world)
        {
            return world.GetProfileGameObject(Credential.Me);
        }

        public static GameObject GetProfileGameObject(this World world, Credential credential)
        {
            // The profile manager must be a PlayerProfileManagerComponent, since the as cast would
            // otherwise give null.
            return (world.GetProfileManager() as PlayerProfileManagerComponent).GetProfileGameObject(credential);
        }
    }
}

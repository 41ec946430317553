/*
 * A server component that hooks each connection's handshake to load the player's profile and saves
 * that profile when the connection closes. The handlers registered when a connection is added are
 * unregistered on close, and the profile save runs before the base close handling.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Game.Player;

namespace Game.Network
{
	[Component("Game/Network/GameServer", true)]
	public class GameServerComponent : ServerComponent
	{
		protected override void OnConnectionAdded(Connection connection)
		{
			base.OnConnectionAdded(connection);

            // Register custom message handlers
            connection.RegisterControlMessageDelegate(Connection.RequestName.Handshake, HandleHandshake);
            connection.RegisterControlMessagePostProcessorDelegate(Connection.RequestName.Handshake, HandlePostHandshake);
        }

        protected override void OnConnectionClosed(Connection connection)
        {
            // UnRegister custom message handlers
            connection.UnRegisterControlMessageDelegate(Connection.RequestName.Handshake, HandleHandshake);
            connection.UnRegisterControlMessagePostProcessorDelegate(Connection.RequestName.Handshake, HandlePostHandshake);

            // The profile is looked up by the connection's FedId; when none is found, nothing is
            // saved.
            PlayerProfileComponent profile = World.GetProfileComponent(connection.FedId);

            if (profile != null)
            {
                // save asynchronously
                profile.SaveProfile();
            }

            base.OnConnectionClosed(connection);
        }

        protected async Task<bool> HandleHandshake(Connection connection, JObject request, JObject reply, CancellationToken ct)
        {
            // load profile
            var profileManager = World.GetProfileManager() as PlayerProfileManagerComponent;

            if (profileManager != null)
            {
                // The loaded profile is not used here, and the handshake returns true whether or
                // not a profile manager exists.
                var goProfile = await profileManager.LoadPlayerProfile(connection.Session, ct);
            }

            return true;
        }

        protected async Task<bool> HandlePostHandshake(Connection connection, JObject args, CancellationToken ct)
        {
            // The post-processor accepts every handshake without checking anything.
            return true;
        }
    }
}

/*
 * On creation, a server world reads a JSON file named by the game's path settings and fills in the
 * super credential and password, touching each only while it is still unset.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;
using Game.Settings;
using Ixtarex.Aspects;

namespace Game.Network
{
    [Component("Game/Network/GameAuthentication", true)]
    internal class GameAuthenticationComponent : AuthenticationComponent
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            
            var pathSettings = GameApplication.Instance.Settings.GetComponent<PathsSettingsComponent>() as GamePathsSettingsComponent;
            var path = pathSettings?.ServerAuthenticationInfo ?? "";
            // A missing settings component, or one that is not the game subtype, leaves the path
            // empty.
            if (World.IsServer == true && GlfStream.Exists(path))
            {
                var jsonObject = Json.LoadObject(AssetStream.ReadAllText(path, false));
                // A missing key reads as an empty string.
                if ((string)SuperCredential == (string)default(Credential)) SuperCredential = (Credential)jsonObject.SafeGetString("SuperCredential", "");
                if (SuperPassword == null) SuperPassword = jsonObject.SafeGetString("SuperPassword", "");
            }
        }
    }
}

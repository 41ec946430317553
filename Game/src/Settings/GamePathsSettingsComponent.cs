/*
 * Declares a settings component that adds a browsable "Game/Network" path setting, defaulting to
 * the server authentication info JSON file under Config.
 */
namespace Game.Settings
{
    using System.ComponentModel;
    using Ixtarex.Engine;

    [Component("Settings/GamePathsSettings", true)]
    [KeepInHeadlessMode(true)]
    public class GamePathsSettingsComponent : PathsSettingsComponent
    {
        private const string ServerAuthenticationInfoPath = "Config/ServerAuthenticationInfo.json";

        [Category("Game/Network"), Browsable(true)]
        public string ServerAuthenticationInfo { get; set; } = ServerAuthenticationInfoPath;
    }
}

using Ixtarex.Engine;
using Ixtarex.VSSFramework;
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;

namespace Game
{
    /// <summary>
    /// Plays the menu music when the component starts and stops it when the component stops. The
    /// action names are built from MusicActionName.
    /// </summary>
    public class MainMenuVssManagerComponent : GameVssManagerComponent
    {
        /// <summary>
        /// Name of the music action to play when the main menu is displayed
        /// </summary>
        public string MusicActionName { get; set; } = "menu_music";

        /// <summary>
        /// start menu music when the component starts
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // Runs after base.OnStart, so any state the base sets up, such as MuteMusic, is ready
            // before the check.
            PlayMenuMusic();
        }

        /// <summary>
        ///  stop menu music when the component stops
        ///  </summary>
        public override void OnStop ()
        {
            base.OnStop();

            StopMenuMusic();
        }

        /// <summary>
        /// Plays the menu music of the action to play when the main menu is displayed
        /// </summary>
        public void PlayMenuMusic()
        {
            // A null or empty name would give the bare action "play_", so it is skipped. While
            // muted nothing is started.
            if ( string.IsNullOrEmpty( MusicActionName ) || MuteMusic )
            {
                return;
            }

            StartAction("play_" + MusicActionName);
        }

        /// <summary>
        /// Stops the menu music of the action to play when the main menu is displayed
        /// </summary>
        public void StopMenuMusic()
        {
            // Unlike PlayMenuMusic, there is no mute or empty-name check here, so "stop_" + name
            // is always sent.
            StartAction("stop_" + MusicActionName);
        }
    }
}

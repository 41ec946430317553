using Game.Gameplay;
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Player;

namespace UserInterface.GameExtensions
{
    /// <summary>
    /// This class contains all the extension functions for DisplayObjects that allow access to Players, PlayerProfiles, and CharactersComponent directly 
    /// </summary>
    public static class PlayersExtensions
    {
        /// <summary>Returns the player if a GameplayManagerComponent is available (i.e. when a dance is in progress)<br></br>Or a temporary player representing the logged in user if no GameplayManager is present (i.e. during dance boot sequence)</summary>
        public static Player GetPlayer(this DisplayObject obj)
        {
            // With no GameplayManagerComponent, a new Player is built on every call, so callers
            // get a fresh object each time.
            GameplayManagerComponent gameplayManager = obj.GetComponent<GameplayManagerComponent>();
            if (gameplayManager == null)
            {
                // Used as the id only when no profile is found; otherwise the profile's FedId is
                // used.
                string playerId = "player";
                PlayerProfileComponent profile = obj.GetWorld().GetProfileComponent();
                Game.CharactersComponent charactersComponent = obj.GetComponent<Game.CharactersComponent>();
                if (profile != null)
                {
                    playerId = profile.FedId.ToString();
                }
                Player player = new Player(playerId)
                {
                    IsPlayer = true,
                    Profile = profile,
                    DancerInfo = charactersComponent?.GetBuiltDancer(charactersComponent.SelectedCharacterId, null)
                };
                return player;
            }
            else
            {
                return gameplayManager.Player;
            }
        }

        /// <summary>Returns the opponent if a GameplayManagerComponent is available (i.e. when a dance is in progress)<br></br>Otherwise returns the opponent held by the CharactersComponent</summary>
        public static Player GetOpponent(this DisplayObject obj)
        {
            GameplayManagerComponent gameplayManager = obj.GetComponent<GameplayManagerComponent>();
            if (gameplayManager == null)
            {
                // May return null when neither component is available.
                Game.CharactersComponent charactersComponent = obj.GetComponent<Game.CharactersComponent>();
                return charactersComponent?.Opponent;
            }
            else
            {
                return gameplayManager.Opponent;
            }
        }

        /// <summary>Returns the display name of the given player object</summary>
        public static string GetPlayerName(this DisplayObject obj, Player player)
        {
            // Throws if player is null; GetOpponent can return null.
            return player.DisplayedName;
        }

        /// <summary>Returns the avatar path of the given player</summary>
        public static string GetPlayerAvatar(this DisplayObject obj, Player player)
        {
            return player.Avatar;
        }
    }
}

/*
 * Puts the duel manager into offline mode and builds the two sides of an offline match: the local
 * player at spawn point 0 and a bot opponent at spawn point 1. LoadCharacters creates both through
 * CreatePlayer and registers them in Players under their ids. It activates the player and removes
 * its AI, then gives the bot an AI through SetBotAI and deactivates it. CreatePlayer ties each
 * Player to its built dancer data and to a character loaded from that dancer's template, placed at
 * the spawn point for its index.
 */
using Game.Battlepass;
using Game.Player;
using Ixtarex;
using Ixtarex.Engine;

namespace Game.Gameplay
{
    public class GameplayOfflineBotManagerComponent : GameplayDuelManagerComponent
    {
        protected override void OnCreate()
        {
            // The mode is assigned before base.OnCreate runs, so it is already set during the base
            // initialization.
            GameMode = GameModeType.Offline;
            base.OnCreate();
        }
        /// <summary>
        /// Triggered every frame,
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void LoadCharacters()
        {
            // Active Player
            string playerId = "player";
            // The profile's FedId becomes the player's key only on a client with a profile; a
            // server, or a client without a profile, uses "player".
            if (!World.IsServer())
            {
                if (World.GetProfileComponent() != null)
                {
                    playerId = World.GetProfileComponent().FedId.ToString();
                }
            }
            // Create the player
            Player player = CreatePlayer(playerId, charactersComponent.SelectedCharacterId, 0);
            player.IsPlayer = true;
            player.CharacterComponent.BuildBoneMap();
            // ONLY from client,server will always have a profile=null
            player.Profile = World.IsServer() ? null : World.GetProfileComponent();

            Players[playerId] = player;
            // Prepare the game Player                        
            ActivatePlayer(player);
            // The player's character has its AI removed; with IsInvincible set, it is then
            // switched to the NONE AI type.
            player.CharacterComponent.RemoveAI();
            if (GameplaySettings.IsInvincible)
                player.CharacterComponent.SwitchAI(BOT_AI_TYPE.NONE); // Make the player idle

            // Bot
            string botPlayerId = "bot";
            // The bot's dancer comes from NextOpponentId, so a subclass can choose the opponent by
            // setting it before this runs.
            string botId = charactersComponent.NextOpponentId;
            Player botPlayer = CreatePlayer(botPlayerId, botId, 1);
            botPlayer.IsPlayer = false;
            botPlayer.DisplayedName = charactersComponent.OpponentFakeUser?.Name;
            botPlayer.Avatar = charactersComponent.OpponentFakeUser?.Avatar;
            Players[botPlayerId] = botPlayer;
            SetBotAI(botPlayer);
            // The bot is registered and given its AI before it is deactivated, whereas the player
            // is activated.
            DeactivatePlayer(botPlayer);
        }

        protected Player CreatePlayer(string playerId, string dancerId, int index)
        {
            Player player = new Player(playerId);
            // Stats come from the built dancer info, while the visible character is loaded from
            // the template for the same dancer id.
            DancerInfo dancerInfo = charactersComponent.GetBuiltDancer(dancerId, null);
            player.DancerInfo = dancerInfo;
            player.CharacterComponent = LoadCharacterTemplate(dancerId).GetComponent<GameplayCharacterComponent>();
            // index picks the spawn point, so the player passes 0 and the bot passes 1, and
            // SpawnPoints needs at least index + 1 entries.
            player.CharacterComponent.GameObject.WorldPosition = SpawnPoints[index].WorldPosition;
            player.CharacterComponent.GameObject.WorldRotation = SpawnPoints[index].WorldRotation;
            player.CharacterComponent.PlayerId = playerId;
            // Starting stamina is copied once from the dancer's stats when the player is created.
            player.Stamina = dancerInfo.Stats.Stamina;
            player.Index = index;

            return player;
        }

        /// <summary>
        /// The bot only gets the per-stage random AI when the current stage names a RandomBotId;
        /// otherwise it keeps its template's AI, or plays fully at random without one.
        /// </summary>
        protected void SetBotAI(Player bot)
        {
            StageData stageData = World.SceneComponents.GetComponent<StageListComponent>().CurrentStageData;

            if (!string.IsNullOrEmpty(stageData.RandomBotId))
            {
                bot.CharacterComponent.SwitchAI(BOT_AI_TYPE.RANDOM_PER_STAGE);
            }
            else if (bot.CharacterComponent.AIComponent == null)
            {
                bot.CharacterComponent.SwitchAI(BOT_AI_TYPE.RANDOM_FULL);
            }
        }
    }
}

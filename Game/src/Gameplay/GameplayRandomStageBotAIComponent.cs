/*
 * Random bot whose chances row is chosen per stage: the current stage's RandomBotId picks a row
 * from a configurable table at start.
 */
using Ixtarex.Engine.TableLoader;
using Ixtarex.VS.Framework.Core;

namespace Game.Gameplay
{
    public class GameplayRandomStageBotAIComponent : GameplayRandomBotAIComponent
    {
        [Editable(EditType.TABLENAME_SINGLE, "Random Bots per Stage Table")]
        public string RandomBotChancesPerStageTableName { get; set; } = "RandomBot_Chances_PerDifficulty";

        public override void OnStart()
        {
            base.OnStart();
            currentBotType = BOT_AI_TYPE.RANDOM_PER_STAGE;
            ResultsChancesDataCollection chancesCollection = GetTable<ResultsChancesDataCollection>(RandomBotChancesPerStageTableName);
            StageData currentStage = World.SceneComponents.GetComponent<StageListComponent>().CurrentStageData;
            // With no RandomBotId, currentChances stays null and actions are fully random.
            if (!string.IsNullOrEmpty(currentStage.RandomBotId))
                currentChances = chancesCollection[currentStage.RandomBotId];
        }
    }
}

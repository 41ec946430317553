/*
 * Random bot that recomputes its chances row each time it is switched in. It scores the opponent's
 * latest turn as a percentage of a perfect turn and picks the matching threshold row from a table.
 * It also does this once at start.
 */
using Ixtarex.Engine.TableLoader;
using Ixtarex.VS.Framework.Core;
using System;
using System.Linq;

namespace Game.Gameplay
{
    public class GameplayRandomTurnBotAIComponent : GameplayRandomBotAIComponent
    {
        private ResultsChancesDataCollection resultChances;

        [Editable(EditType.TABLENAME_SINGLE)]
        public string RandomBotChancesTableName { get; set; } = "RandomBot_Chances_PerTurn";

        public override void OnStart()
        {
            base.OnStart();
            currentBotType = BOT_AI_TYPE.RANDOM_PER_TURN;
            resultChances = GetTable<ResultsChancesDataCollection>(RandomBotChancesTableName);
            gameplayManager.OnCharacterSwitched += GameplayManager_OnCharacterSwitched;
            // Seeds the chances from the opponent's state at start, before any switch has
            // happened.
            ProcessOpponentPreviousTurn(gameplayManager.GetOpponent(characterComponent.PlayerId).Id);
        }

        private void GameplayManager_OnCharacterSwitched(object sender, CharacterSwitchEventArgs e)
        {
            if (e.CharacterOn.Id == characterComponent.PlayerId)
            {
                ProcessOpponentPreviousTurn(e.CharacterOff.Id);
            }
        }

        private void ProcessOpponentPreviousTurn(string opponentId)
        {
            Player opponent = gameplayManager.GetPlayer(opponentId);
            int scoreOpponentTurn = opponent.GetScoreByTurn(opponent.CurrentTurn);
            // Returns without changing currentChances when the opponent has no recorded turn.
            var turnResultsDico = opponent.ResultsHitsCountByTurn.LastOrDefault().Value;
            if (turnResultsDico == null)
                return;
            int totalScore = turnResultsDico.Sum(x => x.Value) * BeatActionResult.Perfect.Score;
            // E.g. a turn score of 450 over 6 hits with a Perfect score of 100 gives 450 / 600 *
            // 100 = 75.
            int percentage = (int)Math.Round((scoreOpponentTurn / (float)totalScore) * 100.0f);

            ComputeCurrentChances(percentage);
        }

        private void ComputeCurrentChances(int scorePercentage)
        {
            // Every row is checked and the last qualifying one wins, so with ascending thresholds
            // the highest one not above the percentage is kept. If none qualifies, the previous
            // chances remain.
            foreach (ResultChancesData chances in resultChances)
            {
                if (chances.TurnScorePercentage <= scorePercentage)
                {
                    currentChances = chances;
                }
            }
        }
    }
}

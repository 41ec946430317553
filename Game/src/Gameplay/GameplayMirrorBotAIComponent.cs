/*
 * Drives a bot that copies the opponent's last turn. When this bot's character is switched in, it
 * takes the opponent's hit counts per result type as a plan, downgrades a few of them, and then
 * draws each action's result from that plan, using up one count per action. If the opponent's turn
 * score does not exceed a table-driven share of a perfect turn, it hands over to the per-turn
 * random bot instead. ResultsPlanDico is the state shared by the switch handler, the lowering
 * helpers and AddAction; switching any other character in clears it, and AddAction then falls back
 * to uniform random results.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Database;
using Ixtarex.Engine.Math;
using Ixtarex.Engine.TableLoader;
using Ixtarex.VS.Framework.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Gameplay
{
    public class GameplayMirrorBotAIComponent : GameplayBotAIComponent
    {
#pragma warning disable 649
        /// <summary>
        /// Table row giving an inclusive Min..Max range; only the first row of the
        /// points-difference table is read.
        /// </summary>
        private class MinMaxData : GenericElement<string>
        {
            [Table(IsLocalizedName = true)]
            public string Id { get; set; }

            public int Min { get; set; }

            public int Max { get; set; }
        }

        private class MinMaxDataCollection : GenericTable<string, MinMaxData> { }
#pragma warning restore 649

        /// <summary>
        /// Remaining count of each result type still to be produced this turn; null or empty means
        /// results are drawn uniformly from the default results.
        /// </summary>
        private Dictionary<BeatActionResult.ResultType, int> ResultsPlanDico = null;
        /// <summary>
        /// Decremented once per successful downgrade; the switch handler forces extra downgrades
        /// only while it is still zero.
        /// </summary>
        private int currentDeltaPoints = 0;

        [Editable(EditType.TABLENAME_SINGLE, "Mirror Point Diff Range Table")]
        public string MirrorPointsDiffRangeTableName { get; set; } = "MirrorPointsDiffRangePerTurn";

        [Editable(EditType.TABLENAME_SINGLE, "Mirror Switch To Random Bot Table")]
        public string MirrorSwitchToRandomBotTableName { get; set; } = "MirrorSwitchToRandomBot";

        /// <summary>
        /// Number of downgrades forced when two or fewer actions remain in the turn.
        /// </summary>
        [Editable()]
        public int OverallMinimumDeltaPoints { get; set; } = 1;

        /// <summary>
        /// Recomputed on every switch to this bot from the opponent's last-turn hit counts.
        /// </summary>
        public int MinimumScoreToRandomBotSwitch { get; set; }

        protected override void OnCreate()
        {
            base.OnCreate();            
            currentBotType = BOT_AI_TYPE.MIRROR;
            characterComponent = GameObject.GetComponent<GameplayCharacterComponent>();

            // The handler is attached only when a gameplay manager exists, so without one no plan
            // is ever built.
            if (gameplayManager != null)
            {
                gameplayManager.OnCharacterSwitched += GameplayManager_OnCharacterSwitched;
            }
        }

        private void GameplayManager_OnCharacterSwitched(object sender, CharacterSwitchEventArgs e)
        {
            if (e.CharacterOn.Id == characterComponent.PlayerId)
            {
                Player opponent = gameplayManager.GetPlayer(e.CharacterOff.Id);
                // Per-result hit counts of the opponent's most recent recorded turn; null when
                // nothing is recorded, in which case no plan is built even if the score check
                // passes.
                Dictionary<BeatActionResult.ResultType, int> turnResultsDico = opponent.ResultsHitsCountByTurn.LastOrDefault().Value;
                int turnScore = opponent.GetScoreByTurn(-1);
                MinimumScoreToRandomBotSwitch = ComputeMinimumRandomBotSwitchScore(turnResultsDico);

                if (turnScore > MinimumScoreToRandomBotSwitch)
                {
                    if (turnResultsDico != null)
                    {
                        // The plan is a copy, so consuming and downgrading counts leaves the
                        // opponent's stored results untouched.
                        ResultsPlanDico = new Dictionary<BeatActionResult.ResultType, int>(turnResultsDico);
                        if (e.RemainingCount <= 2 && currentDeltaPoints == 0) // we need to have enough time to get back the delta points... Let's say if there are less than 3 actions left...
                        {
                            LowerRandomMultipleResultsPlan(OverallMinimumDeltaPoints);
                        }
                        else
                        {
                            LowerRandomMultipleResultsPlan();
                        }
                    }
                }
                else
                {
                    // Scores at or below the threshold hand control to the per-turn random bot.
                    characterComponent.SwitchAI(BOT_AI_TYPE.RANDOM_PER_TURN);
                }
            }
            else
            {
                ResultsPlanDico = null;
            }
        }

        protected override void AddAction(BeatAction action)
        {
            BeatActionResult.ResultType result = BeatActionResult.ResultType.MISS;

            if (ResultsPlanDico == null || ResultsPlanDico.Count <= 0)
            {
                int resultId = GameRandom.NonDeterministic.Next(0, BeatActionResult.DefaultResults.Count);
                result = BeatActionResult.DefaultResults.ElementAt(resultId).Type;
            }
            else
            {
                // Keys are drawn with equal chance regardless of their counts, so a result with 1
                // remaining is as likely as one with 5.
                int resultId = GameRandom.NonDeterministic.Next(0, ResultsPlanDico.Keys.Count);
                result = ResultsPlanDico.Keys.ElementAt(resultId);
            }

            // can't kill ourself
            BeatActionResult resultObj = BeatActionResult.DefaultResults.FirstOrDefault(x => x.Type == result);
            if (resultObj != null)
            {
                // Score lead over the opponent; any result that would bring this bot level with or
                // ahead of the opponent is replaced by MISS.
                int diff = currentScore - scoringComponent.GetScore(gameplayManager.GetOpponent(playerId).Id);
                if (diff + resultObj.Score >= 0)
                {
                    result = BeatActionResult.ResultType.MISS;
                }
            }

            AddAction(action, result);
            // The count is taken from whatever result was actually played, so a forced MISS uses
            // up a planned MISS if one exists.
            if(ResultsPlanDico != null && ResultsPlanDico.ContainsKey(result))
            {
                ResultsPlanDico[result]--;
                if (ResultsPlanDico[result] <= 0)
                    ResultsPlanDico.Remove(result);
            }
        }

        private void AddRandomAction(BeatAction action)
        {
            ActionTimeInfo actionTimeInfo = new ActionTimeInfo(action);

            float beatbarStartTime = sequencer.GameplaySettings.Ranges.Min(x => x.Range.TimeBegin);

            // Picks a random moment between the action's activation time and its target time.
            float randomBetweenActivateAndActionTime = new GameRandom().NextFloatInRange(action.ActivateTime.Milliseconds, action.Time.Milliseconds);
            Time randomBetweenActivateAndActionTimeObj = Time.FromMilliseconds(randomBetweenActivateAndActionTime);

            actionTimeInfo.Time = randomBetweenActivateAndActionTimeObj;
            actionsToDo.Add(actionTimeInfo);
        }

        private void LowerRandomMultipleResultsPlan(int forceCount = -1)
        {
            // A negative forceCount means the count comes from the table's random range; otherwise
            // exactly forceCount downgrades are attempted.
            int pointsToLose = forceCount < 0 ? GetRandomPointsToLoseAtTurn() : forceCount;
            for(int i = 0; i < pointsToLose; i++)
            {
                LowerRandomResultsPlan();
            }
        }

        private void LowerRandomResultsPlan()
        {
            BeatActionResult.ResultType randomResult = BeatActionResult.ResultType.NONE;
            List<BeatActionResult.ResultType> possibleResults = new List<BeatActionResult.ResultType>()
            {   BeatActionResult.ResultType.PERFECT,
                BeatActionResult.ResultType.GOOD,
                BeatActionResult.ResultType.GREAT
            };

            bool found = false;
            // Candidates missing from the plan are discarded, so the loop ends after at most three
            // draws without a match.
            while (!found && possibleResults.Count > 0)
            {
                int randomId = GameRandom.NonDeterministic.Next(0, possibleResults.Count);
                BeatActionResult.ResultType resultFound = possibleResults[randomId];
                if (ResultsPlanDico.ContainsKey(resultFound) && ResultsPlanDico[resultFound] > 0)
                {
                    randomResult = resultFound;
                    found = true;
                }
                else
                {
                    possibleResults.RemoveAt(randomId);
                }
            }
            // Nothing is lowered, and the delta is left unchanged, when the plan holds none of the
            // three results.
            if(randomResult == BeatActionResult.ResultType.NONE)
                return; // no more result to lower...

            currentDeltaPoints--;

            // Moves one count to the worse result, e.g. a plan of {PERFECT:3, GOOD:1} whose
            // PERFECT is drawn becomes PERFECT:2, GOOD:1 plus one of whatever GetWorseResult
            // returns for PERFECT.
            BeatActionResult.ResultType newResult = BeatActionResult.GetWorseResult(randomResult);
            ResultsPlanDico[randomResult]--;
            if (ResultsPlanDico[randomResult] <= 0)
                ResultsPlanDico.Remove(randomResult);

            if (!ResultsPlanDico.ContainsKey(newResult))
            {
                ResultsPlanDico[newResult] = 0;
            }
            ResultsPlanDico[newResult]++;
        }

        private int GetRandomPointsToLoseAtTurn()
        {
            MinMaxData randomTableElem = GetTable<MinMaxDataCollection>(MirrorPointsDiffRangeTableName).First();
            // The upper bound of Next is exclusive, so adding 1 makes Max reachable: Min 1, Max 3
            // yields 1, 2 or 3.
            return GameRandom.NonDeterministic.Next(randomTableElem.Min, randomTableElem.Max + 1);
        }

        private int ComputeMinimumRandomBotSwitchScore(Dictionary<BeatActionResult.ResultType, int> turnResultsDico)
        {
            // Score of an all-Perfect turn: total hits times the Perfect score, or 0 when there
            // are no counts.
            int totalScore = (turnResultsDico?.Sum(x => x.Value) ?? 0) * BeatActionResult.Perfect.Score;
            Ixtarex.Engine.Database.Table table = Database.Tables[MirrorSwitchToRandomBotTableName];
            int percentageIndex = table.GetFieldIndex("TurnScorePercentage");
            // Only the first row's TurnScorePercentage is used; int.Parse throws if that cell is
            // not integer text.
            int percentageValue = int.Parse(table.Rows[0][percentageIndex].ToString());

            // For example 3 hits with a Perfect score of 5 and 50 percent give 15 * 50 / 100 =
            // 7.5, which Math.Round turns into 8.
            float resultFloat = ((totalScore * percentageValue) / 100.0f);
            int minimumScoreToSwitch = (int)Math.Round(resultFloat);

            return minimumScoreToSwitch;
        }
    }
}

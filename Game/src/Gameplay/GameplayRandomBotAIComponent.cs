/*
 * Bot whose action results are drawn from weighted chances per result type. When no chances row is
 * set, it instead schedules each action at a random time and gives it no explicit result.
 * Subclasses choose currentChances: one per stage, one per turn. Before an action is added, a
 * result that would leave this bot's score exactly equal to the opponent's is replaced by MISS.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.VS.Framework.Core;
using System.Collections.Generic;
using System.Linq;

namespace Game.Gameplay
{
    public class GameplayRandomBotAIComponent : GameplayBotAIComponent
    {
#pragma warning disable 649
        /// <summary>
        /// Table row pairing a turn-score percentage threshold with a weight for each result type;
        /// the weight properties all read and write the shared Chances dictionary.
        /// </summary>
        public class ResultChancesData : GenericElement<string>
        {
            [Table(IsLocalizedName = true)]
            public string Id { get; set; }

            /// <summary>
            /// Declared range is 0 to 100 in steps of 1.
            /// </summary>
            [Editable(EditType.INTEGER)]
            [Fixed(0, 100, 1)]
            [Store(true)]
            [Table(Name = "TurnScorePercentage", Type = TableInfo.EntryType.INTEGER)]
            public int TurnScorePercentage { get; set; }

            public float MissWeight
            {
                // The getter throws KeyNotFoundException until the matching weight has been set.
                get { return Chances[BeatActionResult.ResultType.MISS]; }
                set { Chances[BeatActionResult.ResultType.MISS] = value; }
            }

            public float BadWeight
            {
                get { return Chances[BeatActionResult.ResultType.BAD]; }
                set { Chances[BeatActionResult.ResultType.BAD] = value; }
            }

            public float PerfectWeight
            {
                get { return Chances[BeatActionResult.ResultType.PERFECT]; }
                set { Chances[BeatActionResult.ResultType.PERFECT] = value; }
            }

            public float GreatWeight
            {
                get { return Chances[BeatActionResult.ResultType.GREAT]; }
                set { Chances[BeatActionResult.ResultType.GREAT] = value; }
            }

            public float GoodWeight
            {
                get { return Chances[BeatActionResult.ResultType.GOOD]; }
                set { Chances[BeatActionResult.ResultType.GOOD] = value; }
            }

            public Dictionary<BeatActionResult.ResultType, float> Chances { get; set; } = new Dictionary<BeatActionResult.ResultType, float>();
        }

        public class ResultsChancesDataCollection : GenericTable<string, ResultChancesData> { }
#pragma warning restore 649

        /// <summary>
        /// Null selects the fully random path in AddAction.
        /// </summary>
        protected ResultChancesData currentChances;

        public override void OnStart()
        {
            base.OnStart();
            // Subclasses call this first and then overwrite the bot type with their own.
            currentBotType = BOT_AI_TYPE.RANDOM_FULL;
        }

        protected override void AddAction(BeatAction action)
        {
            if (currentChances == null)
            {
                AddFullRandomAction(action);
            }
            else
            {
                BeatActionResult.ResultType result = GetRandomResult();

                // can't kill ourself
                BeatActionResult resultObj = BeatActionResult.DefaultResults.FirstOrDefault(x => x.Type == result);
                if (resultObj != null)
                {
                    int diff = currentScore - scoringComponent.GetScore(gameplayManager.GetOpponent(playerId).Id);
                    // Only an exact tie triggers the MISS replacement.
                    if (diff + resultObj.Score == 0)
                    {
                        result = BeatActionResult.ResultType.MISS;
                    }
                }

                AddAction(action, result);
            }
        }

        protected void AddFullRandomAction(BeatAction action)
        {
            ActionTimeInfo actionTimeInfo = new ActionTimeInfo(action);

            float beatbarStartTime = sequencer.GameplaySettings.Ranges.Min(x => x.Range.TimeBegin);

            float randomBetweenActivateAndActionTime = new GameRandom().NextFloatInRange(action.ActivateTime.Milliseconds, action.Time.Milliseconds);
            Ixtarex.Engine.Time randomBetweenActivateAndActionTimeObj = Ixtarex.Engine.Time.FromMilliseconds(randomBetweenActivateAndActionTime);

            actionTimeInfo.Time = randomBetweenActivateAndActionTimeObj;
            actionsToDo.Add(actionTimeInfo);
        }

        /// <summary>
        /// Weighted pick: the Chances entries are walked in enumeration order, adding up weights,
        /// and the first entry whose running total exceeds the random value wins. With MISS 1, BAD
        /// 1, PERFECT 2 (total 4) and a value of 2.5, the running totals are 1, 2, 4, so PERFECT is
        /// returned.
        /// </summary>
        private BeatActionResult.ResultType GetRandomResult()
        {
            GameRandom random = new GameRandom();
            float totalWeight = currentChances.Chances.Sum(x => x.Value);

            if (totalWeight > 0)
            {
                float value = random.NextFloatInRange(0, totalWeight);
                float tempWeight = 0;
                for (int i = 0; i < currentChances.Chances.Count(); ++i)
                {
                    KeyValuePair<BeatActionResult.ResultType, float> kv = currentChances.Chances.ElementAt(i);
                    float weight = kv.Value;
                    // Zero or negative weights are never chosen.
                    if (weight > 0 && value < tempWeight + weight)
                    {
                        return kv.Key;
                    }
                    tempWeight += weight;
                }
            }

            // Reached when the weights sum to zero or less, or when no entry matched. First()
            // throws if Chances is empty.
            return currentChances.Chances.First().Key;
        }
    }
}

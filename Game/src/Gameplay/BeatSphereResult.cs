/*
 * Grades a timed beat action: each result pairs a ResultType with a score and a timing window,
 * both copied from the static tables when the result is built. The tables start empty and must be
 * filled first, or results get score 0 and a zero-width window. Grades step up or down by their
 * enum integer. IsInRange tests an offset against the window, scaled by the beat length when one
 * is given.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Gameplay
{
    public class BeatActionResult
    {
        public static Dictionary<ResultType, BeatRange> RangesByResult = new Dictionary<ResultType, BeatRange>();
        /// <summary>
        /// Infinite on both sides, so IsInRange accepts any offset with this window.
        /// </summary>
        public static BeatRange MissRange = new BeatRange(float.PositiveInfinity, float.PositiveInfinity);
        public static Dictionary<ResultType, int> ScoresByResult = new Dictionary<ResultType, int>();
        public static ResultType FirstDisplayAtResult = ResultType.BAD;
        public enum ResultType
        {
            NONE=0,
            MISS=1,
            BAD=2,
            GOOD=3,
            GREAT=4,
            PERFECT=5,
        }
        /// <summary>
        /// Each of these builds a new instance on every access, reading the tables at that time.
        /// </summary>
        public static BeatActionResult Perfect => new BeatActionResult(ResultType.PERFECT);
        public static BeatActionResult Great=> new BeatActionResult(ResultType.GREAT);
        public static BeatActionResult Good => new BeatActionResult(ResultType.GOOD);
        public static BeatActionResult Bad => new BeatActionResult(ResultType.BAD);
        public static BeatActionResult Miss => new BeatActionResult(ResultType.MISS);
        public static BeatActionResult None => new BeatActionResult(ResultType.NONE);
        public static List<BeatActionResult>DefaultResults
        {
            get
            {
                return new List<BeatActionResult>()
                {
                    Perfect,Great,Good,Bad,None
                };
            }
        }

        /// <summary>
        /// Steps one grade up by enum value: NONE (0) becomes MISS (1), and PERFECT stays as it is.
        /// </summary>
        public static ResultType GetBetterResult(ResultType result)
        {
            if (result == ResultType.PERFECT)
                return result;
            else
            {
                int asInt = (int)result;
                asInt += 1;
                return (ResultType)asInt;
            }
        }
        /// <summary>
        /// Steps one grade down: BAD becomes MISS, while MISS and NONE stay as they are.
        /// </summary>
        public static ResultType GetWorseResult(ResultType result)
        {
            if (result == ResultType.MISS || result == ResultType.NONE)
                return result;
            else
            {
                int asInt = result.ToInt();
                asInt -= 1;
                return (ResultType)asInt;
            }
        }
        public BeatRange Range { get; set; } = new BeatRange();
        public BeatActionResult()
        {

        }
        public BeatActionResult(ResultType type)
        {
            Type = type;
            if (ScoresByResult.ContainsKey(type))
                Score = ScoresByResult[type];
            if (RangesByResult.ContainsKey(type))
                this.Range = RangesByResult[type].Clone();
           
        }
        public int Score { get; set; }
        public ResultType Type { get; set; }

        /// <summary>
        /// TimeBegin is the distance before the beat and is negated. Example: TimeBegin 0.1,
        /// TimeEnd 0.2 and a beat length of 500 give a window of -50 to 100 ms. With a beat length
        /// of zero or less, the range values are read directly as milliseconds.
        /// </summary>
        public bool IsInRange(Time time, float beatLengthTimeMs)
        {
            if(beatLengthTimeMs>0)
                return (-Range.TimeBegin * beatLengthTimeMs <= time.Milliseconds) && (time.Milliseconds <= Range.TimeEnd* beatLengthTimeMs);
            else
                return (-Range.TimeBegin  <= time.Milliseconds) && (time.Milliseconds <= Range.TimeEnd);
        }

        public bool IsValid {
            get {
                // Only GOOD, GREAT and PERFECT count as valid, so BAD is treated like a miss.
                return Type!= ResultType.NONE && Type!= ResultType.MISS &&Type!= ResultType.BAD;
            }
        }
        /// <summary>
        /// Rebuilt from the type alone, so a Score or Range changed on this instance is not carried
        /// over.
        /// </summary>
        public BeatActionResult Clone() => new BeatActionResult(Type);
    }
    public class BeatRange
    {
        public float TimeBegin { get; set; }
        public float TimeEnd { get; set; }

        public BeatRange()
        { }
        public BeatRange(float timeBeginRatio,float timeEndRatio)
        {
            TimeBegin = timeBeginRatio;
            TimeEnd = timeEndRatio;
        }

        public BeatRange Clone()
        {
            var range = new BeatRange();
            range.TimeBegin = TimeBegin;
            range.TimeEnd = TimeEnd;
            return range;
        }
    }
}

/*
 * Represents one scored input beat placed at a beat time and judged against a list of timing
 * ranges. The ranges, and the display and fail windows built from them, are read as milliseconds
 * or, when the sequencer's gameplay settings say so, as fractions of BeatLengthTimeMs, and are
 * then multiplied by CustomTimeScale. Subclasses override the touch handlers, grade a touch with
 * GetBestResult and close themselves through FinishAction, Fail or Deactivate. BeatPattern drives
 * these actions and relays every non-NONE result. The timing members read settings through
 * Pattern.Sequencer, so an action must be attached to a pattern that has a sequencer before they
 * are used.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Gameplay.Contracts;
using Game.Util;

namespace Game.Gameplay
{
    public abstract class BeatAction : BeatEvent
    {
        /// <summary>
        /// Offset before the beat time at which the action appears, taken from the
        /// FirstDisplayAtResult range and otherwise left at 0. For example, with fractions on,
        /// BeatLengthTimeMs 500, a value of 2 and scale 1, a beat at 10000 ms is displayed at 9000
        /// ms; in millisecond mode a value of 800 gives 9200 ms.
        /// </summary>
        protected float relativeDisplayTime;

        protected BeatColor color;
        private List<BeatActionResult> possibleResults = null;
        /// <summary>
        /// Offset after the beat time at which the action hides and, through FailTime, counts as
        /// missed.
        /// </summary>
        private float hideAfter;
        protected World world;
        /// <summary>
        /// Beat length used to turn fractional ranges into milliseconds. It defaults to -1, so it
        /// has to be assigned before percentage-mode timing is read.
        /// </summary>
        public float BeatLengthTimeMs { get; set; } = -1;
        /// <summary>
        /// When true, BeatPattern fails this action once the clock passes FailTime. BeatHold clears
        /// it after a good touch begins.
        /// </summary>
        public bool UseFailTime { get; set; } = true;

        private float customTimeScale = 1f;

        private BeatType beatType;

        public bool IsInputDisabled { get; set; } = false;

        public class AnimationBoneInfo
        {
            public string Id { get; set; }

            public Vector3 Position { get; set; }

            public bool IsMirror { get; set; } = false;
            public string Name { get; set; }
        }

        public AnimationBoneInfo AnimationBone { get; set; } = new AnimationBoneInfo();

        public BeatAction()
        {
            EventType = BeatEvent.Type.ACTION;
        }
        public BeatAction(Time time, List<BeatActionResult> possibleResults) : base(time)
        {
            PossibleResults = possibleResults;
            EventType = BeatEvent.Type.ACTION;
        }

        /// <summary>
        /// Joins dance style, beat type and beat time in milliseconds with underscores, so a HIT at
        /// 1500 ms ends in "_HIT_1500".
        /// </summary>
        public override string Id => DanceStyle.ToString() + "_" + Type.ToString() + "_" + time.Milliseconds.ToString();

        public BeatPattern Pattern { get; set; }
        public SequencerComponent Sequencer => Pattern?.Sequencer;

        /// <summary> The time when this action should be displayed </summary>
        public Time DisplayTime =>
            Sequencer.GameplaySettings != null && Sequencer.GameplaySettings.UseRangesAsPercentages ?
                time - Time.FromMilliseconds(BeatLengthTimeMs * relativeDisplayTime * CustomTimeScale) :
                time - Time.FromMilliseconds(relativeDisplayTime * CustomTimeScale);
        /// <summary> Duration that this action should be displayed </summary>
        public Time DisplayDuration =>
             Sequencer.GameplaySettings.UseRangesAsPercentages ?
                time + Time.FromMilliseconds(BeatLengthTimeMs * hideAfter * CustomTimeScale) - DisplayTime :
                time + Time.FromMilliseconds(hideAfter * CustomTimeScale) - DisplayTime;

        /// <summary>
        /// Start of the shared static Good range around the beat, scaled like the other windows; it
        /// does not consult this action's own PossibleResults.
        /// </summary>
        public Time ActivateTime
        {
            get
            {
                if (Sequencer.GameplaySettings.UseRangesAsPercentages)
                {
                    return time - Time.FromMilliseconds(BeatLengthTimeMs * BeatActionResult.Good.Range.TimeBegin * CustomTimeScale);
                }
                return time - Time.FromMilliseconds(BeatActionResult.Good.Range.TimeBegin * CustomTimeScale);
            }
        }

        /// <summary>
        /// Turns the named range's begin offset into an absolute time before the beat. The type
        /// must be present in PossibleResults, because a missing type gives a null result that is
        /// then dereferenced.
        /// </summary>
        public Time GetResultRangeTimeBegin(BeatActionResult.ResultType resultType)
        {
            BeatActionResult result = GetBeatActionResultByType(resultType);
            float tb = result.Range.TimeBegin;
            if (Sequencer.GameplaySettings.UseRangesAsPercentages)
            {
                return time - Time.FromMilliseconds(BeatLengthTimeMs * tb * CustomTimeScale);
            }
            return time - Time.FromMilliseconds(tb * CustomTimeScale);
        }

        /// <summary>
        /// Adds the range's end offset after the beat, where GetResultRangeTimeBegin subtracts the
        /// begin offset.
        /// </summary>
        public Time GetResultRangeTimeEnd(BeatActionResult.ResultType resultType)
        {
            BeatActionResult result = GetBeatActionResultByType(resultType);
            float te = result.Range.TimeEnd;
            if(Sequencer.GameplaySettings.UseRangesAsPercentages)
            {
                return time + Time.FromMilliseconds(BeatLengthTimeMs * te * CustomTimeScale);
            }
            return time + Time.FromMilliseconds(te * CustomTimeScale);
        }

        public BeatActionResult GetBeatActionResultByType(BeatActionResult.ResultType resultType)
        {
            return possibleResults?.FirstOrDefault(bar => bar.Type == resultType);
        }

        public bool IsFinished { get; set; }

        public BeatActionResult LastActionResult { get; set; }

        public BeatColor Color => color;

        /// <summary>
        /// Setting the list recomputes the window: hideAfter becomes the largest TimeEnd, and a
        /// FirstDisplayAtResult entry, if present, overrides both offsets with its own range. An
        /// empty list throws from Max, and a null list keeps the previous offsets.
        /// </summary>
        public List<BeatActionResult> PossibleResults
        {
            get { return possibleResults; }
            set
            {
                possibleResults = value;
                if (possibleResults != null)
                {
                    hideAfter = possibleResults.Max(r => r.Range.TimeEnd);
                    BeatActionResult bar = possibleResults.FirstOrDefault(x => x.Type == BeatActionResult.FirstDisplayAtResult);
                    if (bar != null)
                    {
                        relativeDisplayTime = bar.Range.TimeBegin;
                        hideAfter = bar.Range.TimeEnd;
                    }
                }
            }
        }

        /// <summary>
        /// Beat time plus the hide offset, which is the same instant DisplayDuration ends at.
        /// </summary>
        public virtual Time FailTime =>
             Sequencer.GameplaySettings.UseRangesAsPercentages ?
            time + Time.FromMilliseconds(BeatLengthTimeMs * hideAfter * CustomTimeScale) :
            time + Time.FromMilliseconds(hideAfter * CustomTimeScale);

        public float CustomTimeScale
        {
            get
            {
                return customTimeScale;
            }
            set
            {
                customTimeScale = value;
            }
        }

        public BeatType Type { get => beatType; set => beatType = value; }

        public UserType User { get; set; }

        public BeatAnimation Animation { get; set; }

        public enum BeatType
        {
            HIT,
            HOLD,
            SWIPE,
            DRAG
        }

        public class BeatSimulateInputEventArgs : EventArgs
        {
            public Vector2 Offset { get; } = Vector2.Zero;

            public BeatSimulateInputEventArgs()
            {
            }

            public BeatSimulateInputEventArgs(Vector2 offset)
            {
                 Offset = offset;
            }
        }

        public event EventHandler<BeatSimulateInputEventArgs> OnSimulateInputPress;
        public event EventHandler<BeatSimulateInputEventArgs> OnSimulateInputMove;
        public event EventHandler<BeatSimulateInputEventArgs> OnSimulateInputRelease;

        #region Abstract

        /// <summary>
        /// Uses the PERFECT score configured in the given settings' ranges. It falls back to the
        /// static Perfect score when no settings are passed or none of their ranges is PERFECT.
        /// </summary>
        public virtual int GetMaxScore(GameplaySettingsComponent settings = null)
        {
            return settings != null ? settings.Ranges.FirstOrDefault(x => x.Type == BeatActionResult.ResultType.PERFECT)?.Score ?? BeatActionResult.Perfect.Score : BeatActionResult.Perfect.Score;
        }

        /// <summary>
        /// The default handlers return None, which BeatPattern treats as no result and does not
        /// report.
        /// </summary>
        public virtual BeatActionResult OnTouchBegin(Time time, BeatActionControlEventArgs e)
        {
            return BeatActionResult.None;
        }

        public virtual BeatActionResult OnTouchUpdate(Time time, BeatActionControlEventArgs e)
        {
            return BeatActionResult.None;
        }

        public virtual BeatActionResult OnTouchOver(Time time, BeatActionControlEventArgs e)
        {
            return BeatActionResult.None;
        }

        public virtual BeatActionResult OnTouchOut(Time time, BeatActionControlEventArgs e)
        {
            return BeatActionResult.None;
        }

        public virtual BeatActionResult OnTouchEnd(Time time, BeatActionControlEventArgs e)
        {
            return BeatActionResult.None;
        }
        #endregion

        #region protected

        /// <summary>
        /// The offset is the touch time minus the beat time, negative for an early touch. Among the
        /// results whose range contains it, the highest score wins; Miss is returned when none
        /// match or the list is null.
        /// </summary>
        public BeatActionResult GetBestResult(Time time)
        {
            Time timeOffset = time - this.time;

            IEnumerable<BeatActionResult> possible = PossibleResults?.Where(res => res.IsInRange(timeOffset, BeatLengthTimeMs));

            if (possible != null && possible.Count() > 0)
                return possible.MaxBy(res => res.Score);
            return BeatActionResult.Miss;
        }

        /// <summary>
        /// Ends the action with Miss, while Deactivate ends it with None, so IsFinished becomes
        /// true either way.
        /// </summary>
        public BeatActionResult Fail()
        {
            FinishAction(BeatActionResult.Miss);
            return BeatActionResult.Miss;
        }

        public BeatActionResult Deactivate()
        {
            FinishAction(BeatActionResult.None);
            return BeatActionResult.None;
        }

        /// <summary>
        /// BeatPattern advances only past finished actions, so every path that ends an action must
        /// come through here.
        /// </summary>
        protected void FinishAction(BeatActionResult result)
        {
            IsFinished = true;
            LastActionResult = result;
        }
        #endregion

        /// <summary>
        /// Raises the simulated-input event with the given offset; no subscriber means nothing
        /// happens.
        /// </summary>
        public void SimulateInputPress(float dx = 0, float dy = 0)
        {
            OnSimulateInputPress?.Invoke(this, new BeatSimulateInputEventArgs(new Vector2(dx, dy)));
        }

        public void SimulateInputMove(float dx = 0, float dy = 0)
        {
            OnSimulateInputMove?.Invoke(this, new BeatSimulateInputEventArgs(new Vector2(dx, dy)));
        }

        public void SimulateInputRelease(float dx = 0, float dy = 0)
        {
            OnSimulateInputRelease?.Invoke(this, new BeatSimulateInputEventArgs(new Vector2(dx, dy)));
        }
    }
}

/*
 * Holds tunable gameplay settings: result ranges and scores, swipe limits, hold scoring, gesture
 * images and tutorial thresholds. On creation it copies the range, score and first-display
 * settings into static tables on BeatActionResult. Those tables are shared, so the most recently
 * created settings component decides them. Edits to Ranges or FirstDisplayAtResult made after
 * OnCreate do not reach those tables.
 */
using Ixtarex.Engine;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;
using Game.Gameplay;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Ixtarex.Aspects;namespace Game.Gameplay
{
    [Component("Game/Settings", false)]
    public class GameplaySettingsComponent : Component, IFastAccess
    {
        [Category("Ranges")]
        public bool          UseRangesAsPercentages       { get; set; } = false;

        //Ranges and costs for Success
        [Category("Ranges")]
        public List<RangeInfo> Ranges        { get; set; } = new List<RangeInfo>();


        [Category("Timing")]
        public float         SwipeMinLength     { get; set; } = 80f;      //px

        [Category("Timing")]
        public float         SwipeMaxDurationMs { get; set; } = 1000;     //ms
        [Category("Timing")]
        public float         SwipeAngleError    { get; set; } = 10;       //degrees

        [Category("Score")]
        public int HoldScoreRefreshValue { get; set; }

        [Category("Score")]
        public int HoldScoreRefreshTimeMs { get; set; }

        [FileName("Image", "*.png")]
        public string DefaultBeatImage
        {
            // Returns an empty string instead of null when no image is set, so callers can use the
            // path without a null check.
            get { return defaultBeatImage ?? ""; }
            set { defaultBeatImage = value; }
        }
        string defaultBeatImage;

        public enum GesturesDisplayStyles
        {
            FullShape,
            IconInCircleFrame
        }

        [Category("Gestures")]
        public GesturesDisplayStyles GesturesDisplayStyle { get; set; }

        public class GestureInfo
        {
            public BeatAction.BeatType Type { get; set; }

            [FileName("Image", "*.png")]
            public string Image
            {
                // Same null-to-empty rule as DefaultBeatImage.
                get { return image ?? ""; }
                set { image = value; }
            }
            string image;
        }

        [Category("Gestures")]
        public List<GestureInfo> Gestures { get; set; } = new List<GestureInfo>();

        //Controller
        [Category("Timing")]
        public BeatActionResult.ResultType FirstDisplayAtResult { get; set; } = BeatActionResult.ResultType.BAD;

        //Clock
        [Category("Timing")]
        public float                       EndBufferTimeMs    { get; set; } = 2000f;           //Time after the song ends and tracks are stopped

        //Cheats
        [Category("Cheats")]
        public bool                        IsInvincible       { get; set; } = false;     //Failures will be ignored

        //Tuto
        [Category("Tuto")]
        public int                         TutoSuccessCountsToDisable { get; set; } = 5; //After how many success in a row tuto will be disabled

        [Category("Tuto")]
        public int                         TutoMissCountsToEnable { get; set; } = 15;//After how many failures in a row tuto will be force enabled

        protected override void OnCreate()
        {
            base.OnCreate();

            // Entries are keyed by result type, so when two entries share a Type, the later one in
            // the list wins.
            foreach (var info in Ranges)
            {
                BeatActionResult.ScoresByResult[info.Type] = info.Score;
                BeatActionResult.RangesByResult[info.Type] = info.Range;
            }
            // MISS is set after the loop, so its range is always unbounded at both ends, even if
            // Ranges lists a MISS entry. That entry's Score is still copied.
            BeatActionResult.RangesByResult[BeatActionResult.ResultType.MISS] = new BeatRange(float.PositiveInfinity, float.PositiveInfinity);

            // Copied last alongside the tables, so the static default follows this component's
            // value.
            BeatActionResult.FirstDisplayAtResult = FirstDisplayAtResult;
        }

        public class RangeInfo
        {
            public BeatActionResult.ResultType Type { get; set; }

            public BeatRange Range { get; set; }

            public int Score { get; set; }
        }
    }
}

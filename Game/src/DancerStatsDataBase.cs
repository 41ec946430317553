/*
 * Table row types for stat range tables keyed by an int Id. DancerStatValueDB holds one float.
 * DancerStatAccuracyDB holds a begin-end time range for each of PERFECT, GREAT and GOOD, set
 * through flat column properties.
 */
using Ixtarex.Engine.TableLoader;
using Game.Gameplay;

namespace Game
{
    public class DancerStatDB : GenericElement< int >
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Row for a stat held as a single number, which DancerStatValue.Set copies.
    /// </summary>
    public class DancerStatValueDB : DancerStatDB
    {
        public float Value { get; set; }
    }

    /// <summary>
    /// Row for an accuracy stat. The flat Begin/End properties let each range bound be its own
    /// column, while the values themselves live in Ranges.
    /// </summary>
    public class DancerStatAccuracyDB : DancerStatDB
    {
        /// <summary>
        /// Shortcuts for GOOD results
        /// </summary>
        public float Good_Begin { get { return Ranges[ BeatActionResult.ResultType.GOOD ].Begin; } set { Ranges[BeatActionResult.ResultType.GOOD].Begin = value; } }
        /// <summary>
        /// Each shortcut writes into the TimeRangeData object already held in Ranges, so the key
        /// must still be present. Assigning a Ranges dictionary that lacks GOOD makes these throw.
        /// </summary>
        public float Good_End { get { return Ranges[BeatActionResult.ResultType.GOOD].End; } set { Ranges[BeatActionResult.ResultType.GOOD].End = value; } }

        /// <summary>
        /// Shortcuts for GREAT results
        /// </summary>
        public float Great_Begin { get { return Ranges[BeatActionResult.ResultType.GREAT].Begin; } set { Ranges[BeatActionResult.ResultType.GREAT].Begin = value; } }
        public float Great_End { get { return Ranges[BeatActionResult.ResultType.GREAT].End; } set { Ranges[BeatActionResult.ResultType.GREAT].End = value; } }

        /// <summary>
        /// Shortcuts for PERFECT results
        /// </summary>
        public float Perfect_Begin { get { return Ranges[BeatActionResult.ResultType.PERFECT].Begin; } set { Ranges[BeatActionResult.ResultType.PERFECT].Begin = value; } }
        /// <summary>
        /// All three ranges start at 0 to 0, so any bound that is never set stays 0.
        /// DancerStatAccuracy.Set clones these objects rather than sharing them.
        /// </summary>
        public float Perfect_End { get { return Ranges[BeatActionResult.ResultType.PERFECT].End; } set { Ranges[BeatActionResult.ResultType.PERFECT].End = value; } }

        /// <summary>
        /// Collection, storing for every BeatActionResult (PERFECT/GREAT/GOOD) the respective time ranges (Begin-End)
        /// </summary>
        public System.Collections.Generic.Dictionary<BeatActionResult.ResultType, TimeRangeData> Ranges { get; set; } = new System.Collections.Generic.Dictionary<BeatActionResult.ResultType, TimeRangeData>()
        {
            { BeatActionResult.ResultType.PERFECT, new TimeRangeData( 0f, 0f ) },
            { BeatActionResult.ResultType.GREAT, new TimeRangeData( 0f, 0f ) },
            { BeatActionResult.ResultType.GOOD, new TimeRangeData( 0f, 0f ) }
        };
    }
}

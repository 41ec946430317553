/*
 * Flattens one BeatAction's timing into millisecond floats for drawing beat controls, then
 * measures a CurrentTime set by the caller against them. Edges before the beat come from
 * GetResultRangeTimeBegin and edges after it from GetResultRangeTimeEnd. Each band runs from one
 * tier's value to the next tier's, so one tier's end is the next tier's start. Every ratio and
 * range is recomputed on each read, and BeatPattern is only stored.
 */
using Game.Gameplay;

namespace UserInterface.Controls.Beat
{
	public class BeatTimeData
	{
		public BeatPattern BeatPattern { get; set; }
		public BeatAction BeatAction { get; set; }
		public float CurrentTime { get; set; }

		/// <summary>
		/// With no BeatAction every timestamp reads -1, so Duration and the spans below all become
		/// 0.
		/// </summary>
		public float Begin => BeatAction?.DisplayTime.Milliseconds ?? -1;
		public float BadBeforeStart => BeatAction?.GetResultRangeTimeBegin(BeatActionResult.ResultType.BAD).Milliseconds ?? -1;
		public float BadBeforeEnd => BeatAction?.GetResultRangeTimeBegin(BeatActionResult.ResultType.GOOD).Milliseconds ?? -1;
		public float GoodBeforeStart => BeatAction?.GetResultRangeTimeBegin(BeatActionResult.ResultType.GOOD).Milliseconds ?? -1;
		public float GoodBeforeEnd => BeatAction?.GetResultRangeTimeBegin(BeatActionResult.ResultType.GREAT).Milliseconds ?? -1;
		public float GreatBeforeStart => BeatAction?.GetResultRangeTimeBegin(BeatActionResult.ResultType.GREAT).Milliseconds ?? -1;
		public float GreatBeforeEnd => BeatAction?.GetResultRangeTimeBegin(BeatActionResult.ResultType.PERFECT).Milliseconds ?? -1;
		public float PerfectBeforeStart => BeatAction?.GetResultRangeTimeBegin(BeatActionResult.ResultType.PERFECT).Milliseconds ?? -1;
		/// <summary>
		/// The two perfect bands meet at Beat, one on each side.
		/// </summary>
		public float PerfectBeforeEnd => Beat;

		public float Beat => BeatAction?.Time.Milliseconds ?? -1;

		public float PerfectAfterStart => Beat;
		public float PerfectAfterEnd => BeatAction?.GetResultRangeTimeEnd(BeatActionResult.ResultType.PERFECT).Milliseconds ?? -1;
		public float GreatAfterStart => BeatAction?.GetResultRangeTimeEnd(BeatActionResult.ResultType.PERFECT).Milliseconds ?? -1;
		public float GreatAfterEnd => BeatAction?.GetResultRangeTimeEnd(BeatActionResult.ResultType.GREAT).Milliseconds ?? -1;
		public float GoodAfterStart => BeatAction?.GetResultRangeTimeEnd(BeatActionResult.ResultType.GREAT).Milliseconds ?? -1;
		public float GoodAfterEnd => BeatAction?.GetResultRangeTimeEnd(BeatActionResult.ResultType.GOOD).Milliseconds ?? -1;
		public float BadAfterStart => BeatAction?.GetResultRangeTimeEnd(BeatActionResult.ResultType.GOOD).Milliseconds ?? -1;
		public float BadAfterEnd => BeatAction?.GetResultRangeTimeEnd(BeatActionResult.ResultType.BAD).Milliseconds ?? -1;

		public float End => BeatAction?.FailTime.Milliseconds ?? -1;

		/// <summary>
		/// Example: Begin 1000, Beat 2000 and End 2600 give Duration 1600, DurationBefore 1000 and
		/// DurationAfter 600.
		/// </summary>
		public float Duration => End - Begin;
		public float DurationBefore => Beat - Begin;
		public float DurationAfter => End - Beat;

		/// <summary>
		/// Runs from 0 at Begin to 1 at ActivateTime and is not clamped, so it passes 1 after
		/// activation; a zero span returns 1 instead of dividing.
		/// </summary>
		public float PreActivationRatio
		{
			get
			{
				if (BeatAction == null) return 0;

				var c = CurrentTime;
				var b = Begin;
				var a = BeatAction.ActivateTime.Milliseconds;

				if (a == b) return 1;
				return (c - b) / (a - b);
			}
		}

		/// <summary>
		/// With the example above, CurrentTime 1500 gives (1500 - 1000) / (2000 - 1000) = 0.5.
		/// </summary>
		public float AnticipationRatio
		{
			get
			{
				if (BeatAction == null) return 0;

				var c = CurrentTime;
				var b = Begin;
				var a = Beat;

				if (a == b) return 1;
				return (c - b) / (a - b);
			}
		}

		/// <summary>
		/// Measured from Beat to End, so CurrentTime 2300 gives 300 / 600 = 0.5 and any time before
		/// the beat gives a negative value.
		/// </summary>
		public float FollowThroughRatio
		{
			get
			{
				if (BeatAction == null) return 0;

				var c = CurrentTime;
				var b = Beat;
				var a = End;

				if (a == b) return 1;
				return (c - b) / (a - b);
			}
		}

		/// <summary>
		/// No null or zero guard here or in the region below: float division by a zero span yields
		/// infinity or NaN, not an exception.
		/// </summary>
		public float ProgressRatio => (CurrentTime - Begin) / Duration;

		#region Ratios
		/// <summary>
		/// Before ratios place where a tier's window opens as a fraction of Begin to Beat; the
		/// Overall variants use Begin to End.
		/// </summary>
		public float PerfectBeforeRatio => (PerfectBeforeStart - Begin) / DurationBefore;
		public float PerfectBeforeOverallRatio => (PerfectBeforeStart - Begin) / Duration;
		public float GreatBeforeRatio => (GreatBeforeStart - Begin) / DurationBefore;
		public float GreatBeforeOverallRatio => (GreatBeforeStart - Begin) / Duration;
		public float GoodBeforeRatio => (GoodBeforeStart - Begin) / DurationBefore;
		public float GoodBeforeOverallRatio => (GoodBeforeStart - Begin) / Duration;
		public float BadBeforeRatio => (BadBeforeStart - Begin) / DurationBefore;
		public float BadBeforeOverallRatio => (BadBeforeStart - Begin) / Duration;
		public float BeatOverallRatio => (Beat - Begin) / Duration;

		/// <summary>
		/// After ratios use each window's end and measure from Beat over DurationAfter, while the
		/// Overall variants still measure from Begin.
		/// </summary>
		public float PerfectAfterRatio => (PerfectAfterEnd - Beat) / DurationAfter;
		public float PerfectAfterOverallRatio => (PerfectAfterEnd - Begin) / Duration;
		public float GreatAfterRatio => (GreatAfterEnd - Beat) / DurationAfter;
		public float GreatAfterOverallRatio => (GreatAfterEnd - Begin) / Duration;
		public float GoodAfterRatio => (GoodAfterEnd - Beat) / DurationAfter;
		public float GoodAfterOverallRatio => (GoodAfterEnd - Begin) / Duration;
		public float BadAfterRatio => (BadAfterEnd - Beat) / DurationAfter;
		public float BadAfterOverallRatio => (BadAfterEnd - Begin) / Duration;

		// Ranges:  [-1 => 0] before perfect    [0 => 1] after perfect
		public float RatioFromPerfect
		{
			get
			{
				// Example: Begin 1000, PerfectBeforeStart 1800 and CurrentTime 1400 give -(1 - 400
				// / 800) = -0.5, reaching -1 at Begin.
				if (CurrentTime < PerfectBeforeStart)
				{
					return -(1 - (CurrentTime - Begin) / (PerfectBeforeStart - Begin));
				}

				if (CurrentTime > PerfectAfterEnd)
				{
					// Example: PerfectAfterEnd 2200, End 2600 and CurrentTime 2400 give 200 / 400
					// = 0.5; inside the window the result is 0.
					return (CurrentTime - PerfectAfterEnd) / (End - PerfectAfterEnd);
				}

				return 0;
			}
		}

		// Ranges:  [-1 => 0] before great    [0 => 1] after great
		public float RatioFromGreat
		{
			get
			{
				if (CurrentTime < GreatBeforeStart)
				{
					return -(1 - (CurrentTime - Begin) / (GreatBeforeStart - Begin));
				}

				if (CurrentTime > GreatAfterEnd)
				{
					return (CurrentTime - GreatAfterEnd) / (End - GreatAfterEnd);
				}

				return 0;
			}
		}

		// Ranges:  [-1 => 0] before good    [0 => 1] after good
		public float RatioFromGood
		{
			get
			{
				if (CurrentTime < GoodBeforeStart)
				{
					return -(1 - (CurrentTime - Begin) / (GoodBeforeStart - Begin));
				}

				if (CurrentTime > GoodAfterEnd)
				{
					return (CurrentTime - GoodAfterEnd) / (End - GoodAfterEnd);
				}

				return 0;
			}
		}

		#endregion

		/// <summary>
		/// Checks only the two good bands, each bounded by the great tier's edge, so a time inside
		/// a great band counts here only on a shared edge.
		/// </summary>
		public bool IsInGoodRange => IsInRange(CurrentTime, GoodBeforeStart, GoodBeforeEnd) ||
		                             IsInRange(CurrentTime, GoodAfterStart, GoodAfterEnd);

		public bool IsInGreatRange => IsInRange(CurrentTime, GreatBeforeStart, GreatBeforeEnd) ||
		                              IsInRange(CurrentTime, GreatAfterStart, GreatAfterEnd);

		public bool IsInPerfectRange => IsInRange(CurrentTime, PerfectBeforeStart, PerfectBeforeEnd) ||
		                                IsInRange(CurrentTime, PerfectAfterStart, PerfectAfterEnd);

		/// <summary>
		/// A time exactly on Beat counts as after the beat.
		/// </summary>
		public bool IsBeforeBeat => CurrentTime < Beat;
		public bool IsAfterBeat => CurrentTime >= Beat;

		/// <summary>
		/// Swaps bounds given in reverse order and includes both ends, so a time on an edge shared
		/// by two tiers is in both.
		/// </summary>
		private bool IsInRange(float current, float begin, float end)
		{
			if (begin > end)
			{
				var temp = begin;
				begin = end;
				end = temp;
			}

			return current >= begin && current <= end;
		}
	}
}

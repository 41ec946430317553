using System;

namespace Ixtarex.Engine.Notifications
{
	/// <summary>
	/// A range of times of day, from Start to End.
	/// </summary>
	public struct TimeSpanRange
	{
		public TimeSpanRange(TimeSpan start, TimeSpan end)
		{
			Start = start;
			End = end;
		}

		public TimeSpan Start { get; set; }

		public TimeSpan End { get; set; }
	}
}

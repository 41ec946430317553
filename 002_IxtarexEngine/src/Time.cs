using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A game time or duration, kept in whole milliseconds.
	/// </summary>
	public struct Time : IEquatable<Time>, IComparable<Time>
	{
		public Time(long milliseconds)
		{
			Milliseconds = milliseconds;
		}

		public long Milliseconds { get; private set; }

		public float Seconds => Milliseconds / 1000.0f;

		public static Time FromMilliseconds(long milliseconds)
		{
			return new Time(milliseconds);
		}

		/// <summary>
		/// Rounded to the nearest millisecond.
		/// </summary>
		public static Time FromSeconds(float seconds)
		{
			return new Time((long)System.Math.Round(seconds * 1000.0));
		}

		public bool Equals(Time other)
		{
			return Milliseconds == other.Milliseconds;
		}

		public override bool Equals(object obj)
		{
			return obj is Time other && Equals(other);
		}

		public override int GetHashCode()
		{
			return Milliseconds.GetHashCode();
		}

		public int CompareTo(Time other)
		{
			return Milliseconds.CompareTo(other.Milliseconds);
		}

		public override string ToString()
		{
			return $"{Milliseconds}ms";
		}
	}
}

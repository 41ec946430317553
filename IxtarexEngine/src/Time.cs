/*
 * Wraps a float count of milliseconds as a game time or duration. Seconds and minutes are derived
 * by dividing that count, and every operator, equality and ordering works directly on it.
 */
using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A game time or duration, kept in milliseconds.
	/// </summary>
	public struct Time : IEquatable<Time>, IComparable<Time>
	{
		public Time(float milliseconds)
		{
			Milliseconds = milliseconds;
		}

		public float Milliseconds { get; private set; }

		/// <summary>
		/// Derived on each read, not stored: 2500 ms gives 2.5 seconds.
		/// </summary>
		public float Seconds => Milliseconds / 1000.0f;

		/// <summary>
		/// 90000 ms gives 1.5 minutes.
		/// </summary>
		public float Minutes => Milliseconds / 60000.0f;

		public static Time FromMilliseconds(float milliseconds)
		{
			return new Time(milliseconds);
		}

		public static Time FromSeconds(float seconds)
		{
			// FromSeconds(1.5f) stores 1500 ms.
			return new Time(seconds * 1000.0f);
		}

		public static Time operator +(Time a, Time b)
		{
			return new Time(a.Milliseconds + b.Milliseconds);
		}

		public static Time operator -(Time a, Time b)
		{
			return new Time(a.Milliseconds - b.Milliseconds);
		}

		public static bool operator <(Time a, Time b)
		{
			return a.Milliseconds < b.Milliseconds;
		}

		public static bool operator >(Time a, Time b)
		{
			return a.Milliseconds > b.Milliseconds;
		}

		public static bool operator <=(Time a, Time b)
		{
			return a.Milliseconds <= b.Milliseconds;
		}

		public static bool operator >=(Time a, Time b)
		{
			return a.Milliseconds >= b.Milliseconds;
		}

		public static bool operator ==(Time a, Time b)
		{
			// Equality is exact on the float count, so it agrees with Equals and GetHashCode.
			return a.Milliseconds == b.Milliseconds;
		}

		public static bool operator !=(Time a, Time b)
		{
			return a.Milliseconds != b.Milliseconds;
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
			// float.CompareTo puts NaN below every other value, while the < and > operators return
			// false for NaN.
			return Milliseconds.CompareTo(other.Milliseconds);
		}

		public override string ToString()
		{
			// The raw count with a unit, e.g. 1500 prints as "1500ms".
			return $"{Milliseconds}ms";
		}
	}
}

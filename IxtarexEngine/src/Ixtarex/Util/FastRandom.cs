using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// A small, fast pseudo-random generator (xorshift), seeded from the clock unless a seed is
	/// given; not for anything that must not be guessed.
	/// </summary>
	public class FastRandom
	{
		private uint state;

		public FastRandom() : this(Environment.TickCount)
		{
		}

		public FastRandom(int seed)
		{
			state = (uint)seed != 0 ? (uint)seed : 0x9E3779B9u;
		}

		public uint NextUInt()
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return state;
		}

		/// <summary>
		/// A value in [0, maxValue).
		/// </summary>
		public int Next(int maxValue)
		{
			return maxValue <= 0 ? 0 : (int)(NextUInt() % (uint)maxValue);
		}
	}
}

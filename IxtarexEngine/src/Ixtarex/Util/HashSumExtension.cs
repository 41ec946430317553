using System;
using System.Collections.Generic;
using System.Text;

namespace Ixtarex.Util
{
	/// <summary>
	/// Hash sums that are the same on every device and every run (unlike GetHashCode), for the
	/// checksums that synchronized peers compare. RegisterAll registers the built-in types; other
	/// types hash through their ToString.
	/// </summary>
	public static class HashSumExtension
	{
		private static readonly Dictionary<Type, Func<object, uint>> hashers = new Dictionary<Type, Func<object, uint>>();

		public static void Register<T>(Func<T, uint> hasher)
		{
			lock (hashers)
			{
				hashers[typeof(T)] = x => hasher((T)x);
			}
		}

		public static void RegisterAll()
		{
			Register<bool>(x => x ? 1u : 0u);
			Register<int>(x => (uint)x);
			Register<uint>(x => x);
			Register<long>(x => (uint)x ^ (uint)(x >> 32));
			Register<float>(x => (uint)BitConverter.SingleToInt32Bits(x));
			Register<double>(x => (uint)BitConverter.DoubleToInt64Bits(x) ^ (uint)(BitConverter.DoubleToInt64Bits(x) >> 32));
			Register<string>(Fnv1a);
		}

		/// <summary>
		/// 0 for null.
		/// </summary>
		public static uint GetHashSum(this object value)
		{
			if (value == null)
			{
				return 0;
			}
			Func<object, uint> hasher;
			lock (hashers)
			{
				hashers.TryGetValue(value.GetType(), out hasher);
			}
			if (hasher != null)
			{
				return hasher(value);
			}
			if (value is Enum)
			{
				return (uint)Convert.ToInt64(value);
			}
			return Fnv1a(value.ToString());
		}

		private static uint Fnv1a(string text)
		{
			uint hash = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(text))
			{
				hash = (hash ^ b) * 16777619;
			}
			return hash;
		}
	}
}

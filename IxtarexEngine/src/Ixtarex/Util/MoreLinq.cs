using System;
using System.Collections.Generic;

namespace Ixtarex.Util
{
	public static class MoreLinq
	{
		/// <summary>
		/// Runs the action on each item, in order.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (T item in items)
			{
				action(item);
			}
		}

		/// <summary>
		/// True when no item matches (true for no items).
		/// </summary>
		public static bool None<T>(this IEnumerable<T> items, Func<T, bool> predicate)
		{
			foreach (T item in items)
			{
				if (predicate(item))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Sets every element of the array to the value.
		/// </summary>
		public static void Populate<T>(this T[] array, T value)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = value;
			}
		}

		/// <summary>
		/// The count greatest items by the comparison, greatest first (the rest is not sorted).
		/// </summary>
		public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> items, int count, Comparison<T> comparison)
		{
			List<T> greatest = new List<T>(count + 1);
			foreach (T item in items)
			{
				int index = greatest.Count;
				while (index > 0 && comparison(item, greatest[index - 1]) > 0)
				{
					index--;
				}
				if (index < count)
				{
					greatest.Insert(index, item);
					if (greatest.Count > count)
					{
						greatest.RemoveAt(count);
					}
				}
			}
			return greatest;
		}
	}
}

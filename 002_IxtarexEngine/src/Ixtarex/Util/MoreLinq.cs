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
		/// The count smallest items by the comparison, smallest first (the rest is not sorted).
		/// </summary>
		public static IEnumerable<T> PartialSort<T>(this IEnumerable<T> items, int count, Comparison<T> comparison)
		{
			List<T> smallest = new List<T>(count + 1);
			foreach (T item in items)
			{
				int index = smallest.Count;
				while (index > 0 && comparison(item, smallest[index - 1]) < 0)
				{
					index--;
				}
				if (index < count)
				{
					smallest.Insert(index, item);
					if (smallest.Count > count)
					{
						smallest.RemoveAt(count);
					}
				}
			}
			return smallest;
		}
	}
}

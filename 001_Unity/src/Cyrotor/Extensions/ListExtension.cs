namespace Cyrotor.Extensions
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Extensions of lists.
	/// </summary>
	public static class ListExtension
	{
		/// <summary>
		/// Adds the item unless the list already holds an equal one.
		/// </summary>
		public static void AddOnce<T>(this List<T> list, T item)
		{
			if (!list.Contains(item))
			{
				list.Add(item);
			}
		}

		/// <summary>
		/// Searches a sorted list with a comparer that compares an element to the sought value
		/// (negative: the element comes before it; zero: found; positive: after it). Returns the
		/// index found or, as List.BinarySearch does, the bitwise complement of the index where the
		/// value would be inserted to keep the list sorted.
		/// </summary>
		public static int BinarySearch<T>(this List<T> list, Func<T, int> comparer)
		{
			int low = 0;
			int high = list.Count - 1;
			while (low <= high)
			{
				int middle = low + ((high - low) >> 1);
				int comparison = comparer(list[middle]);
				if (comparison == 0)
				{
					return middle;
				}

				if (comparison < 0)
				{
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
				}
			}

			return ~low;
		}

		/// <summary>
		/// Shuffles the list in place (every order alike likely) and gives it back.
		/// </summary>
		public static List<T> Randomize<T>(this List<T> list)
		{
			lock (ListExtension.random)
			{
				for (int index = list.Count - 1; index > 0; index--)
				{
					int other = ListExtension.random.Next(index + 1);
					T item = list[index];
					list[index] = list[other];
					list[other] = item;
				}
			}

			return list;
		}

		private static readonly Random random = new Random();
	}
}

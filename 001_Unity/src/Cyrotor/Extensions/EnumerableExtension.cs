namespace Cyrotor.Extensions
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Extensions of sequences (lists, arrays).
	/// </summary>
	public static class EnumerableExtension
	{
		/// <summary>
		/// The items as text, each through the stringifier, joined with the separator; an empty (or
		/// null) sequence gives defaultIfEmpty.
		/// </summary>
		public static string ToString<T>(this IEnumerable<T> items, Func<T, string> stringifier, string separator, string defaultIfEmpty = "")
		{
			if (items == null)
			{
				return defaultIfEmpty;
			}

			List<string> texts = new List<string>();
			foreach (T item in items)
			{
				texts.Add(stringifier(item));
			}

			return (texts.Count == 0) ? defaultIfEmpty : string.Join(separator, texts);
		}
	}
}

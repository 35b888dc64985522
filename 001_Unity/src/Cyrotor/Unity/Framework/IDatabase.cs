namespace Cyrotor.Unity.Framework
{
	using System.Collections.Generic;

	/// <summary>
	/// A database of elements keyed by name. Elements added at a later revision hide those of the same
	/// name added earlier, until the databases roll back past that revision.
	/// </summary>
	public interface IDatabase<T> : IEnumerable<T> where T : IDatatableElement
	{
		void Add(T element);

		void Clear();

		bool ContainsKey(StaticString name);

		/// <summary>
		/// Gets the element of that name, or the default value when there is none.
		/// </summary>
		T GetValue(StaticString name);

		T[] GetValues();

		bool TryGetValue(StaticString name, out T element);
	}
}

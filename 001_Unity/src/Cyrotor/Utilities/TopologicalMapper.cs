namespace Cyrotor.Utilities
{
	using System.Collections.Generic;

	/// <summary>
	/// Tells a TopologicalSortedList the index (name) of an item and the indices it depends on.
	/// </summary>
	public abstract class TopologicalMapper<T, TIndex>
	{
		public abstract IEnumerable<TIndex> GetDependencies(T item);

		public abstract TIndex GetIndex(T item);
	}
}

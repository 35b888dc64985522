namespace Cyrotor.Utilities
{
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A list that Sort puts in dependency order: each item after the items it depends on (a
	/// dependency that no item of the list has is left aside), otherwise in the order of adding.
	/// Items caught in a dependency cycle keep their order, after the others.
	/// </summary>
	public class TopologicalSortedList<T, TIndex> : IEnumerable<T>
	{
		private List<T> items = new List<T>();

		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		public T this[int index]
		{
			get
			{
				return this.items[index];
			}
		}

		public void Add(T item)
		{
			this.items.Add(item);
		}

		public bool Remove(T item)
		{
			return this.items.Remove(item);
		}

		public void Clear()
		{
			this.items.Clear();
		}

		public void Sort<TMapper>() where TMapper : TopologicalMapper<T, TIndex>, new()
		{
			TMapper mapper = new TMapper();
			Dictionary<TIndex, List<int>> indicesByName = new Dictionary<TIndex, List<int>>();
			for (int index = 0; index < this.items.Count; index++)
			{
				TIndex name = mapper.GetIndex(this.items[index]);
				List<int> indices;
				if (!indicesByName.TryGetValue(name, out indices))
				{
					indices = new List<int>();
					indicesByName.Add(name, indices);
				}

				indices.Add(index);
			}

			// For each item, the items it waits for.
			List<int>[] dependencies = new List<int>[this.items.Count];
			for (int index = 0; index < this.items.Count; index++)
			{
				dependencies[index] = new List<int>();
				IEnumerable<TIndex> names = mapper.GetDependencies(this.items[index]);
				if (names == null)
				{
					continue;
				}

				foreach (TIndex name in names)
				{
					List<int> indices;
					if (name != null && indicesByName.TryGetValue(name, out indices))
					{
						foreach (int dependency in indices)
						{
							if (dependency != index)
							{
								dependencies[index].Add(dependency);
							}
						}
					}
				}
			}

			List<T> sorted = new List<T>(this.items.Count);
			bool[] placed = new bool[this.items.Count];
			bool progress = true;
			while (sorted.Count < this.items.Count && progress)
			{
				progress = false;
				for (int index = 0; index < this.items.Count; index++)
				{
					if (placed[index] || !dependencies[index].TrueForAll(dependency => placed[dependency]))
					{
						continue;
					}

					placed[index] = true;
					sorted.Add(this.items[index]);
					progress = true;
					break;
				}
			}

			if (sorted.Count < this.items.Count)
			{
				Diagnostics.LogWarning("The dependencies of {0} items make a cycle; they are left in their order.", this.items.Count - sorted.Count);
				for (int index = 0; index < this.items.Count; index++)
				{
					if (!placed[index])
					{
						sorted.Add(this.items[index]);
					}
				}
			}

			this.items = sorted;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}

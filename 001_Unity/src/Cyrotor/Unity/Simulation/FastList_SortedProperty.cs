/*
 * Array-backed list of properties whose Data and Count are read directly. Data starts with 4 slots
 * and doubles when it is full. Insert and RemoveAt shift elements with Array.Copy. The Binary*
 * members expect Data sorted by ascending InternalPropertyName.Handle, and the IndexOf members
 * search by reference in any order.
 */
namespace Cyrotor.Unity.Simulation
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A list of properties. An object keeps its properties sorted by name handle, searched with
	/// the Binary* members; the refresh order is kept in the same kind of list, unsorted.
	/// </summary>
	public class FastList_SortedProperty
	{
		public SimulationProperty[] Data = new SimulationProperty[4];

		public int Count { get; private set; }

		public void Add(SimulationProperty property)
		{
			this.Insert(this.Count, property);
		}

		public void Insert(int index, SimulationProperty property)
		{
			if (index < 0 || index > this.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			if (this.Count == this.Data.Length)
			{
				Array.Resize(ref this.Data, this.Data.Length * 2);
			}

			Array.Copy(this.Data, index, this.Data, index + 1, this.Count - index);
			this.Data[index] = property;
			this.Count++;
		}

		public void RemoveAt(int index)
		{
			if (index < 0 || index >= this.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			this.Count--;
			Array.Copy(this.Data, index + 1, this.Data, index, this.Count - index);
			// The freed slot is set to null so the array holds no reference to the removed
			// property.
			this.Data[this.Count] = null;
		}

		public void Clear()
		{
			Array.Clear(this.Data, 0, this.Count);
			this.Count = 0;
		}

		public int IndexOf(SimulationProperty property)
		{
			return this.IndexOf(property, 0);
		}

		public int IndexOf(SimulationProperty property, int startIndex)
		{
			// A negative startIndex is clamped to 0. The search is linear and compares references,
			// not names.
			for (int index = Math.Max(0, startIndex); index < this.Count; index++)
			{
				if (object.ReferenceEquals(this.Data[index], property))
				{
					return index;
				}
			}

			return -1;
		}

		/// <summary>
		/// The index of the property named name, or the complement of where it would go.
		/// </summary>
		public int BinarySearch(StaticString name)
		{
			if (name == null)
			{
				// A null name is reported as "not found, would go at index 0", so BinaryFind
				// returns null.
				return ~0;
			}

			return this.BinarySearch(name.Handle);
		}

		/// <summary>
		/// Returns the index of the handle, or ~insertion point. For example, with handles [3, 7,
		/// 9], searching 8 ends with low = 2 and returns ~2 = -3, and the caller inserts at ~(-3) =
		/// 2.
		/// </summary>
		public int BinarySearch(int handle)
		{
			int low = 0;
			int high = this.Count - 1;
			while (low <= high)
			{
				int middle = (low + high) >> 1;
				int middleHandle = this.Data[middle].InternalPropertyName.Handle;
				if (middleHandle == handle)
				{
					return middle;
				}

				if (middleHandle < handle)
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

		public SimulationProperty BinaryFind(StaticString name)
		{
			int index = this.BinarySearch(name);
			return index >= 0 ? this.Data[index] : null;
		}

		public SimulationProperty BinaryFind(int handle)
		{
			int index = this.BinarySearch(handle);
			return index >= 0 ? this.Data[index] : null;
		}

		/// <summary>
		/// Appends to the given list without clearing it. The list is created only when null is
		/// passed.
		/// </summary>
		public void Fill(ref List<SimulationProperty> properties)
		{
			if (properties == null)
			{
				properties = new List<SimulationProperty>(this.Count);
			}

			for (int index = 0; index < this.Count; index++)
			{
				properties.Add(this.Data[index]);
			}
		}
	}
}

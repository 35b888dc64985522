/*
 * Keeps its items in a list laid out as a binary min-heap: the item at index i is never greater
 * than its children at 2i+1 and 2i+2, so the smallest item sits at index 0. Add appends an item
 * and sifts it up; Remove moves the last item to the root and sifts it down.
 */
namespace Cyrotor.Collections
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A priority queue: Remove takes out the smallest item (by CompareTo).
	/// </summary>
	public class BinaryHeap<T> where T : IComparable<T>
	{
		private readonly List<T> items;

		public BinaryHeap() : this(16)
		{
		}

		public BinaryHeap(int capacity)
		{
			// A negative capacity is clamped to zero, because List throws on one.
			this.items = new List<T>(System.Math.Max(0, capacity));
		}

		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		public void Clear()
		{
			this.items.Clear();
		}

		public void Add(T item)
		{
			this.items.Add(item);
			int index = this.items.Count - 1;
			while (index > 0)
			{
				// For example, index 5 has parent (5-1)/2 = 2, and index 6 has the same parent.
				int parent = (index - 1) / 2;
				// An item equal to its parent stays below it, so the heap is not stable for equal
				// items.
				if (this.items[index].CompareTo(this.items[parent]) >= 0)
				{
					break;
				}

				this.Swap(index, parent);
				index = parent;
			}
		}

		/// <summary>
		/// The smallest item, left in the heap.
		/// </summary>
		public T Peek()
		{
			if (this.items.Count == 0)
			{
				throw new InvalidOperationException("The heap is empty.");
			}

			return this.items[0];
		}

		/// <summary>
		/// Takes the smallest item out of the heap.
		/// </summary>
		public T Remove()
		{
			// Peek throws on an empty heap, so this line also guards the steps below.
			T first = this.Peek();
			int last = this.items.Count - 1;
			// With one item, last is 0: the root is written over itself and then removed, which
			// leaves an empty list.
			this.items[0] = this.items[last];
			this.items.RemoveAt(last);
			int index = 0;
			while (true)
			{
				int left = (index * 2) + 1;
				if (left >= this.items.Count)
				{
					break;
				}

				int smallest = left;
				int right = left + 1;
				// Picks the smaller child; on a tie the left child is kept.
				if (right < this.items.Count && this.items[right].CompareTo(this.items[left]) < 0)
				{
					smallest = right;
				}

				if (this.items[smallest].CompareTo(this.items[index]) >= 0)
				{
					break;
				}

				this.Swap(index, smallest);
				index = smallest;
			}

			return first;
		}

		private void Swap(int a, int b)
		{
			T item = this.items[a];
			this.items[a] = this.items[b];
			this.items[b] = item;
		}
	}
}

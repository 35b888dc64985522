/*
 * Wraps a Queue<T> whose Count is held to at most Size: Enqueue adds the item, then drops the
 * oldest items until the queue fits again.
 */
namespace Cyrotor.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A queue that holds at most Size items: enqueuing past it drops the oldest.
	/// </summary>
	public class FixedSizedQueue<T> : IEnumerable<T>
	{
		private readonly Queue<T> queue;

		public FixedSizedQueue(int size)
		{
			// Size must be at least 1, because with 0 each enqueued item would be dropped at once.
			if (size <= 0)
			{
				throw new ArgumentOutOfRangeException("size");
			}

			this.Size = size;
			this.queue = new Queue<T>(size);
		}

		public int Size { get; private set; }

		public int Count
		{
			get
			{
				return this.queue.Count;
			}
		}

		public void Enqueue(T item)
		{
			this.queue.Enqueue(item);
			// With Size 3 holding a, b, c, enqueuing d gives four items, and one Dequeue leaves b,
			// c, d.
			while (this.queue.Count > this.Size)
			{
				this.queue.Dequeue();
			}
		}

		public T Dequeue()
		{
			// Throws InvalidOperationException when the queue is empty, as Queue does.
			return this.queue.Dequeue();
		}

		public void Clear()
		{
			this.queue.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return this.queue.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}

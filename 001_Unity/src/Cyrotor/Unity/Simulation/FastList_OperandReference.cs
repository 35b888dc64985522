namespace Cyrotor.Unity.Simulation
{
	using System;

	/// <summary>
	/// The operands of a property, sorted by handle; a name read by two modifiers is held twice,
	/// so removing one modifier's operands leaves the other's.
	/// </summary>
	public class FastList_OperandReference
	{
		public OperandReference[] Data = new OperandReference[4];

		public int Count { get; private set; }

		public void BinaryInsert(StaticString name)
		{
			int index = this.FindFirst(name.Handle);
			if (index < 0)
			{
				index = ~index;
			}

			if (this.Count == this.Data.Length)
			{
				Array.Resize(ref this.Data, this.Data.Length * 2);
			}

			Array.Copy(this.Data, index, this.Data, index + 1, this.Count - index);
			this.Data[index] = new OperandReference(name);
			this.Count++;
		}

		public bool BinaryRemove(StaticString name)
		{
			int index = this.FindFirst(name.Handle);
			if (index < 0)
			{
				return false;
			}

			this.Count--;
			Array.Copy(this.Data, index + 1, this.Data, index, this.Count - index);
			this.Data[this.Count] = default(OperandReference);
			return true;
		}

		public bool BinaryExist(StaticString name)
		{
			return this.FindFirst(name.Handle) >= 0;
		}

		public void Clear()
		{
			Array.Clear(this.Data, 0, this.Count);
			this.Count = 0;
		}

		/// <summary>
		/// The first index holding the handle, or the complement of where it would go.
		/// </summary>
		private int FindFirst(int handle)
		{
			int low = 0;
			int high = this.Count;
			while (low < high)
			{
				int middle = (low + high) >> 1;
				if (this.Data[middle].StaticStringHandle < handle)
				{
					low = middle + 1;
				}
				else
				{
					high = middle;
				}
			}

			if (low < this.Count && this.Data[low].StaticStringHandle == handle)
			{
				return low;
			}

			return ~low;
		}
	}
}

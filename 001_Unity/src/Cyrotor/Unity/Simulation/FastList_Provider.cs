namespace Cyrotor.Unity.Simulation
{
	using System;

	/// <summary>
	/// The providers applied to a property, sorted by ascending priority; providers of equal
	/// priority keep the order they were inserted in.
	/// </summary>
	public class FastList_Provider
	{
		public SimulationModifierProvider[] Data = new SimulationModifierProvider[4];

		public int Count { get; private set; }

		public void Insert(SimulationModifierProvider provider)
		{
			float priority = provider.InternalModifierDescriptor.Priority;
			int index = this.Count;
			while (index > 0 && this.Data[index - 1].InternalModifierDescriptor.Priority > priority)
			{
				index--;
			}

			if (this.Count == this.Data.Length)
			{
				Array.Resize(ref this.Data, this.Data.Length * 2);
			}

			Array.Copy(this.Data, index, this.Data, index + 1, this.Count - index);
			this.Data[index] = provider;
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
			this.Data[this.Count] = null;
		}

		public void Clear()
		{
			Array.Clear(this.Data, 0, this.Count);
			this.Count = 0;
		}
	}
}
